using System.Drawing;

/// <summary>
/// Icons of files and of the system, through System.Drawing.
/// </summary>
internal static class IconExtractor
{
    public const int LargeIconSize = 32;

    /// <summary>
    /// The icon at the index in the file: an .ico file's own icon, else the icon associated with the
    /// file for index 0. Null when the file has none.
    /// </summary>
    public static Icon? IconFromFile(string path, int index, bool large)
    {
        var size = large ? LargeIconSize : 16;
        try
        {
            if (!File.Exists(path))
            {
                return null;
            }

            if (path.EndsWith(".ico", StringComparison.OrdinalIgnoreCase))
            {
                return new Icon(path, size, size);
            }

            return index == 0 ? Icon.ExtractAssociatedIcon(path) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    public static Icon GetSystemIcon(int size) => new(SystemIcons.Application, size, size);
}
