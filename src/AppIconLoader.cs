/*
 * Builds Avalonia bitmaps for application icons from Windows shell shortcuts, packaged-app display
 * info, Store packages and embedded assets. Each loader tries its main source first, then falls
 * back to a system icon from IconExtractor. Each loader returns null if any step throws.
 * System.Drawing icons are converted through GetIconBitmap, which re-encodes them as PNG in
 * memory. The methods keep no shared state and can be called in any order.
 */
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Avalonia.Media.Imaging;
using Windows.ApplicationModel;
using Avalonia.Platform;
using Icon = System.Drawing.Icon;

internal static class AppIconLoader
{
    /// <summary>
    /// IconLocation is parsed as "path,index". For example, "C:\app.exe,2" gives path C:\app.exe
    /// and index 2, while "C:\app.exe" alone keeps index 0.
    /// </summary>
    public static Bitmap? LoadIconFromWshShortcut(IWshShortcut shortcut)
    {
        try
        {
            string? path = shortcut.IconLocation;
            int index = 0;
            Icon? icon = null;

            if (!string.IsNullOrEmpty(path))
            {
                var components = path.Split(',');
                // A leading comma means IconLocation holds only ",index" and the path comes from
                // TargetPath; such text always splits into at least two parts.
                if (path.StartsWith(','))
                {
                    path = shortcut.TargetPath;
                    // If the index text is not a number, TryParse sets index to 0.
                    int.TryParse(components[1], out index);
                }
                else
                {
                    path = components[0];
                    if (components.Length > 1)
                    {
                        int.TryParse(components[1], out index);
                    }
                }

                // Falls back to the icon associated with TargetPath when the indexed one cannot
                // be extracted.
                icon = IconExtractor.IconFromFile(path, index, true) ?? Icon.ExtractAssociatedIcon(shortcut.TargetPath!);
            }
            else
            {
                icon = Icon.ExtractAssociatedIcon(shortcut.TargetPath!);
            }

            // This is the last fallback, so icon has a value before conversion.
            icon ??= IconExtractor.GetSystemIcon(IconExtractor.LargeIconSize);
            // The System.Drawing icon is disposed after conversion, because GetIconBitmap builds a
            // separate Avalonia bitmap from it.
            using (icon)
                return icon.GetIconBitmap();

        }
        catch
        {
            // Any failure, such as a missing target or an unreadable file, gives null instead of
            // an exception.
            return null;
        }

    }

    public static async Task<Bitmap?> LoadIconFromDisplayInfo(this AppDisplayInfo displayInfo)
    {
        try
        {
            var icon = displayInfo.GetLogo(new Windows.Foundation.Size(64, 64));
            
            // If the read task fails, reading Result throws, and the catch below returns null.
            using var imageStream = await icon.OpenReadAsync().AsTask().ContinueWith(x => x.Result.AsStream());

            return imageStream is null ? IconExtractor.GetSystemIcon(IconExtractor.LargeIconSize).GetIconBitmap() : new Bitmap(imageStream);

        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// The package's own asset stream comes first, then the display-info logo, then the system
    /// icon.
    /// </summary>
    public static async Task<Bitmap?> LoadIconFromStorePackagedApp(this Package package, AppDisplayInfo displayInfo)
    {
        try
        {
            var imageStream = await PackageAssetReader.OpenAssetStreamAsync(package);

            if (imageStream is null)
            {
                var icon = displayInfo.GetLogo(new Windows.Foundation.Size(64, 64));

                imageStream = await icon.OpenReadAsync().AsTask().ContinueWith(x => x.Result.AsStream());
            }

            if (imageStream is not null)
            {
                using (imageStream)
                {
                    // The Bitmap is built while the stream is still open, and the stream is
                    // disposed afterwards.
                    return new Bitmap(imageStream);
                }
            }

            return IconExtractor.GetSystemIcon(IconExtractor.LargeIconSize).GetIconBitmap();
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// A bitmap from the application's assets, e.g. avares://Prodigi.Launcher.Windows/Assets/x.png.
    /// </summary>
    public static Bitmap LoadFromAsset(System.Uri uri)
    {
        using var stream = AssetLoader.Open(uri);
        return new Bitmap(stream);
    }

    public static Bitmap? GetIconBitmap(this Icon icon)
    {
        using var stream = new MemoryStream();
        using (var bitmap = icon.ToBitmap())
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
        // Save leaves the stream position at the end, so it is rewound to let Bitmap read the PNG
        // from the start.
        stream.Position = 0;
        return new Bitmap(stream);
    }   
}
