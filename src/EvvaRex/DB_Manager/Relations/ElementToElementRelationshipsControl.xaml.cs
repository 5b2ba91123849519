/*
 * Edits the element-to-element mapping between two entities: each list item pairs an element of
 * the less entity with at most one element of the more entity. The Relations source is built on
 * first use, choosing the residual or analytical variant from the constructor flag and seeding it
 * with the initial relation array. Clicking an item opens a modal member picker for the more
 * entity; choosing a different member, or pressing Clear, updates the item and records the change
 * through Relations.SetRelation. Result becomes true only when OK is clicked, so a caller can tell
 * OK from Cancel before reading CurrentRelations.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BoardClientLibrary;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using BoardUtilities.Globalization;
using TelriVio;
using BoardUtilities;

namespace EvvaRex.DB_Manager.Relations
{
    public partial class ElementToElementRelationshipsControl : AbstractDBManagerControl
    {
        // For the Relations property.
        private int[] _initialRelations = null;

        /// <summary>
        /// Stays false unless the OK button is clicked; Cancel leaves it false.
        /// </summary>
        private bool _result = false;
        /// <summary>
        /// Bindable property.
        /// True if the user press OK.
        /// </summary>
        public bool Result
        {
            get { return _result; }
            private set { _result = value; }
        }

        private RelationsControl _control = null;
        private Entity _lessEntity = null;
        private Entity _moreEntity = null;
        private bool _residual = false;
        private string _dbName = null;

        /// <summary>
        /// Reading this creates the Relations source if it does not exist yet.
        /// </summary>
        public int[] CurrentRelations 
        { 
            get
            {
                return Relations.CurrentRelations;
            }
        }

        public Entity LessEntity
        {
            get
            {
                return _lessEntity;
            }
        }
        public Entity MoreEntity
        {
            get
            {
                return _moreEntity;
            }
        }

        private ElementToElementRelationsDataSource _relations = null;
        public ElementToElementRelationsDataSource Relations
        {
            get
            {
                // The variant is fixed on first read: _residual true gives
                // ResidualRelationsDataSource, false gives AnalyticalRelationsDataSource, both
                // seeded with _initialRelations.
                if (_relations == null)
                {
                    if (_residual)
                    {
                        _relations = new ResidualRelationsDataSource(_control, _lessEntity, _moreEntity, _dbName, _initialRelations);
                    }
                    else
                    {
                        _relations = new AnalyticalRelationsDataSource(_control, _lessEntity, _moreEntity, _dbName, _initialRelations);
                    }
                }
                return _relations;
            }
            private set
            {
                _relations = value;
                NotifyPropertyChanged("Relations");
            }
        }

        /// <summary>
        /// Builds a x to x relationship editor.
        /// </summary>
        /// <param name="lessEntity"></param>
        /// <param name="moreEntity"></param>
        public ElementToElementRelationshipsControl(RelationsControl control, Entity lessEntity, Entity moreEntity, bool residual, string dbName, int[] relations)
        {
            _initialRelations = relations;
            _control = control;
            _lessEntity = lessEntity;
            _moreEntity = moreEntity;
            _residual = residual;
            _dbName = dbName;
            InitializeComponent();
            this.DataContext = this;

            // Registered with handledEventsToo set to true, so the handler still runs when the
            // ListView has already marked the mouse-down as handled.
            RelationsElementsListView.AddHandler(ListView.MouseLeftButtonDownEvent,
                new System.Windows.Input.MouseButtonEventHandler(this.RelationsElementsListView_PreviewMouseLeftButtonDown), 
                true);
        }
        private void RelationsElementsListView_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click outside any item finds no ListBoxItem and does nothing.
            ListBoxItem item = ListBoxUtilities.GetListBoxItemUnderMouseOver(RelationsElementsListView);
            if (item != null)
            {
                KeyedItem<Element, Element> ki = item.Content as KeyedItem<Element, Element>;
                if (ki == null)
                {
                    return;
                }

                UserSelection us = null;
                FilterParams fp = null;

                // When the item already has a member, the picker opens with that single member
                // preselected and filtered; otherwise both stay null and it opens with no
                // preselection.
                if (ki.Value != null)
                {
                    us = new UserSelection(_moreEntity.Idx, UserSelectionMode.SELECTED_ELEMENTS);
                    us.ElementsList.Add(new UserSelectionElement(ki.Value.Idx));

                    fp = new FilterParams();
                    fp.EntityIdx = _moreEntity.Idx;
                    fp.FilterMode = FiltersTypeEnum.FILTER_BY_MULTIPLE_ALEVS;
                    fp.ElementIdxList = new int[] { ki.Value.Idx };
                }

                // Extra button passed to the picker; comparing ExitButton against it below tells a
                // Clear apart from a selection.
                Button removeSelectionButton = new Button();
                removeSelectionButton.Content = Localize.Me("Clear");

                BoardSelectionConfigurator.SelectMembersWindow window = new BoardSelectionConfigurator.SelectMembersWindow(_moreEntity.Idx, us, fp, _control.CurrentDatabase, false, true, true, new List<Button>() { removeSelectionButton }, true);
                window.SelectButtonLabel = Localize.Me("OK");
                window.CloseOnSingleClick = true;
                BoardModalWindow cchb = new BoardModalWindow(window, window.ClosingButtons);
                cchb.Title = Localize.Me("Please Choose a Member");
                //
                // Position window popup based on main app.
                //
                double xAxisToUse = 0.0;
                double yAxisToUse = 0.0;

                Window parentWindow = BoardClientUtils.FindParent(this, typeof(Window)) as Window;
                if (parentWindow != null)
                {
                    // Places the popup at the parent window's horizontal centre and 25 units above
                    // its top; with no parent window, both values stay 0.
                    xAxisToUse = (parentWindow.Left + (parentWindow.ActualWidth / 2));
                    yAxisToUse = parentWindow.Top - 25;
                }

                cchb.ShowDialog(0, 0, xAxisToUse, yAxisToUse, false, true, true);
                if (window.Result)
                {
                    if (window.ExitButton == window.Button_Select)
                    {
                        // A select with no single element leaves the item unchanged.
                        if (window.SingleSelectedElement == null)
                        {
                            return;
                        }

                        // Picking the member that is already set makes no call, so SetRelation
                        // runs only on a real change.
                        if (ki.Value == null || ki.Value.Idx != window.SingleSelectedElement.Idx)
                        {
                            ki.Value = window.SingleSelectedElement;
                            //
                            // Notice ki.Key (less) and not LessEntity.Idx.
                            //
                            Relations.SetRelation(ki.Value.Idx, ki.Key.Idx);
                        }
                    }
                    else if (window.ExitButton == removeSelectionButton)
                    {
                        // Clear stores 0 as the more-side index for this less element.
                        ki.Value = null;
                        Relations.SetRelation(0, ki.Key.Idx);
                    }
                }
            }
        }

        public override Button[] GetFooterButtons()
        {
            return new Button[] { _okButton, _cancelButton };
        }

        public override Button[] GetClosingButtons()
        {
            return new Button[] { _okButton, _cancelButton };
        }

        private Button _okButton = null;
        private Button _cancelButton = null;
        protected override void InitializeButtons()
        {
            _okButton = new Button();
            _okButton.Content = Localize.Me("OK");
            _okButton.IsDefault = true;
            _okButton.Click += new RoutedEventHandler(_okButton_Click);

            _cancelButton = new Button();
            _cancelButton.IsCancel = true;
            _cancelButton.Content = Localize.Me("Cancel");
        }

        /// <summary>
        /// OK button click handler.
        /// Sets the result to true.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void _okButton_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
        }
    }
}
