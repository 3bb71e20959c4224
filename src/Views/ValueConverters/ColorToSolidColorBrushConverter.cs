/*
 * Wraps a bound Color in a SolidColorBrush so it can feed brush-typed properties; converting back
 * throws.
 */
using System;
using System.Globalization;

namespace ObsaLia.Views.ValueConverters;

internal class ColorToSolidColorBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => new SolidColorBrush((Color)value);
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}
