namespace Zaltaria.Prodigi.Common.Wrappers.Systems;

public sealed class RamInfo(long totalBytes)
{
    public long TotalBytes { get; } = totalBytes;

    /// <summary>
    /// With readable set, the size in gigabytes, e.g. "15.6 GB"; else the byte count.
    /// </summary>
    public string ToString(bool readable) => readable ? $"{TotalBytes / 1073741824d:0.#} GB" : TotalBytes.ToString();

    public override string ToString() => ToString(false);
}
