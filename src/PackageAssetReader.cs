/*
 * Opens a read stream for a file named inside an XML document in a package's install folder.
 * OpenAssetStreamAsync reads that XML, takes the first element with a given local name, and uses
 * the first of four attributes it carries as a relative path. OpenBestMatchAsync then lists the
 * files in that path's folder and keeps those matching its base name and extension. It opens the
 * match that GetScaleScore ranks highest. Any failure returns null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Windows.ApplicationModel;
using Windows.Storage;
using Path = System.IO.Path;

internal static class PackageAssetReader
{
    public static async Task<Stream> OpenAssetStreamAsync(Package package)
    {
        // The catch below swallows every exception, including one from a missing file, malformed
        // XML or OpenBestMatchAsync, so callers only ever see null.
        try
        {
            StorageFolder installedLocation = package.InstalledLocation;
            if (installedLocation == null) return null;

            StorageFile manifestFile = await installedLocation.GetFileAsync(StringLookup.dje_zNKHH6BTF_ejd(-955570516));
            string manifestXml;
            using (Stream manifestStream = await manifestFile.OpenStreamForReadAsync())
            {
                using (StreamReader reader = new StreamReader(manifestStream))
                {
                    manifestXml = await reader.ReadToEndAsync();
                }
            }

            XDocument document = XDocument.Parse(manifestXml);
            // Descendants walks the tree in document order, so the first matching element anywhere
            // wins, and comparing LocalName ignores XML namespaces.
            XElement element = document.Descendants()
                .FirstOrDefault(candidate => candidate.Name.LocalName == StringLookup.dje_zNKHH6BTF_ejd(-955570605));
            if (element == null) return null;

            // The attributes are tried in this fixed order, and an attribute that is present but
            // empty stops the chain, which then ends in null at the next check.
            string assetPath = element.Attribute(StringLookup.dje_zNKHH6BTF_ejd(-955570553))?.Value
                ?? element.Attribute(StringLookup.dje_zNKHH6BTF_ejd(-955570529))?.Value
                ?? element.Attribute(StringLookup.dje_zNKHH6BTF_ejd(-955570441))?.Value
                ?? element.Attribute(StringLookup.dje_zNKHH6BTF_ejd(-955570495))?.Value;
            if (string.IsNullOrEmpty(assetPath)) return null;

            return await OpenBestMatchAsync(installedLocation, assetPath);
        }
        catch
        {
            return null;
        }
    }

    private static async Task<Stream> OpenBestMatchAsync(StorageFolder folder, string path)
    {
        string? directory = Path.GetDirectoryName(path);
        string baseName = Path.GetFileNameWithoutExtension(path); // Base name
        string extension = Path.GetExtension(path);        // Extension
        StorageFolder targetFolder = folder;
        if (!string.IsNullOrEmpty(directory)) {
            try {
                targetFolder = await folder.GetFolderAsync(directory);
            }
            catch {
                return null; // Subfolder doesn't exist
            }
        }
        IReadOnlyList<StorageFile> files = await targetFolder.GetFilesAsync();
        // The StartsWith and EndsWith checks are case-sensitive, so for the path "Assets\Logo.png"
        // both "Logo.png" and "LogoWide.png" qualify. The sort is stable, so files with equal
        // scores keep their listing order.
        StorageFile bestFile = files.Where(file => file.Name.StartsWith(baseName) && file.Name.EndsWith(extension))
            .OrderByDescending(file => GetScaleScore(file.Name))
            .FirstOrDefault();
        // The caller owns the returned stream and must dispose it.
        if (bestFile != null) return await bestFile.OpenStreamForReadAsync();
        return null;
    }

    /// <summary>
    /// Markers are checked from the highest score down, and a name containing several markers gets
    /// the highest one. A name with none scores 0 but stays a candidate.
    /// </summary>
    private static int GetScaleScore(string fileName) {
        if (fileName.Contains(StringLookup.dje_zNKHH6BTF_ejd(-955570476))) return 400;
        if (fileName.Contains(StringLookup.dje_zNKHH6BTF_ejd(-955571932))) return 200;
        if (fileName.Contains(StringLookup.dje_zNKHH6BTF_ejd(-955571916))) return 150;
        if (fileName.Contains(StringLookup.dje_zNKHH6BTF_ejd(-955571964))) return 125;
        if (fileName.Contains(StringLookup.dje_zNKHH6BTF_ejd(-955571948))) return 100;
        return 0;
    }
}
