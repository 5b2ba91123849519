// Stand-in for the small Infragistics WPF namespaces (vendor library not served by any registry): selection types, the selectable-item contract, the text editor and the grid's theme brush.
using System.Windows.Controls;
using System.Windows.Media;

namespace Infragistics.Windows.Controls
{
    public enum SelectionType { Default, None, Single, Extended }
}

namespace Infragistics.Windows.Selection
{
    // Implemented by the records and cells a grid can select.
    public interface ISelectableItem
    {
    }
}

namespace Infragistics.Windows.Editors
{
    // The TextBox a grid cell is edited in.
    public class XamTextEditor : TextBox
    {
    }
}

namespace Infragistics.Windows.Themes
{
    internal static class GridTheme
    {
        internal static readonly Brush AlternateRecordBackground = Brushes.WhiteSmoke;
    }
}
