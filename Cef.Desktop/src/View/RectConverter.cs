/*
 * Builds a Rect for a multi-binding. Two inputs give a rectangle at the origin, and any other
 * count is read as x, y, width and height. An input that is not yet set counts as 0, and
 * converting back leaves every source unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Cef.Desktop.View
{
    /// <summary>
    /// Construit un Rect à partir de deux valeurs (largeur, hauteur)
    /// ou de quatre valeurs (x, y, largeur, hauteur).
    /// </summary>
    public class RectConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length == 2)
            {
                // For example, the values (40, 30) give a 40 by 30 rectangle at (0, 0).
                return new Rect(0, 0, ToDouble(values[0]), ToDouble(values[1]));
            }

            double x = ToDouble(values[0]);
            double y = ToDouble(values[1]);
            double width = ToDouble(values[2]);
            double height = ToDouble(values[3]);
            return new Rect(x, y, width, height);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { Binding.DoNothing };
        }

        private static double ToDouble(object value)
        {
            // An unresolved binding supplies UnsetValue, which becomes 0; every other value must
            // be a boxed double for the unboxing cast to succeed.
            return value == DependencyProperty.UnsetValue ? 0 : (double)value;
        }
    }
}
