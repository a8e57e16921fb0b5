namespace Zaltaria.Prodigi.Common.Wrappers.Storage.Enums;

public enum FolderType
{
    Local,
    Logs,
    Common
}
