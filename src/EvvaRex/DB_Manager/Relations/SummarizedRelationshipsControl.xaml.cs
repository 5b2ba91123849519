using System;
using System.Collections.Generic;
using System.ComponentModel;
using BoardProcedures.PMG;
using BoardUITestBed;
using BoardSharedStructures;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using TelriVio;
using System.Windows;
using System.Windows.Input;
using BoardSelectionConfigurator;
using BoardOptions.Configurator;
using EvvaRex.DB_Manager;
using BoardUtilities;
using BoardUtilities.Globalization;
using BoardSharedStructures.DBManagement;

namespace EvvaRex.DB_Manager.Relations
{
    /// <summary>
    /// Represents a Summarized relation to display a less entity in a summarized format.
    /// </summary>
    public partial class SummarizedRelationshipsControl : AbstractDBManagerControl
    {
        #region Members

        bool _result;
        RelationsControl _control;
        Entity _lessEntity;
        Entity _moreEntity;
        String _dbName;
        SummarizedRelationsDataSource _relations;

        Button _okButton;
        Button _cancelButton;

        #endregion

        #region Properties

        public bool Result
        {
            get { return _result; }
            private set { _result = value; }
        }

        public int[] CurrentRelations
        {
            get { return this.Relations.CurrentRelations; }
        }

        public Entity LessEntity
        {
            get { return _lessEntity; }
        }

        public Entity MoreEntity
        {
            get { return _moreEntity; }
        }

        public SummarizedRelationsDataSource Relations
        {
            get { return _relations; }
            private set
            {
                _relations = value;
                NotifyPropertyChanged("Relations");
            }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Creates the control that displays the relation in a summarized format.
        /// </summary>
        /// <param name="control">The control the relationship is attached to.</param>
        /// <param name="lessEntity">The less entity of the relationship.</param>
        /// <param name="moreEntity">The more entity of the relationship.</param>
        /// <param name="dbName">The dbName of the collection.</param>
        /// <param name="initialRelations">The relations already visited.</param>
        /// <param name="isReadOnly">Is true if we're in read only mode.</param>
        public SummarizedRelationshipsControl(RelationsControl control, Entity lessEntity, Entity moreEntity, String dbName, Int32[] initialRelations, Boolean isReadOnly = false)
        {
            this._control = control;
            this._lessEntity = lessEntity;
            this._moreEntity = moreEntity;
            this._dbName = dbName;

            // Both entities are required, because the data source built next reads them.
            if (this._lessEntity == null || this._moreEntity == null)
            {
                throw new BoardClientException(Localize.Me("Internal Error (invalid initializer)"), ExceptionTypeEnum.ProgrammingError);
            }

            this._relations = new SummarizedRelationsDataSource(this._control, this._lessEntity, this._moreEntity, dbName, initialRelations);

            // The data source is built before InitializeComponent so the Relations binding finds
            // it at once.
            this.InitializeComponent();
            this.DataContext = this;


            // Visibility of buttons.
            if (isReadOnly)
            {
                // Remove any button
                this.FooterControl.Children.Clear();
                this.FooterControl.AddButtons(new Button[] { this._cancelButton });
            }

            // Attach to the mouse event.
            this.RelationsElementsListView.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(RelationsElementsListView_PreviewMouseLeftButtonDown);
        }

        #endregion
        #region Events

        /// <summary>
        /// Open the SummarizedDefineMapping Control which allows the user to modify the relation between individual
        /// elements which make-up a larger set.  
        /// </summary>
        /// <param name="sender">The ListViewItem.</param>
        /// <param name="e">MouseButtonEventArgs.</param>
        private void RelationsElementsListView_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Get the ListBoxItem under the mouse
            ListBoxItem itemUnderMouse = ListBoxUtilities.GetListBoxItemUnderMouseOver(RelationsElementsListView);

            // React if the mouse is over an item.
            if (itemUnderMouse != null)
            {
                KeyedItem<Element, ObservableCollection<int>> selectedKey = itemUnderMouse.Content as KeyedItem<Element, ObservableCollection<int>>;
                if (selectedKey == null)
                {
                    return;
                }
                UserSelection us = null;
                FilterParams fp = null;
                // A preselection is built only for a cached less entity; otherwise the window
                // opens with no selection or filter.
                if (this.LessEntity.Caching)
                {
                    us = new UserSelection(this.LessEntity, UserSelectionMode.Normal);
                    fp = new FilterParams();
                    // Value is read here before the later null check, so a null Value throws at
                    // this point.
                    fp.ElementIdxList = new int[selectedKey.Value.Count];
                    fp.EntityIdx = this.LessEntity.Idx;
                    // The filter limits the choice to the element idxs already related to the
                    // clicked element.
                    fp.FilterMode = FiltersTypeEnum.ScopeIdx;
                    if (selectedKey.Value != null)
                    {
                        for (int i = 0; i < selectedKey.Value.Count; i++)
                        {
                            fp.ElementIdxList[i] = selectedKey.Value[i];
                        }
                    }
                    foreach (int idx in selectedKey.Value)
                    {
                        us.ElementsList.Add(new UserSelectionElement(idx));
                    }
                }
                SelectMembersWindow ss = new SelectMembersWindow(this.LessEntity.Idx,
                    us, // Defines the user Selection.
                    fp, // Defines the current FiltersList.
                    this._dbName,
                    false,
                    false,
                    false,
                    null,
                    false,
                    true);

                ss.SelectButtonLabel = Localize.Me("OK");
                ss.HideExclude = true;
                BoardModalWindow w = new BoardModalWindow(ss, ss.ClosingButtons);
                w.Title = selectedKey.Key.Description;
                w.ShowDialog();

                // Relations change only when the dialog confirms through its Select button;
                // closing any other way keeps them.
                if (ss.Result && ss.ExitButton == ss.Button_Select)
                {
                    List<int> newRelations = new List<int>();
                    foreach (UserSelectionElement elem in ss.NewUserSelection.ElementsList)
                    {
                        newRelations.Add(elem.ElementIdx);
                    }
                    // Replaces, not merges, the clicked element's children with the new selection.
                    this.Relations.SetRelations(selectedKey.Key.Idx, newRelations);
                }
            }
        }

        #endregion
        #region AbstractDBMControl Implementation

        /// <summary>
        /// Returns the default footer buttons.
        /// </summary>
        /// <returns>An array of buttons.</returns>
        public override Button[] GetFooterButtons()
        {
            return new Button[] { this._okButton, this._cancelButton };
        }

        /// <summary>
        /// Replies the closing buttons.
        /// </summary>
        /// <returns>An array of buttons.</returns>
        public override Button[] GetClosingButtons()
        {
            return new Button[] { this._okButton, this._cancelButton };
        }

        /// <summary>
        /// Standard initializer for buttons, in this case for footer buttons.
        /// </summary>
        protected override void InitializeButtons()
        {
            _okButton = new Button();
            _okButton.IsDefault = true;
            _okButton.Content = Localize.Me("OK");
            _okButton.Click += new RoutedEventHandler(_okButton_Click);

            _cancelButton = new Button();
            _cancelButton.IsCancel = true;
            _cancelButton.Content = Localize.Me("Cancel");
        }

        /// <summary>
        /// Puts Result to true for execute behavior in outer classes.
        /// </summary>
        /// <param name="sender">The button (OK).</param>
        /// <param name="e">The routed event.</param>
        private void _okButton_Click(object sender, RoutedEventArgs e)
        {
            // Only sets Result; closing is left to the closing buttons the host window receives.
            this.Result = true;
        }

        #endregion
    }
}
