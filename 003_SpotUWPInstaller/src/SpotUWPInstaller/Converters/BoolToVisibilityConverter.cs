/*
 * Maps a bool to Visibility directly: true shows the element and false hides it. A "Hidden"
 * parameter chooses Hidden over Collapsed.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SpotUWPInstaller.Converters
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolToVisibilityConverter : MarkupExtension, IValueConverter
    {
        private static IValueConverter _instance;

        public static IValueConverter Instance => _instance ?? (_instance = new BoolToVisibilityConverter());

        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-bool value gives UnsetValue rather than throwing on the cast below.
            if (!(value is bool))
                return DependencyProperty.UnsetValue;

            var boolValue = (bool)value;
            // True is Visible whatever the parameter.
            if (boolValue)
                return Visibility.Visible;

            // False gives Hidden only when the parameter is the string "Hidden", in any letter
            // case. Anything else, null included, gives Collapsed, which frees the layout space.
            return "Hidden".Equals(parameter as string, StringComparison.OrdinalIgnoreCase) ? Visibility.Hidden : Visibility.Collapsed;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Visibility))
                return DependencyProperty.UnsetValue;

            // Only Visible converts back to true, so Hidden and Collapsed both become false.
            return (Visibility)value == Visibility.Visible;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Markup use returns the shared Instance instead of a fresh converter.
            return Instance;
        }
    }
}
