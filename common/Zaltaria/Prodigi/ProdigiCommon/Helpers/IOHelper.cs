namespace Zaltaria.Prodigi.ProdigiCommon.Helpers;

public static class IOHelper
{
    public static void DeleteFileIfExists(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
}
