/*
 * A plain content control that adds no members to ContentControl.
 */
namespace TelriVio.TreeListView
{
    using System.Windows.Controls;

    public class DragAndDropControl : ContentControl
    {

    }
}
