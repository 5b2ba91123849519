/*
 * Ribbon button subclass that adds no behavior; its constructor only loads the XAML-defined
 * content and look.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BoardClientLibrary;

namespace TelriVio
{
    public partial class CopyButton : ActiproSoftware.Windows.Controls.Ribbon.Controls.Button
    {
        public CopyButton()
        {
            InitializeComponent();
        }
    }
}
