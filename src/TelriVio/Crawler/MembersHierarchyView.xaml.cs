using System.Windows.Controls;

namespace TelriVio.Crawler
{
    /// <summary>
    /// Interaction logic for MembersHierarchyView.xaml
    /// </summary>
    public partial class MembersHierarchyView : UserControl
    {
        public MembersHierarchyView()
        {
            // Builds the control tree declared in the XAML; named elements are null until this
            // call.
            InitializeComponent();
        }
    }
}
