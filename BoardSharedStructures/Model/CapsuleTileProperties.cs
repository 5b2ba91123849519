using System;
using System.Windows.Markup;
using System.Windows.Media;

namespace BoardSharedStructures
{
    /// <summary>How a capsule's tile looks on the start page: icon, background, a value (label) and a sparkline, with the selection they run on.</summary>
    [Serializable]
    public class CapsuleTileProperties
    {
        // The brushes are kept as XAML, so that the properties are stored as they are.
        private string _iconXaml;
        private string _backgroundXaml;
        [NonSerialized]
        private object _icon, _background;

        public Brush Icon
        {
            get { return (Brush)(_icon ?? (_icon = _iconXaml == null ? null : XamlReader.Parse(_iconXaml))); }
            set { _icon = value; _iconXaml = value == null ? null : XamlWriter.Save(value); }
        }

        public Brush Background
        {
            get { return (Brush)(_background ?? (_background = _backgroundXaml == null ? null : XamlReader.Parse(_backgroundXaml))); }
            set { _background = value; _backgroundXaml = value == null ? null : XamlWriter.Save(value); }
        }

        public ValueControlLayout LabelLayout { get; set; }

        public SparklineLayout SparklineLayout { get; set; }

        public ClientFilters ClientFilters { get; set; }
    }
}
