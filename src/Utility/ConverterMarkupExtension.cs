using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace TelemetryViewer.Utility
{
    /// <summary>
    /// Base of the value converters: XAML writes {m:Name} and gets one shared T, with no resource.
    /// </summary>
    public abstract class ConverterMarkupExtension<T> : MarkupExtension, IValueConverter where T : class, new()
    {
        private static T converter = null;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (converter == null)
                converter = new T();
            return converter;
        }

        public abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        public abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}
