/*
 * Picks a brush from a boolean: false gives App.LightGrayBrush and true gives App.GrayBrush. App
 * fills both at startup, so earlier calls return null.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Data;

namespace IDS.Blog2Csv
{
    /// <summary>
    /// ValueConverter to expose Brushes..
    /// </summary>
    internal class CheckBoxEnableBrushConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // value must be a boxed bool; null or another type throws on the cast.
            if (!(bool)value)
                return App.LightGrayBrush;
            else
                return App.GrayBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
