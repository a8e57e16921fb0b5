namespace Zaltaria.Prodigi.ProdigiCommon;

public interface ICleanup
{
    void Cleanup();
}
