using System.Windows;

namespace BoardClientLibrary
{
    /// <summary>The small "remove" button of a list row; its Tag carries the row's item.</summary>
    public class DeleteButton : ActiproSoftware.Windows.Controls.Ribbon.Controls.Button
    {
        public DeleteButton()
        {
            Label = "\u2715";
            ToolTip = "Delete";
            Padding = new Thickness(4, 0, 4, 0);
        }
    }
}
