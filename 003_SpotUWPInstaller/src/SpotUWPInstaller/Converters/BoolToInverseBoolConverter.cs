/*
 * A WPF value converter that negates a bool, usable as a shared Instance or inline as a XAML
 * markup extension.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SpotUWPInstaller.Converters
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class BoolToInverseBoolConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        private static IValueConverter _instance;

        public static IValueConverter Instance => _instance ?? (_instance = new BoolToInverseBoolConverter());

        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any non-bool, null included, yields UnsetValue, so the binding falls back to its
            // fallback or default value instead of failing a cast.
            if (!(value is bool))
                return DependencyProperty.UnsetValue;

            var boolValue = (bool)value;

            return !boolValue;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Negation is its own inverse, so converting back runs the same logic: true becomes
            // false, and false becomes true.
            return Convert(value, targetType, parameter, culture);
        }

        /// <summary>
        /// Using the class in markup returns the shared Instance rather than this new object.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Instance;
        }
    }
}
