namespace Zaltaria.Prodigi.Common.Wrappers.Systems;

public interface ISpeechController
{
    /// <summary>
    /// Speaks the text, after what is being spoken or instead of it.
    /// </summary>
    Task<bool> SpeakAsync(string text, bool cancelCurrent);
}
