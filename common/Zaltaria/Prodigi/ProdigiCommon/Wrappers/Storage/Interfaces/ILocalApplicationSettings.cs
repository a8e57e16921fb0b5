namespace Zaltaria.Prodigi.ProdigiCommon.Wrappers.Storage.Interfaces;

/// <summary>
/// Values kept by this application between starts.
/// </summary>
public interface ILocalApplicationSettings
{
    T? GetValue<T>(string key);

    void SetValue<T>(string key, T value);
}
