/*
 * Runs the corporate identity dialog. On initialization it saves the shared board context and
 * swaps in a temporary design-mode capsule and screen. On load it fills the toolbox and corporate
 * colour view models. Tab and list selection choose which toolbox's format tabs and preview are
 * shown. Saving goes through both view models, and a failure sets a flag that keeps the dialog
 * open. The Save and Close path and the closing path both put back the saved capsule, screen and
 * design mode before broadcasting a change message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BoardAnalyzerUtils.Configuration;
using BoardSharedStructures;
using BoardSharedStructures.Factory;
using TelriVio.ToolBoxes;
using TelriVio.ToolBoxes.NewStickyNotes;
using BoardUtilities;
using BoardClientLibrary;
using BoardModelView.ViewModel.ToolBoxes.TextBox;
using BoardUtilities.Boards;
using GalaSoft.MvvmLight.Messaging;
using BoardSiteMapLibrary;
using BoardUtilities.Globalization;
using ViewModelUtils;
using ViewModelUtils.BoardMVVM;
using BoardSharedStructures.BoardBaseClasses;
using BoardBaseClasses;
using BoardModelView.ViewModel.ToolBoxes.StickyNotes;
using BoardAnalyzerUtils;
namespace TelriVio
{
    /// <summary>
    /// Interaction logic for CorporateIdentityManagementView.xaml
    /// </summary>
    public partial class CorporateIdentityManagementWindow : UserControl, IDisposable, IDialogWithIsClosingValidation, IDialogWithValidation
    {
        #region Properties

        /// <summary>
        /// Created on first access, so the markup bindings and the handlers all share one instance.
        /// </summary>
        private CorporateColorViewModel _corporateColorViewModel;
        public CorporateColorViewModel CorporateColorViewModel
        {
            get { return _corporateColorViewModel ?? (_corporateColorViewModel = new CorporateColorViewModel()); }
        }

        private ToolboxConfigurationViewModel _toolboxConfigurationViewModel;
        public ToolboxConfigurationViewModel ToolboxConfigurationViewModel
        {
            // Built on first access with the toolbox utilities that the constructor stores in its
            // first statement.
            get { return _toolboxConfigurationViewModel ?? (_toolboxConfigurationViewModel = new ToolboxConfigurationViewModel(m_toolboxUtils)); }
        }
                
        private readonly IToolBoxUtils m_toolboxUtils;

        /// <summary>
        /// These are saved in OnInitialized. ResetBoardContext restores the capsule, screen and
        /// design mode, and CancelPengingChanges restores the colour string.
        /// </summary>
        private Capsule m_originalCapsule;
        private Screen m_originalScreen;
        private string m_originalCorporateColors;
        /// <summary>
        /// Set by Save when either view model throws BoardClientException; both dialog validation
        /// methods read it to keep the dialog open.
        /// </summary>
        private bool m_saveFailed;
        private bool m_originalDesignMode;

        public Button SaveAndCloseButton { get { return btnSaveAndClose; } }
        public Button CancelButton { get { return btnCancel; } }
        #endregion

        #region Event Handlers

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Toolboxes load before corporate colours.
            ToolboxConfigurationViewModel.LoadToolboxes();
            CorporateColorViewModel.LoadCorporateColorConfigurations();
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {            
            var mainTab = sender as TabControl;
            if (mainTab == null)
            {
                return;
            }
            // The selected item is assumed to be a TabItem; the switch compares the element name
            // given in markup.
            var currentSelectedTab =((TabItem)mainTab.SelectedItem).Name;

            switch(currentSelectedTab)
            {                
                case "ToolBoxAvailability":
                    break;
                case "ToolBoxConfiguration":
                    // A control is picked only when none is selected, so the user's earlier choice
                    // survives leaving and returning to the tab.
                    if (ControlsList.SelectedItems.Count == 0)
                    {
                        SelectFirstAvailableControl();
                    }
                    break;
                case "CorporateColor":
                    break;
            }            
        }       

        public CorporateIdentityManagementWindow(IToolBoxUtils toolboxUtils)
        {   
            m_toolboxUtils = toolboxUtils;
            InitializeComponent();
            // The control is its own DataContext, so markup binds straight to the two view model
            // properties.
            DataContext = this;
            Loaded += MainWindow_Loaded;
            ColorPickerPreview.RemoveMoreOptionsClickEvent();
        }

        /// <summary>
        /// The current capsule, screen and corporate colours are saved first, then replaced with a
        /// throwaway design-mode capsule. The capsule has a root folder with one subfolder and a
        /// new screen, so previews are built without touching the user's open capsule.
        /// ResetBoardContext puts the capsule, screen and design mode back.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            m_originalCapsule = BoardContext.Current.CurrentCapsule;
            m_originalScreen = BoardContext.Current.CurrentScreen;
            m_originalCorporateColors = BoardContext.Current.CorporateColors;
            m_originalDesignMode = BoardContext.Current.IsDesignMode;

            BoardContext.Current.IsDesignMode = true;
            BoardContext.Current.CurrentCapsule = new Capsule
                                                      {
                                                          SiteMapDefinition = new SiteMapDefinition
                                                              {
                                                                  Root = new SiteMapFolder()
                                                              }
                                                      };
            // The single subfolder can only be added once the root exists, so it is added after
            // the initializer.
            BoardContext.Current.CurrentCapsule.SiteMapDefinition.Root.Folders.Add(new SiteMapFolder());
            var newscreen = new Screen();
            string hostDbLastConnection = ClientSettings.Default.GetLastDatabase(BoardContext.Current.ConnectedHost);

            // The host's last used database is preferred; otherwise the first available one is
            // used, or null when none are listed.
            if (hostDbLastConnection != null)
                newscreen.DefaultDatabase = hostDbLastConnection;
            else
            {
                newscreen.DefaultDatabase = BoardContext.Current.AvailableDatabases.FirstOrDefault();
            }
            // The screen is added to the capsule's opened screens first and then made current.
            BoardContext.Current.CurrentCapsule.AddScreenToOpenedScreens(newscreen);
            BoardContext.Current.CurrentScreen = newscreen;
        }

        #endregion

        #region Private Methods

        private bool NeedToSaveChanges()
        {
            // True when either view model reports unsaved changes.
            return ToolboxConfigurationViewModel.NeedToSaveChangesToFile ||
                   CorporateColorViewModel.NeedToSaveChangesToFile;
        }

        private MessageBoxResult WantToSaveWindow()
        {
            var result = BoardMessageBox.Show(Localize.Me("Do you want to save changes to your Corporate Identity settings?"), Localize.Me("Close"), MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            // Only Yes triggers a save here; the result is handed back so the caller can act on
            // Cancel and No.
            if (result == MessageBoxResult.Yes)
            {
                Save();
            }
            return result;
        }

        private MessageBoxResult WantToResetCustomizationWindow()
        {
            return BoardMessageBox.Show(Localize.Me("This operation removes all customizations and resets Board's default settings. \nAre you sure you want to continue?"), Localize.Me("Confirmation"), MessageBoxButton.YesNo, MessageBoxImage.Question);
        }         

        private void Save()
        {
            // Cleared before each attempt so an earlier failure does not block a later successful
            // save.
            m_saveFailed = false;
            try
            {
                // Toolbox settings are saved first; if that throws, the colour save is skipped.
                ToolboxConfigurationViewModel.Save();
                CorporateColorViewModel.Save();
            }
            catch (BoardClientException bce)
            {
                // Only BoardClientException is caught, and any other exception propagates. The
                // wait cursor is cleared here because callers set it before Save and clear it
                // themselves only on success.
                m_saveFailed = true;
                MouseManager.SetToNull();
                BoardMessageBox.Show(Localize.Me("An error occurred during save operation."));
            }
        }

        private void CancelPengingChanges()
        {
            // Only the colour string is reverted; the capsule, screen and design mode are restored
            // by ResetBoardContext.
            BoardContext.Current.CorporateColors = m_originalCorporateColors;
        }

        private void ToolboxConfigureButton_OnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            var button = sender as Button;
            if (button == null)
            {
                return;
            }

            // A configure button sits inside a templated list item, so its DataContext is that
            // item's tool wrapper.
            var model = button.DataContext as ToolboxConfigurationViewModel.ToolModelWrapper;
            if (model != null)
            {
                SelectToolbox(model);
                // Selecting this tab raises TabControl_SelectionChanged, which now finds a
                // selection and does not fall back to the first control.
                ToolBoxConfiguration.IsSelected = true;
            }
        }

        private void ControlsList_OnSelectionChanged(object sender, SelectionChangedEventArgs selectionChangedEventArgs)
        {
            // Null when the selection is cleared; an item of another type makes the cast throw.
            var element = ((ToolboxConfigurationViewModel.ToolModelWrapper)ControlsList.SelectedItem);
            if (element == null)
            {
                return;
            }
            
            // The wait cursor stays on while the view model switches toolbox and the tabs are
            // rebuilt.
            MouseManager.SetWait();
            ToolboxConfigurationViewModel.NewToolboxHasBeenSelected(element);
            AddToolboxTabControl();
            MouseManager.SetToNull();
        }

        private void Reset_Button_Click(object sender, RoutedEventArgs routedEventArgs)
        {
            // The prompt offers only Yes and No, so any answer other than No goes ahead with the
            // reset.
            if (WantToResetCustomizationWindow() == MessageBoxResult.No)
            {
                return;
            }

            MouseManager.SetWait();            
            ApplyReset();
            MouseManager.SetToNull();
            BoardMessageBox.Show(String.Format(Localize.Me("Settings have been reset.")),Localize.Me("Info"));
        }        

        private void SelectFirstAvailableControl()
        {
            // First throws on an empty list, so the null check only guards against a null entry.
            var control = ToolboxConfigurationViewModel.AvailableControls.First();
            if (control != null)
            {
                SelectToolbox(control);
            }
        }

        private void ApplyReset()
        {
            CorporateColorViewModel.ApplyReset();

            // The selected control and tab index are read before the toolbox reset so they can be
            // reapplied after it.
            ToolboxConfigurationViewModel.ToolModelWrapper selectedElement = ((ToolboxConfigurationViewModel.ToolModelWrapper) ControlsList.SelectedItem);
            int currentTab = tabSettings.SelectedIndex;
            ToolboxConfigurationViewModel.ApplyReset();
            if (selectedElement == null)
            {
                return;
            }
            // Reselecting by name rebuilds the tabs, and then the previous tab index is set again.
            SelectToolbox(selectedElement);
            tabSettings.SelectedIndex = currentTab;
        }

        private void SelectToolbox(ToolboxConfigurationViewModel.ToolModelWrapper toolbox)
        {
            var controlsList = new List<ToolboxConfigurationViewModel.ToolModelWrapper>(ControlsList.Items.OfType<ToolboxConfigurationViewModel.ToolModelWrapper>());
            // Matching by ToolName rather than by reference lets a wrapper from an earlier list,
            // such as one kept across a reset, find its current counterpart.
            ToolboxConfigurationViewModel.ToolModelWrapper element = controlsList.FirstOrDefault(t => t.ToolName == toolbox.ToolName);
            if (element == null)
            {
                return;
            }
            // The found element is selected and passed to the view model, and then the settings
            // tabs are rebuilt for it.
            ControlsList.SelectedItem = element;            
            ToolboxConfigurationViewModel.HandleSelection((ToolboxConfigurationViewModel.ToolModelWrapper) ControlsList.SelectedItem);
            AddToolboxTabControl();             
        }

        private void AddToolboxTabControl()
        {
            // Passed to CreateSettingWindow as a callback; for chart controls with extended axes
            // it clears GroupName.
            Action<IConfigurationControl> triggerChartAxisChanges = delegate(IConfigurationControl configurationControl)
            {
                if (configurationControl is INewChartExtendedAxes)
                {
                    configurationControl.GroupName = "";
                }
            };

            var extendedControlsList = new List<IConfigurationControl>();
            TabControlUtilities.CreateSettingWindow(tabSettings, new List<BoardBaseControl> { ToolboxConfigurationViewModel.SelectedBoardBaseControl },
                                                    ref extendedControlsList,
                                                    TabControlUtilities.SpecifictTabToShow.OnlyFormatTabs, triggerChartAxisChanges);               

            // The Preview tab is added after the format tabs built above and hosts the selected
            // control itself.
            tabSettings.Items.Insert(tabSettings.Items.Count,
                                     new TabItem
                                         {
                                             Header = Localize.Me("Preview"),
                                             Content = ToolboxConfigurationViewModel.SelectedBoardBaseControl
                                         });
        }

        #endregion               

        private void AddColorButton_Click(object sender, RoutedEventArgs routedEventArgs)
        {
            // The picker gets this window's colour view model, so colours it adds show up in the
            // list here.
            var borderColor = new CustomColorPicker(CorporateColorViewModel);
            var boardModalWindow = new BoardModalWindow(borderColor, new[] { borderColor.OkButton, borderColor.CancelButton });            
            // Shown modally at 600 by 420 with the picker's OK and Cancel buttons.
            boardModalWindow.ShowDialog(600, 420);            
        }

        private void RemoveColorButton_Click(object sender, RoutedEventArgs routedEventArgs)
        {
            var deleteButton = sender as Button;
            var cc = deleteButton.DataContext as CorporateColor;

            if (cc != null)
            {
                CorporateColorViewModel.RemoveColor(cc);
            }         
        }

        public bool IsDialogValid(Button sender, BoardModalWindow win)
        {            
            // Only the Save and Close button passes validation here; any other sender returns
            // false.
            if (sender == SaveAndCloseButton)
            {                
                MouseManager.SetWait();
                Save();
                // When the save fails, the dialog stays open and the temporary context remains in
                // place.
                if (m_saveFailed)
                {
                    return false;
                }
                ResetBoardContext();
                // Subscribers on the default messenger are told the customization changed once the
                // original context is back.
                Messenger.Default.Send(new CorporateCustomizationHasBeenChanges());
                MouseManager.SetToNull();
                return true;
            }
            return false;
        }

        private void ResetBoardContext()
        {
            BoardContext.Current.CurrentScreen = m_originalScreen;
            BoardContext.Current.CurrentCapsule = m_originalCapsule;
            BoardContext.Current.IsDesignMode = m_originalDesignMode;
        }

        /// <summary>
        /// Cancel in the prompt, or a failed save, keeps the dialog open. No restores the original colours. After any
        /// other answer, or when nothing changed, the original context is restored and the change
        /// message is still sent.
        /// </summary>
        public bool IsClosingDialogValid(object sender, BoardModalWindow win)
        {
            if (NeedToSaveChanges())
            {
                // WantToSaveWindow already saves on Yes before the switch below runs.
                MessageBoxResult result = WantToSaveWindow();
                switch (result)
                {
                    case MessageBoxResult.Cancel:
                        return false;                    

                    case MessageBoxResult.No:
                        CancelPengingChanges();
                        break;

                    case MessageBoxResult.Yes:
                        MouseManager.SetWait();
                        Save();
                        if (m_saveFailed)
                        {
                            return false;
                        }
                        break;

                }
            }            
            // Reached after No, after a successful Yes, or when nothing needed saving.
            ResetBoardContext();
            Messenger.Default.Send(new CorporateCustomizationHasBeenChanges());            
            MouseManager.SetToNull();
            return true;
        }

        public void Dispose()
        {
        }
    }
}
