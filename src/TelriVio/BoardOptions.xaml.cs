/*
 * Hosts the options dialog, which builds seven option panels when it is constructed and lists them
 * in OptionList. When the list's selection changes, the subtitle and image come from the selected
 * panel. Clicking OK only sets DialogResult. Writing or abandoning the edits is left to the public
 * SaveChanges and DiscardChanges, which both act on the shared client and server settings stores.
 * Dispose drops the workspace reference that the constructor handed to the default panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using BoardUtilities.Globalization;
using BoardUtilities;


namespace TelriVio
{
    public partial class BoardOptions : BoardBaseClasses.BoardBindableUserControl, IDisposable
    {

        List<BoardBaseClasses.BoardBindableUserControl> m_OptionList = new List<BoardBaseClasses.BoardBindableUserControl>();
        BoardOptionsDefault m_boardOptionsDefault = new BoardOptionsDefault();
        BoardOptionsLicenses m_boardOptionsLicenses = new BoardOptionsLicenses();
        BoardOptionsHost m_boardOptionsHost = new BoardOptionsHost();
        BoardOptionsResources m_boardOptionsResources = new BoardOptionsResources();
        BoardOptionsPrint m_boardOptionsPrint = new BoardOptionsPrint();
        BoardOptionsLocalEngine m_boardOptionsLocalEngine = new BoardOptionsLocalEngine();
        BoardOptionsBroadcasting m_boardOptionsBroadcasting = new BoardOptionsBroadcasting();

        /// <summary>
        /// Starts false and becomes true only when OK is clicked. Nothing here sets it back to
        /// false, so it stays true for the life of the instance.
        /// </summary>
        bool dialogResult = false;

        public bool DialogResult
        {
            get { return dialogResult; }
            private set { dialogResult = value; }
        }

        /// <summary>
        /// Read-only access for the 'Ok' button and its parental windows
        /// so that one can tab from the buttons to the options list
        /// </summary>
        public Button OkButton
        {
            get { return ButtonOk; }
        }

        /// <summary>
        /// Read-only access for the 'Cancel' button and its parental windows
        /// so that one can tab from the buttons to the options list
        /// </summary>
        public Button CancelButton
        {
            get { return ButtonCancel; }
        }

        public List<BoardBaseClasses.BoardBindableUserControl> OptionList
        {
            get { return m_OptionList; }
        }

        string m_windowSubtitle;
        public string WindowSubtitle
        {
            get { return m_windowSubtitle; }
            set
            {
                m_windowSubtitle = value;
                NotifyPropertyChanged("WindowSubtitle");
            }
        }

        string m_BannerHorizontalImagePath;
        public string BannerHorizontalImagePath
        {
            get { return m_BannerHorizontalImagePath; }
            set
            {
                m_BannerHorizontalImagePath = value;
                NotifyPropertyChanged("BannerHorizontalImagePath");
            }
        }

        string m_OptionImagePath;
        public string OptionImagePath
        {
            get { return m_OptionImagePath; }
            set
            {
                m_OptionImagePath = value;
                NotifyPropertyChanged("OptionImagePath");
            }
        }

        public BoardOptions(IConfigurableWorkspace Workspace)
        {
            //
            // Cause the settings to be dirty, so that the reset works properly on an un-reset load
            //
            BoardSharedStructures.ClientSettings.Default.Save(true);
            BoardSharedStructures.ServerSettings.Default.Save(true);

            // The insertion order is the order exposed through OptionList. It differs from the
            // field order: Host comes before Licenses, and Resources comes last.
            m_OptionList.Add(m_boardOptionsDefault);
            m_OptionList.Add(m_boardOptionsHost);
            m_OptionList.Add(m_boardOptionsLicenses);
            m_OptionList.Add(m_boardOptionsLocalEngine);
            m_OptionList.Add(m_boardOptionsPrint);
            m_OptionList.Add(m_boardOptionsBroadcasting);
            m_OptionList.Add(m_boardOptionsResources);

            // Only the default panel receives the workspace. Dispose clears it again.
            m_boardOptionsDefault.Workspace = Workspace;

            BannerHorizontalImagePath = GetThemeBasedHeader(false);

            // The banner path is set first, so the bindings created by the XAML see a value
            // straight away.
            InitializeComponent();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Copies the host panel's collection into a new array sized to its Count, in enumeration
        /// order. For example, three hosts become array slots 0, 1 and 2. The copy replaces the
        /// stored Hosts, and then both stores are saved.
        /// </summary>
        public void SaveChanges()
        {
            //
            // Do an array conversion
            //
            var hostDescriptions = new BoardUtilities.HostDescription[m_boardOptionsHost.Hosts.Count];
            int index = 0;
            foreach (HostDescription h in m_boardOptionsHost.Hosts)
            {
                hostDescriptions[index] = h;
                index++;
            }
            BoardSharedStructures.ClientSettings.Default.Hosts = hostDescriptions;
            // If the stored language names a different culture from the one currently in use,
            // LanguageChanged is flagged. The flag is only ever set here, never cleared. A
            // Language value that is not a known culture name makes GetCultureInfo throw, and that
            // exception is not caught here.
            if (LocalizationManager.CurrentCulture != System.Globalization.CultureInfo.GetCultureInfo(BoardSharedStructures.ClientSettings.Default.Language))
            {
                BoardSharedStructures.ClientSettings.Default.LanguageChanged = true;
            }

            // Each store is saved in its own try block, so a failure on the client settings still
            // lets the server settings be saved. Only BoardClientException is caught and shown as
            // a warning. Any other exception leaves the method.
            try 
            {
                BoardSharedStructures.ClientSettings.Default.Save(false);
            }
            catch(BoardSharedStructures.BoardClientException b)
            {
                BoardUtilities.BoardMessageBox.Show(b.Message, "Cannot Save Settings", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            try 
            {
                BoardSharedStructures.ServerSettings.Default.Save(false);
            }
            catch(BoardSharedStructures.BoardClientException b)
            {
                BoardUtilities.BoardMessageBox.Show(b.Message, "Cannot Save Settings", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        public void DiscardChanges()
        {
            // Both stores are reset, so edits made in any panel are dropped, not just those in the
            // selected one.
            BoardSharedStructures.ClientSettings.Default.ResetPendingChanges();
            BoardSharedStructures.ServerSettings.Default.ResetPendingChanges();
        }

        private void List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The is check is also false for a null selection. In that case the subtitle and image
            // keep their previous values.
            if (List.SelectedItem is IBoardOptionsPanel == false)
            {
                return;
            }

            IBoardOptionsPanel optionPanel = (IBoardOptionsPanel)List.SelectedItem;

            WindowSubtitle      = optionPanel.Description;
            OptionImagePath     = optionPanel.OptionImagePath;
        }

        /// <summary>
        /// Picks the horizontal banner. A null theme, Blue or Gray gives the colour image, and any
        /// other theme name gives the grayscale one. For example, Blue gives BannerHorizontal.png.
        /// </summary>
        static private string GetThemeBasedHeader(bool isOfficeAddin)
        {

            if (ActiproSoftware.Windows.Themes.ThemeManager.CurrentTheme == null ||
                ActiproSoftware.Windows.Themes.ThemeManager.CurrentTheme == ActiproSoftware.Windows.Themes.CommonThemeName.Blue.ToString() ||
                ActiproSoftware.Windows.Themes.ThemeManager.CurrentTheme == ActiproSoftware.Windows.Themes.CommonThemeName.Gray.ToString())
            {
                return "pack://application:,,,/TelriVio;component/EvvaRex/BoardOptions/BannerHorizontal.png";
            }
            else
            {
                return "pack://application:,,,/TelriVio;component/EvvaRex/BoardOptions/BannerHorizontalGrayScale.png";
            }
        }

        /// <summary>
        /// Disposes the object, in the Board pattern
        /// </summary>
        public new void Dispose()
        {
            // Because the method is declared with new, calls through a BoardOptions reference or
            // through IDisposable reach this method. A call made through a base-class reference
            // reaches the base method instead. A second call finds the field null and does
            // nothing.
            if (m_boardOptionsDefault!=null)
            {
                m_boardOptionsDefault.Workspace = null;
                m_boardOptionsDefault = null;
            }
        }
    }
}
