/*
 * Multiplies the numbers an Avalonia multi-binding supplies into one value, so a size can follow
 * the product of several bound sizes.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace Zaltaria.Prodigi.ProdigiCommon.Utils.Converters;

/// <summary>
/// The product of the bound sizes.
/// </summary>
public sealed class BindingSizeConverter : IMultiValueConverter
{
    /// <summary>
    /// Only boxed doubles count: nulls and other types, such as ints, are skipped. With no doubles
    /// the seed 1 is returned, and 2.0 with 3.0 gives 6.0.
    /// </summary>
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.OfType<double>().Aggregate(1d, (product, size) => product * size);
}
