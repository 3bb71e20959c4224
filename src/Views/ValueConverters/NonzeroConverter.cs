/*
 * Turns a bound int into a bool that is true for any nonzero value, so 0 gives false and -3 gives
 * true; converting back throws.
 */
using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace ObsaLia.Views.ValueConverters;

internal class NonzeroConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (int)value != 0;
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotImplementedException();
}
