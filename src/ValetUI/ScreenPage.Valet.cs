using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using BoardUtilities;

namespace ValetUI
{
    /// <summary>
    /// The page of the screens Discover makes (the screen renderer is not in this client): it lays its
    /// elements out in rows and gives the toolbox controls among them.
    /// </summary>
    public class ScreenPage : WrapPanel, IBoardPageDesigner
    {
        public ScreenPage()
        {
            ConfigurationProperties = new ControlConfigurationProperties();
            Loaded += (s, e) => Background = ConfigurationProperties.Background ?? Brushes.White;
        }

        public ControlConfigurationProperties ConfigurationProperties { get; set; }

        IList IBoardPageDesigner.Children
        {
            get { return Children; }
        }

        public IEnumerable<IBoardToolboxControl> AllChildren
        {
            get { return Children.OfType<IBoardToolboxControl>(); }
        }
    }
}
