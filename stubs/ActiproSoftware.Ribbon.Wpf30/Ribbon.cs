// Stand-in for the Actipro Ribbon and RibbonWindow (vendor library not served by any registry): a TabControl of command groups and a Window painted with the ribbon theme background.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using ActiproSoftware.Windows.Controls.Ribbon.Themes;
using ActiproSoftware.Windows.Themes;

[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/ribbon", "ActiproSoftware.Windows.Controls.Ribbon")]
[assembly: XmlnsDefinition("http://schemas.actiprosoftware.com/winfx/xaml/ribbon", "ActiproSoftware.Windows.Controls.Ribbon.Controls")]

namespace ActiproSoftware.Windows.Controls.Ribbon
{
    public class Ribbon : TabControl
    {
    }

    public class RibbonWindow : Window
    {
        public RibbonWindow()
        {
            ThemeManager.MakeReachable(this);
            SetResourceReference(BackgroundProperty, RibbonCommonDictionary.RibbonBackgroundBrushKey);
        }
    }
}
