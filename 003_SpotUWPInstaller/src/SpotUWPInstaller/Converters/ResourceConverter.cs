/*
 * Converts one way by looking up a string resource. It ignores the bound value and uses the
 * converter parameter as the resource key.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using SpotUWPInstaller.Resources;

namespace SpotUWPInstaller.Converters
{
    public class ResourceConverter : MarkupExtension, IValueConverter
    {
        private static IValueConverter _instance;

        public static IValueConverter Instance => _instance ?? (_instance = new ResourceConverter());

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A string parameter is resolved through ResourcesUtils.GetStringResource. Any other
            // parameter, null included, passes through unchanged.
            return parameter is string str ? ResourcesUtils.GetStringResource(str) : parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back throws, so bindings using this converter must be one-way.
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Markup use returns the shared Instance.
            return Instance;
        }
    }
}
