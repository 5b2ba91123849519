/*
 * Shows an about panel whose vertical banner image is chosen from the current theme when the
 * control is built. The path is assigned before InitializeComponent, so the XAML bindings find it
 * already set. The OK button is exposed for code outside the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using BoardBaseClasses;
using System.Resources;

namespace TelriVio
{
    public partial class BoardAbout : BoardBindableUserControl
    {
        string m_BannerVerticalImagePath;

        public Button OkButton
        {
            get { return ButtonOk; }
        }
        
        public string BannerVerticalImagePath
        {
            get { return m_BannerVerticalImagePath; }
            set
            {
                m_BannerVerticalImagePath = value;
                NotifyPropertyChanged("BannerVerticalImagePath");
            }
        }

        public BoardAbout()
        {
            // This is a plain string match on the theme name, so only Blue gets the colour banner.
            // Every other theme, including a null one, gets the grayscale image.
            if (ActiproSoftware.Windows.Themes.ThemeManager.CurrentTheme == ActiproSoftware.Windows.Themes.CommonThemeName.Blue.ToString())
            {
                BannerVerticalImagePath = "pack://application:,,,/TelriVio;component/EvvaRex/BoardOptions/BannerVertical.png";
            }
            else
            {
                BannerVerticalImagePath = "pack://application:,,,/TelriVio;component/EvvaRex/BoardOptions/BannerVerticalGrayScale.png";
            }
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ThisWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
