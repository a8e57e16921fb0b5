// Stand-in for the program's hidden string table, which is not part of this source: every key
// stands for its own digits, so a run that needs such a string gives those digits as input.
using System.Globalization;

internal static class StringLookup
{
    public static string Get(int key) => key.ToString(CultureInfo.InvariantCulture);

    public static string dje_zNKHH6BTF_ejd(int key) => Get(key);
}
