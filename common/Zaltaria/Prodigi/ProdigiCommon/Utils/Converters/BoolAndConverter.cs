using System.Globalization;
using Avalonia.Data.Converters;

namespace Zaltaria.Prodigi.ProdigiCommon.Utils.Converters;

/// <summary>
/// True when every bound value is true.
/// </summary>
public sealed class BoolAndConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.All(value => value is true);
}
