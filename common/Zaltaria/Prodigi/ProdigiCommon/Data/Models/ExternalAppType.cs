namespace Zaltaria.Prodigi.ProdigiCommon.Data.Models;

public enum ExternalAppType
{
    Win32,
    MicrosoftStore
}
