using System;
using System.Windows.Markup;

namespace System.Windows.Data
{
    /// <summary>A converter that XAML uses as a markup extension: {local:SomeConverter}, one instance of each.</summary>
    public abstract class BaseConverter<T> : MarkupExtension where T : class, new()
    {
        private static T _converter;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return _converter ?? (_converter = new T());
        }
    }
}
