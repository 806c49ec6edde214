/*
 * A binding converter that gives a row its highlight: a 45° sky-blue-to-transparent gradient for
 * the int 0 or for a string contained in SettingManager.History. Any other value gets null.
 * Conversion goes one way only, and ConvertBack throws.
 */
using System;
using System.Linq;
using System.Windows.Data;
using NicoHeehaw.Framework.Manager;
using System.Windows.Media;

namespace NicoHeehaw.View.Controls
{
    public class RowColorConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            //value：　ビューモデルから渡された、行に対応するオブジェクト
            if ((value is int && (int)value == 0)
                || (value is string && SettingManager.History.Contains((string)value)))
            {
                return new LinearGradientBrush(Colors.SkyBlue, Colors.Transparent, 45.0d);
            }
            else
            {
                // Null leaves the target as if unset.
                return null;    //未設定の場合に相当
            }
        }

        //    今回は使わない
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
