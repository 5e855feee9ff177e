/*
 * Four converters that each turn a bound double into a Thickness with only one side set, exposed
 * as shared static instances for bindings. Each ConvertBack reads that one side back out of a
 * Thickness.
 */
using System;
using System.Globalization;

using Avalonia;
using Avalonia.Data.Converters;

namespace SelmeZa.Installer.Converters;

public static class ThicknessConverters
{
    /// <summary>
    /// Example: 12.0 converts to a Thickness of 12 on the left and 0 on the other sides.
    /// </summary>
    private class LeftConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double left) return new Thickness(left, 0, 0, 0);
            // Only a boxed double matches, so an int, a string or null gives a zero Thickness.
            return default(Thickness);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Thickness thickness)
                return thickness.Left;

            // Any value that is not a Thickness gives null.
            return null;
        }
    }

    // Converter for Top property
    private class TopConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same rules as LeftConverter, with the value placed on the top edge.
            if (value is double top) return new Thickness(0, top, 0, 0);
            return default(Thickness);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Thickness thickness)
                return thickness.Top;

            return null;
        }
    }

    // Converter for Right property
    private class RightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same rules as LeftConverter, with the value placed on the right edge.
            if (value is double right) return new Thickness(0, 0, right, 0);
            return default(Thickness);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Thickness thickness)
                return thickness.Right;

            return null;
        }
    }

    // Converter for Bottom property
    private class BottomConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Same rules as LeftConverter, with the value placed on the bottom edge.
            if (value is double bottom) return new Thickness(0, 0, 0, bottom);
            return default(Thickness);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Thickness thickness)
                return thickness.Bottom;

            return null;
        }
    }

    /// <summary>
    /// Each property holds one instance created with the class, so every binding shares it; the
    /// converters keep no state.
    /// </summary>
    public static IValueConverter Left { get; } = new LeftConverter();
    public static IValueConverter Top { get; } = new TopConverter();
    public static IValueConverter Right { get; } = new RightConverter();
    public static IValueConverter Bottom { get; } = new BottomConverter();
}
