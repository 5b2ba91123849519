/*
 * Edits the named row formats stored on the server for one entity of one database, one named
 * format at a time. Selecting a name loads its table of per-element formats into RowsFormat and
 * keeps a serialized copy as a baseline. CheckSwitchStyle compares the live table against that
 * baseline and offers to save before another name is loaded, before Save As or Rename, and on
 * close. New, Save As, Rename, Delete and Set As Default each call the server, raise a change for
 * Styles and then reassign SelectedStyleName to reload. The grid rows come from ElementsToDisplay,
 * which filters cached elements in memory or queries the server after a debounce.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardClientLibrary.DataStructures;
using BoardSharedStructures;
using TelriVio;
using BoardUISharedServices.ContextForwarders;
using BoardUtilities;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.Editors;
using Infragistics.Windows.Selection;
using Infragistics.Windows.Themes;
using Infragistics.Windows.DataPresenter.Events;
using Jallelin.Shared.Expressions;
using Jallelin.Win32;
using TelriVio.DataBinding;

namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// Interaction logic for RowFormatConfigurator.xaml
    /// </summary>
    public partial class RowFormatConfigurator : AbstractFormatWindow
    {
        /// <summary>
        /// Backing field for the current name; it is left unchanged when loading the named format
        /// fails.
        /// </summary>
        private StyleNameWrapper m_selectedStyleName;

        public StyleNameWrapper SelectedStyleName
        {
            get { return m_selectedStyleName; }
            set
            {
                // The wait cursor is reset at the end whether the load succeeds or fails.
                MouseManager.SetWait();
                // CheckSwitchStyle always returns true, so this only gives the user a chance to
                // save pending edits before they are replaced.
                if (CheckSwitchStyle())
                {
                    try
                    {
                        // A null value loads nothing and keeps the current table, but the baseline
                        // below is still reset to it.
                        if (value != null)
                        {
                            RowsFormat = ServiceLocator.BoardServerService.EntityRowsFormatLoad(
                                DatabaseName, EntityIdx, value.Description);
                        }
                        // Resets the dirty baseline to the table just loaded, so a fresh load
                        // never prompts to save.
                        m_CurrentSerializedStyle = SerializationHelper.SerializeToString(RowsFormat);
                        m_selectedStyleName = value;
                    }
                    catch { BoardMessageBox.Show("Cannot load rows formatter.", "Server Error", MessageBoxButton.OK, MessageBoxImage.Exclamation); }
                }
                // Raised even when the load failed, so the grid and selector re-read their state
                // either way.
                NotifyPropertyChanged("ElementsToDisplay");
                NotifyPropertyChanged("SelectedStyleName");
                MouseManager.SetToNull();
            }
        }

        /// <summary>
        /// Serialized form of RowsFormat at the last load or save; any difference from the live
        /// serialization counts as unsaved edits.
        /// </summary>
        private string m_CurrentSerializedStyle;
        /// <summary>
        /// Non-cached searches run when the text is empty or has at least this many characters.
        /// </summary>
        private const int MIN_SEARCH_CHARACTERS = 1;
        private bool m_EmbeddedControl;
        /// <summary>
        /// Quiet period in milliseconds that typing must pause before a server-side search runs.
        /// </summary>
        private const int REMOTE_SEARCH_DELAY = 400;

        public string DatabaseName { get { return m_databaseName; } }


        public DataDictionary CurrentDataDictionary { get { return BoardContext.Current.GetDataDictionary(DatabaseName); } }

        private readonly string m_databaseName;

        public int EntityIdx { get { return m_entityIdx; } }

        private readonly int m_entityIdx;

        /// <summary>
        /// True only when an entity exists, a name is selected and that name matches the entity's
        /// default row formatter.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                Entity entity = CurrentEntity;
                return entity != null && SelectedStyleName != null && entity.DefaultRowFormatter == SelectedStyleName.Description;
            }
        }

        public Entity CurrentEntity
        {
            get
            {
                if (CurrentDataDictionary == null)
                    return null;
                return this.CurrentDataDictionary.GetEntity(EntityIdx);
            }
        }

        /// <summary>
        /// Builds a fresh list on each read from the names stored under EntityIdx, which is empty
        /// when the entity has none. Each wrapper is flagged if it is the entity's default.
        /// </summary>
        public List<StyleNameWrapper> Styles
        {
            get
            {
                List<StyleNameWrapper> styles = new List<StyleNameWrapper>();
                if (CurrentDataDictionary.EntityRowFormats.ContainsKey(EntityIdx))
                    styles.AddRange(CurrentDataDictionary.EntityRowFormats[EntityIdx].Select(x => new StyleNameWrapper { Description = x, IsDefault = x == CurrentEntity.CoreEntity.DefaultRowFormatter }));
                // Sorts by Description through StyleNameWrapper.CompareTo.
                styles.Sort();
                return styles;
            }
        }

        public Visibility VisibilityWhileEmbedded
        {
            get
            {
                if (m_EmbeddedControl)
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public RowFormatConfigurator(int entityIdx, string dbName) : this(entityIdx, dbName, false) { }

        public RowFormatConfigurator(int entityIdx, string dbName, bool embeddedControl)
        {
            m_EmbeddedControl = embeddedControl;
            // The empty table and its baseline are set before InitializeComponent, so bindings
            // read during initialization see a non-null table and no pending edits.
            RowsFormat = new GenericSerializableHashtable<int, RowFormat>();
            m_CurrentSerializedStyle = SerializationHelper.SerializeToString(RowsFormat);
            m_databaseName = dbName;
            m_entityIdx = entityIdx;
            InitializeComponent();
            // Initial font selection shown in the editor: Arial, size 12.
            FontFamilyCB.SelectedValue = FontFamilyComboBox.GetFontFamily("Arial");
            FontSizeCB.SelectedValue = 12;
            this.BorderPicker.MarginChanged += new PresetBorderPicker.MarginChangedEventHandler(this.BorderPicker_MarginChanged);
            this.SourceDataGrid.SelectedItemsChanged += new EventHandler<SelectedItemsChangedEventArgs>(SourceDataGrid_SelectedItemsChanged);
        }

        /// <summary>
        /// Detects unsaved edits by comparing serialized text, not by tracking changes. On Yes it
        /// saves under the selected name and keeps its default status. On No the edits are left in
        /// place and the baseline is not moved. A failed save only shows a message, and the method
        /// returns true in every case.
        /// </summary>
        public bool CheckSwitchStyle()
        {
            if (m_CurrentSerializedStyle != SerializationHelper.SerializeToString(RowsFormat))
            {
                if (BoardMessageBox.Show(string.Format(Localize.Me("Do you want to save the changes to '{0}'?"), SelectedStyleName), Localize.Me("Save Changes"), MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.No) return true;
                try
                {
                    ServiceLocator.BoardServerService.EntityRowsFormatSave(DatabaseName, EntityIdx, SelectedStyleName.Description, RowsFormat, IsDefault);
                    m_CurrentSerializedStyle = SerializationHelper.SerializeToString(RowsFormat);
                }
                catch { BoardMessageBox.Show("Cannot save rows formatter.", "Server Error", MessageBoxButton.OK, MessageBoxImage.Exclamation); }
            }
            return true;
        }

        /// <summary>
        /// Makes sure the selected cell's element and row type have a format entry with a border
        /// thickness, then loads that thickness into the border picker.
        /// </summary>
        private void SourceDataGrid_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            if ((this.SourceDataGrid != null) && (this.SourceDataGrid.SelectedItems.Any<ISelectableItem>() && (this.SourceDataGrid.SelectedItems.Cells.Count > 0)))
            {
                // Only the first selected cell is used; its value carries the element and the row
                // type.
                RowFormatterValue value = (RowFormatterValue)this.SourceDataGrid.SelectedItems.Cells[0].Value;
                // Adding an entry changes the serialized table, so selecting a cell alone can make
                // CheckSwitchStyle see pending edits.
                if (!RowsFormat.ContainsKey(value.Element.Idx))
                {
                    RowsFormat.Add(value.Element.Idx, new RowFormat());
                }
                if (!RowsFormat[value.Element.Idx].GetBasedOnType(value.Type).BorderThickness.HasValue)
                {
                    // Default border with Thickness(left, top, right, bottom) = (0, 0, 1, 1): a
                    // one-unit line on the right and bottom only.
                    RowsFormat[value.Element.Idx].GetBasedOnType(value.Type).BorderThickness = new System.Windows.Thickness?(new System.Windows.Thickness(0.0, 0.0, 1.0, 1.0));
                }
                // The flag is set only while the picker is resynced, which marks this picker
                // update as programmatic rather than a user edit.
                this._ignoreBorderPickerChanges = true;
                this.BorderPicker.ReSyntonizePicker(RowsFormat[value.Element.Idx].GetBasedOnType(value.Type).BorderThickness.Value);
                this._ignoreBorderPickerChanges = false;
            }
        }

        /// <summary>
        /// After confirmation, replaces the table with an empty one without moving the baseline, so
        /// the clear counts as an unsaved edit.
        /// </summary>
        protected void ClearAll(object sender, ExecuteRoutedEventArgs e)
        {
            if (MessageBoxResult.No.Equals(BoardMessageBox.Show("Do you want to clear all?", "Rows formatter", MessageBoxButton.YesNo, MessageBoxImage.Exclamation))) return;
            RowsFormat = new GenericSerializableHashtable<int, RowFormat>();
            NotifyPropertyChanged("ElementsToDisplay");
        }
        
        /// <summary>
        /// Offers to save pending edits, then asks for a new name and saves the current table under
        /// it as a non-default format.
        /// </summary>
        private void SaveAs(object sender, ExecuteRoutedEventArgs e)
        {
            if (CheckSwitchStyle())
            {

                // Passing the existing names lets the input box reject a name that is already
                // taken.
                InputBox ibx = new InputBox(Localize.Me("Save selected Rows Formatter As"), Localize.Me("Save as:"), Styles.Select(x => x.Description).ToList(), String.Empty, System.Windows.Visibility.Visible, Localize.Me("A Row Formatter with this name already exist."), false);
                BoardModalWindow bmw = new BoardModalWindow(ibx, ibx.OkButton, ibx.CancelButton) { Title = "" };
                bmw.WindowClosed += (sender1, e1) =>
                {
                    if (e1.ClickedClosingButton == ibx.OkButton)
                    {
                        // On a save failure the message is shown, but the list refresh and
                        // reselection below still run.
                        try { ServiceLocator.BoardServerService.EntityRowsFormatSave(DatabaseName, EntityIdx, ibx.Text, RowsFormat, false); }
                        catch { BoardMessageBox.Show("Cannot save rows formatter.", "Server Error", MessageBoxButton.OK, MessageBoxImage.Exclamation); }
                        NotifyPropertyChanged("Styles");
                        // Assigning null and then the new name clears the selection without a
                        // load; the second assignment loads the saved format back from the server.
                        SelectedStyleName = null;
                        SelectedStyleName = new StyleNameWrapper() { Description = ibx.Text, IsDefault = false };
                    }
                };
                bmw.ShowDialog();
            }
        }

        /// <summary>
        /// After confirmation, deletes the selected name on the server and then clears the editor.
        /// </summary>
        private void Delete(object sender, ExecuteRoutedEventArgs e)
        {
            if (MessageBoxResult.No.Equals(BoardMessageBox.Show(String.Format(Localize.Me("Do you want to delete '{0}'?"), SelectedStyleName), Localize.Me("Rows formatter"), MessageBoxButton.YesNo, MessageBoxImage.Exclamation, false))) return;
            try
            {
                ServiceLocator.BoardServerService.EntityRowsFormatDelete(DatabaseName, EntityIdx, SelectedStyleName.Description);
                // Moving the baseline to the current table first discards any unsaved edits, so no
                // save prompt appears for the deleted name.
                m_CurrentSerializedStyle = SerializationHelper.SerializeToString(RowsFormat);
                NotifyPropertyChanged("Styles");
                // Both the table and its baseline are reset, so the null selection below finds
                // nothing to save.
                RowsFormat = new GenericSerializableHashtable<int, RowFormat>();
                m_CurrentSerializedStyle = SerializationHelper.SerializeToString(RowsFormat);
                NotifyPropertyChanged("ElementsToDisplay");
                SelectedStyleName = null;
            }
            catch { BoardMessageBox.Show("Cannot delete rows formatter.", "Server Error", MessageBoxButton.OK, MessageBoxImage.Exclamation); }
        }

        /// <summary>
        /// Saves the current table under the new name, then deletes the old name.
        /// </summary>
        private void Rename(object sender, ExecuteRoutedEventArgs e)
        {
            if (CheckSwitchStyle())
            {
                StyleNameWrapper oldName = SelectedStyleName;
                InputBox ibx = new InputBox(Localize.Me("Rename selected Rows Formatter"), Localize.Me("Rename as:"), Styles.Select(x => x.Description).ToList(), String.Empty, System.Windows.Visibility.Visible, Localize.Me("A Row Formatter with this name already exist."), false);
                BoardModalWindow bmw = new BoardModalWindow(ibx, ibx.OkButton, ibx.CancelButton) { Title = "" };
                bmw.WindowClosed += (sender1, e1) =>
                {
                    if (e1.ClickedClosingButton == ibx.OkButton)
                    {
                        try
                        {
                            // IsDefault is evaluated while the old name is still selected, so the
                            // default status carries over to the new name.
                            ServiceLocator.BoardServerService.EntityRowsFormatSave(DatabaseName, EntityIdx, ibx.Text, RowsFormat, IsDefault);
                            // Runs only if the save succeeded, so a failed save never removes the
                            // old format.
                            ServiceLocator.BoardServerService.EntityRowsFormatDelete(DatabaseName, EntityIdx, oldName.Description);
                        }
                        catch { BoardMessageBox.Show("Cannot rename rows formatter.", "Server Error", MessageBoxButton.OK, MessageBoxImage.Exclamation); }
                        // The baseline moves even after a failure, so the reselection below does
                        // not prompt.
                        m_CurrentSerializedStyle = SerializationHelper.SerializeToString(RowsFormat);
                        NotifyPropertyChanged("Styles");
                        SelectedStyleName = null;
                        SelectedStyleName = new StyleNameWrapper() { Description = ibx.Text, IsDefault = IsDefault };
                    }
                };
                bmw.ShowDialog();
            }
        }

        /// <summary>
        /// Gives the user a last chance to save; the return value is ignored.
        /// </summary>
        private void CloseClick(object sender, RoutedEventArgs e)
        {
            CheckSwitchStyle();
        }

        /// <summary>
        /// Loads the whole element list only for entities that are cached. It returns null when
        /// there is no entity, when the entity is not cached, or when loading throws.
        /// </summary>
        public List<Element> AllElements
        {
            get
            {
                if (CurrentEntity == null)
                    return null;
                if (!CurrentEntity.Caching)
                    return null;
                try { return new EntityElementsList(CurrentEntity, DatabaseName, String.Empty, SearchOption.CODE).Elements; }
                catch { return null; }
            }
        }


        /// <summary>
        /// Creates an empty format under a new name on the server and selects it. The setter then
        /// asks about any unsaved edits to the previous name.
        /// </summary>
        private void New(object sender, ExecuteRoutedEventArgs e)
        {          
            InputBox ibx = new InputBox(Localize.Me("Rows formatter name"), Localize.Me("Name:"), Styles.Select(x => x.Description).ToList(), String.Empty, System.Windows.Visibility.Visible, Localize.Me("A Row Formatter with this name already exist."), false);
            BoardModalWindow bmw = new BoardModalWindow(ibx, ibx.OkButton, ibx.CancelButton) { Title = "" };
            bmw.WindowClosed += (sender1, e1) =>
            {
                if (e1.ClickedClosingButton == ibx.OkButton)
                {
                    try { ServiceLocator.BoardServerService.EntityRowsFormatSave(DatabaseName, EntityIdx, ibx.Text, new GenericSerializableHashtable<int, RowFormat>(), false); }
                    catch { BoardMessageBox.Show("Cannot create rows formatter.", "Server Error", MessageBoxButton.OK, MessageBoxImage.Exclamation); }
                    NotifyPropertyChanged("Styles");
                    SelectedStyleName = null;
                    SelectedStyleName = new StyleNameWrapper() { Description = ibx.Text, IsDefault = false };
                }
            };
            bmw.ShowDialog();
        }

        /// <summary>
        /// Saves the current table under the selected name, keeps its default status, moves the
        /// baseline and confirms. Any exception, including one from the empty-format check, shows
        /// the error message.
        /// </summary>
        private void Save(object sender, ExecuteRoutedEventArgs e)
        {
            try
            {
                CheckCellFormatIsEmpty();
                ServiceLocator.BoardServerService.EntityRowsFormatSave(DatabaseName, EntityIdx, SelectedStyleName.Description, RowsFormat, IsDefault);
                m_CurrentSerializedStyle = SerializationHelper.SerializeToString(RowsFormat);
                BoardMessageBox.Show(String.Format(Localize.Me("Rows formatter saved as '{0}'."), SelectedStyleName));
            }
            catch { BoardMessageBox.Show("Cannot save rows formatter.", "Server Error", MessageBoxButton.OK, MessageBoxImage.Exclamation); }
        }

        /// <summary>
        /// Builds the grid table. Row -1, "Default Row Template", is always listed first when
        /// elements are available. Otherwise GetTableFromElements receives null.
        /// </summary>
        public DataTable ElementsToDisplay
        {
            get
            {
                if (CurrentEntity == null)
                    return GetTableFromElements(null);
                if (CurrentEntity.Caching)
                {
                    if (AllElements != null)
                    {
                        // For cached entities the search box filters the full list in memory.
                        List<Element> entityElements = new List<Element> { new Element(-1, Localize.Me("Default Row Template"), String.Empty) };
                        entityElements.AddRange(AllElements.FindAll(ElementMatchesFindBox));
                        return GetTableFromElements(entityElements);
                    }
                    return GetTableFromElements(null);
                }
                // Non-cached entities query the server with the lowercased search text and the
                // chosen search option.
                if (this.SearchBoxPanel != null)
                {
                    if ((this.SearchBoxPanel.SearchText.Length == 0) || (this.SearchBoxPanel.SearchText.Length >= MIN_SEARCH_CHARACTERS))
                    {
                        EntityElementsList list = new EntityElementsList(CurrentEntity, DatabaseName, this.SearchBoxPanel.SearchText.ToLower(), this.SearchBoxPanel.SelectedSearchOption);
                        list.LoadElements();
                        List<Element> entityElements = new List<Element> { new Element(-1, Localize.Me("Default Row Template"), String.Empty) };
                        entityElements.AddRange(list.Elements);
                        return GetTableFromElements(entityElements);
                    }
                }
                return GetTableFromElements(null);
            }
        }

        /// <summary>
        /// Matching ignores case. DESCRIPTION matches a substring of the description and CODE
        /// matches a prefix of the code. Any other option accepts either. For example, search "ab"
        /// matches code "ABC" by prefix even when the description lacks "ab".
        /// </summary>
        private bool ElementMatchesFindBox(Element e)
        {
            if (e == null) return false;
            // Blank or whitespace-only text matches every element.
            if ((this.SearchBoxPanel.SearchText == null) || String.IsNullOrEmpty(this.SearchBoxPanel.SearchText.Trim()))
            {
                return true;
            }
            if (this.SearchBoxPanel.SelectedSearchOption == SearchOption.DESCRIPTION)
            {
                return ((e.Description != null) && e.Description.ToLower().Contains(this.SearchBoxPanel.SearchText.ToLower()));
            }
            if (this.SearchBoxPanel.SelectedSearchOption == SearchOption.CODE)
            {
                return ((e.Code != null) && e.Code.ToLower().StartsWith(this.SearchBoxPanel.SearchText.ToLower()));
            }
            // With a null description or null code, only the present field is tested.
            if ((e.Description != null) && (e.Code != null))
            {
                return (e.Description.ToLower().Contains(this.SearchBoxPanel.SearchText.ToLower()) || e.Code.ToLower().StartsWith(this.SearchBoxPanel.SearchText.ToLower()));
            }
            if (e.Description == null)
            {
                return e.Code.ToLower().StartsWith(this.SearchBoxPanel.SearchText.ToLower());
            }
            return e.Description.ToLower().Contains(this.SearchBoxPanel.SearchText.ToLower());
        }


        /// <summary>
        /// Cached entities refresh at once; otherwise typing is debounced so the server is queried
        /// only after a pause.
        /// </summary>
        private void SearchBox_SearchTextChanged(object sender, EventArgs e)
        {
            if (CurrentEntity.Caching)
            {
                NotifyPropertyChanged("ElementsToDisplay");
                return;
            }
            // The worker is created on first use and reused.
            if (delaySearchWorker == null)
            {
                delaySearchWorker = new BackgroundWorker();
                delaySearchWorker.DoWork += new DoWorkEventHandler(delaySearchWorker_DoWork);
            }
            // A running worker sees this flag and waits another full delay instead of starting a
            // second search.
            textChanged = true;
            if (!delaySearchWorker.IsBusy)
                delaySearchWorker.RunWorkerAsync();
        }

        private BackgroundWorker delaySearchWorker;
        private bool textChanged = false;

        /// <summary>
        /// Runs on a worker thread and sleeps in 400 ms steps until a whole step passes with no new
        /// typing. For example, keys at 0, 100 and 300 ms set the flag before the first sleep ends,
        /// so a second sleep runs and the refresh happens at about 800 ms.
        /// </summary>
        private void delaySearchWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            do
            {
                textChanged = false;
                Thread.Sleep(REMOTE_SEARCH_DELAY);
            } while (textChanged);
            // The property change is raised on the UI dispatcher because the grid binding must be
            // updated there.
            BoardContext.Current.UIDispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new System.Windows.Threading.DispatcherOperationCallback(delegate { NotifyPropertyChanged("ElementsToDisplay"); return null; }), null);
        }

        /// <summary>
        /// Gives the base window the grid that holds the format cells.
        /// </summary>
        protected override Infragistics.Windows.DataPresenter.XamDataGrid GetDataGrid()
        {
            return SourceDataGrid;
        }

        /// <summary>
        /// Saves the current table as the entity's default format under the selected name, then
        /// reloads that name so the list and flags reflect the new default.
        /// </summary>
        private void SetAsDefault(object sender, ExecuteRoutedEventArgs e)
        {
            try
            {
                var styleName = SelectedStyleName.Description;
                ServiceLocator.BoardServerService.EntityRowsFormatSave(DatabaseName, EntityIdx, styleName, RowsFormat, true);
                m_CurrentSerializedStyle = SerializationHelper.SerializeToString(RowsFormat);
                NotifyPropertyChanged("Styles");
                SelectedStyleName = null;
                SelectedStyleName = new StyleNameWrapper() { Description = styleName, IsDefault = true };
            }
            catch { BoardMessageBox.Show("Cannot set default row formatter.", "Server Error", MessageBoxButton.OK, MessageBoxImage.Exclamation); }
        }
    }
}
