/*
 * Hosts a user control whose Content is kept out of XAML serialization.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for TestUIControl.xaml
    /// </summary>
    public partial class TestUIControl : UserControl
    {
        public TestUIControl()
        {
            InitializeComponent();
        }

        protected override bool ShouldSerializeProperty(DependencyProperty dp)
        {
            // Only the property named Content is excluded; every other property uses the base
            // class decision.
            if (dp.Name == "Content")
                return false;
            return base.ShouldSerializeProperty(dp);
        }
    }
}
