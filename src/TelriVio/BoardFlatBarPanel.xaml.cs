/*
 * A StackPanel whose only code loads its XAML-defined content.
 */
namespace TelriVio
{
    public partial class BoardFlatBarPanel : System.Windows.Controls.StackPanel
    {
        public BoardFlatBarPanel()
        {
            InitializeComponent();
        }
    }
}
