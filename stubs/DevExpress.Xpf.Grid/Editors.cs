// Stand-in for the DevExpress editor settings (vendor library not served by any registry): how a grid column's text cells are aligned.
using System.Windows;

namespace DevExpress.Xpf.Editors
{
    public enum EditSettingsHorizontalAlignment
    {
        Left,
        Center,
        Right
    }
}

namespace DevExpress.Xpf.Editors.Settings
{
    public class TextEditSettings
    {
        public EditSettingsHorizontalAlignment HorizontalContentAlignment { get; set; }

        internal TextAlignment TextAlignment
        {
            get
            {
                switch (HorizontalContentAlignment)
                {
                    case EditSettingsHorizontalAlignment.Right:
                        return TextAlignment.Right;
                    case EditSettingsHorizontalAlignment.Center:
                        return TextAlignment.Center;
                    default:
                        return TextAlignment.Left;
                }
            }
        }
    }
}
