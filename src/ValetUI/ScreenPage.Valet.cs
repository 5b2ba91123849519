using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using BoardBaseClasses;
using BoardUtilities;

namespace ValetUI
{
    /// <summary>
    /// The page of the screen template Discover fills (Templates/Screen.xaml): it gives the toolbox
    /// controls among its elements, which then move onto the page of the capsule's new screen.
    /// </summary>
    public class ScreenPage : WrapPanel, IBoardPageDesigner, IBoardConfigurableControl
    {
        public ScreenPage()
        {
            ConfigurationProperties = new ControlConfigurationProperties { Background = Brushes.White };
        }

        public ControlConfigurationProperties ConfigurationProperties { get; set; }

        IList IBoardPageDesigner.Children
        {
            get { return Children; }
        }

        public List<IBoardToolboxControl> AllChildren
        {
            get { return Children.OfType<IBoardToolboxControl>().ToList(); }
        }
    }
}
