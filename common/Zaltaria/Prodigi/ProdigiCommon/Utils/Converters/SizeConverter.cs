/*
 * Binding converter that scales a numeric value by the factor in the converter parameter, which
 * defaults to 1; it converts one way only.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace Zaltaria.Prodigi.ProdigiCommon.Utils.Converters;

/// <summary>
/// A size times the factor given as parameter.
/// </summary>
public sealed class SizeConverter : IValueConverter
{
    /// <summary>
    /// Both value and factor are parsed with invariant culture, so a string parameter "0.5" works
    /// in any locale: a value of 200 gives 100.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        System.Convert.ToDouble(value, CultureInfo.InvariantCulture) * System.Convert.ToDouble(parameter ?? 1d, CultureInfo.InvariantCulture);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
