/*
 * Builds a Rect for multi-bindings. Two values become a width and height at the origin, and four
 * values become x, y, width and height. Any unset value counts as 0, and conversion back does
 * nothing.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Cef.MyRecorder.View
{
    public class RectConverter : IMultiValueConverter
    {

        #region IMultiValueConverter をサポート
        public Object Convert(Object[] values, Type targetType, Object parameter, CultureInfo culture)
        {
            if (values.Length == 2)
            {
                // UnsetValue appears while a binding source isn't resolved yet; treating it as 0
                // avoids an invalid cast.
                double width = values[0] == DependencyProperty.UnsetValue ? 0 : (double)values[0];
                double height = values[1] == DependencyProperty.UnsetValue ? 0 : (double)values[1];

                return new Rect(0, 0, width, height);
            }
            else
            {
                // Any count other than two takes this branch and reads the first four values, for
                // example {10, 20, UnsetValue, 40} gives Rect(10, 20, 0, 40).
                double x      = values[0] == DependencyProperty.UnsetValue ? 0 : (double)values[0];
                double y      = values[1] == DependencyProperty.UnsetValue ? 0 : (double)values[1];
                double width  = values[2] == DependencyProperty.UnsetValue ? 0 : (double)values[2];
                double height = values[3] == DependencyProperty.UnsetValue ? 0 : (double)values[3];

                return new Rect(x, y, width, height);
            }
        }

        public Object[] ConvertBack(Object value, Type[] targetTypes, Object parameter, CultureInfo culture)
        {
            // A single DoNothing tells the binding to leave its sources unchanged.
            return new Object[] { Binding.DoNothing };
        }
        #endregion
    }
}
