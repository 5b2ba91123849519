using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using BoardSharedStructures;
using BoardOptions.Configurator;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using System.Collections.ObjectModel;

namespace EvvaRex.DB_Manager.Relations
{
    /// <summary>
    /// Interaction logic for SummarizedRelationshipsDefineControl.xaml
    /// </summary>
    public partial class SummarizedRelationshipsDefineControl : AbstractDBManagerControl
    {
        #region Members

        Entity _lessEntity;
        ReadOnlyRelationsList _relationsList;
        KeyedItem<Element, ObservableCollection<int>> _elementRelation;

        Button _okButton;
        Button _cancelButton;
        #endregion

        #region Internal Properties

        /// <summary>
        /// Uses it to retrieve the element relation where our less element is defined.
        /// </summary>
        public KeyedItem<Element, ObservableCollection<int>> ElementRelation
        {
            get { return _elementRelation; }
        }

        /// <summary>
        /// Defines a ReadOnlyRelationsList which will be dependant of our elementRelation property.
        /// </summary>
        public ReadOnlyRelationsList RelationsList
        {
            get { return _relationsList; }
            private set { _relationsList = value; NotifyPropertyChanged("RelationsList"); }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Creates a control which retrieves all the elements in the entity, defined by dbName and marks the elementRelation
        /// with the checked items.
        /// </summary>
        /// <param name="lessEntity">The less entity of the relationship.</param>
        /// <param name="elementRelation">The element whose relation must be determined.</param>
        /// <param name="dbName">The database source of the collection.</param>
        public SummarizedRelationshipsDefineControl(Entity lessEntity, KeyedItem<Element, ObservableCollection<int>> elementRelation, String dbName)
        {
            this._lessEntity = lessEntity;
            this._elementRelation = elementRelation;

            CheckFields();

            // Copies the idxs so the read-only list does not share the caller's collection.
            List<int> lIdx = new List<int>();
            lIdx.AddRange(elementRelation.Value);
            this.RelationsList = new ReadOnlyRelationsList(this._lessEntity, lIdx, dbName, true);

            InitializeComponent();
            this.DataContext = this;
        }
        #endregion

        #region Internal Interface

        /// <summary>
        /// Internal method that checks that every member has a valid value.
        /// </summary>
        private void CheckFields()
        {
            // Checks the less entity, though the message text names the more entity.
            Checkers.CheckNotNull(this._lessEntity, "More entity can't be null.");
            Checkers.CheckNotNull(this._elementRelation.Key, "Less element can't be null.");

        }

        #endregion

        #region AbstractDBMControl Implementation

        /// <summary>
        /// Gets the OK button.
        /// </summary>
        public Button OkButton
        {
            get { return this._okButton; }
        }

        /// <summary>
        /// Returns the footer buttons.
        /// </summary>
        /// <returns> Returns a list containing only the OK and CANCEL Buttons.</returns>
        public override Button[] GetFooterButtons()
        {
            // Footer order is Cancel then OK; neither button sets a result here.
            return new Button[]{ this._cancelButton, this._okButton };
        }

        /// <summary>
        /// Replies the closing button, in this case the default ones.
        /// </summary>
        /// <returns>An array of buttons.</returns>
        public override Button[] GetClosingButtons()
        {
            return this.GetFooterButtons();
        }

        /// <summary>
        /// Standard initializer for buttons.
        /// </summary>
        protected override void InitializeButtons()
        {
            _cancelButton = new Button();
            _cancelButton.Content = Localize.Me("Cancel");
            _okButton = new Button();
            _okButton.Content = Localize.Me("OK");
        }

        #endregion

    }
}
