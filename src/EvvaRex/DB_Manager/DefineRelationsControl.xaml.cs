/*
 * Dialog content for choosing which entities an entity is related to. The constructor stores the
 * owning RelationsControl, the entity and a temporal flag. It fills MoreEntities with the entity's
 * existing relations from the control's data source, then gives the list view a copy of the
 * candidate entities and a copy of the current relations as its selection. Pressing Define reads
 * the list view's selection back and passes it, together with the entity, to
 * RelationsControl.DefineRelation. The candidates depend on the temporal flag: either active
 * temporal entities sorted by index, or normal entities that are neither temporal nor time
 * entities.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using TelriVio;
using BoardSharedStructures;
using BoardUtilities.Globalization;
using TelriVio.Common.Messages;
using BoardUtilities;
using GalaSoft.MvvmLight.Command;
using BoardSharedStructures.Utilities.Comparator;

namespace EvvaRex.DB_Manager
{
	public partial class DefineRelationsControl : AbstractDBManagerControl
    {
        /// <summary>
        /// Set at construction; it switches AvailableEntities between the temporal and the normal
        /// candidate lists.
        /// </summary>
        private bool _isTemporal;

        private RelationsControl _control;

        private Entity _entity;

        private Entity Entity
        {
            get {
                return this._entity;
            }
            set{
                this._entity = value;
            }
        }

        /// <summary>
        /// Rebuilt on every read, so each call returns a new collection. It is empty when the
        /// entity or the control is null, which includes the time after Define has been pressed.
        /// The entity itself is never among the candidates.
        /// </summary>
        public ObservableCollection<Entity> AvailableEntities
        {
            get
            {
                List<Entity> entities = new List<Entity>();
                if (this.Entity != null && this._control != null)
                {
                    // fill the available entities with the whole list
                    DataDictionary dict = this._control.DataDictionary;

                    if (_isTemporal)
                    {
                        foreach (Entity entity in dict.Entities_TemporalActive)
                        {
                            if (entity.Idx != Entity.Idx)
                            {
                                entities.Add(entity);
                            }
                        }
                    }
                    else
                    {
                        foreach (Entity entity in dict.Entities_NormalAll)
                        {
                            // Besides the entity itself, temporal and time entities are left out
                            // here; temporal candidates appear only in the temporal branch above.
                            if (entity.Idx != Entity.Idx && !entity.IsTemporal && !entity.IsTime)
                            {
                                entities.Add(entity);
                            }
                        }
                    }
                }

                if (_isTemporal)
                {
                    // sort by index
                    entities.Sort(new EntityIdxComparer());
                }

                return new ObservableCollection<Entity>(entities);
            }
        }

        private ObservableCollection<Entity> _moreEntities;

        /// <summary>
        /// Created lazily on first read, so the constructor can add to it without a separate
        /// initialization step.
        /// </summary>
        public ObservableCollection<Entity> MoreEntities
        {
            get
            {
                if (this._moreEntities == null)
                {
                    this._moreEntities = new ObservableCollection<Entity>();
                }
                return _moreEntities;
            }
        }
        
        public DefineRelationsControl(RelationsControl control, Entity entity, bool isTemporal)
        {
            this._isTemporal = isTemporal;
            this._control = control;
            // The fields are set before InitializeComponent and before DataContext is assigned, so
            // bindings resolved against this instance find them already populated.
            this.Entity = entity;
            InitializeComponent();
            this.DataContext = this;

            foreach (Entity relation in this._control.DataSource.GetRelations(this.Entity))
            {
                this.MoreEntities.Add(relation);
            }

            // The list view receives ArrayList copies, so later changes to MoreEntities do not
            // reach its selection. The Define handler reads the selection from the list view, not
            // from MoreEntities.
            this.ListViews.List = new System.Collections.ArrayList(this.AvailableEntities);
            this.ListViews.SelectedItems = new System.Collections.ArrayList(this.MoreEntities);
        }


        #region Window interface members

        public override Button[] GetFooterButtons()
        {
            return new Button[] { this._defineButton, this._cancelButton };
        }

        public override Button[] GetClosingButtons()
        {
            return new Button[] { this._defineButton, this._cancelButton };
        }

        Button _defineButton;
        Button _cancelButton;
        /// <summary>
        /// Define is marked IsDefault, so Enter triggers it. Cancel is marked IsCancel, so Escape
        /// triggers it, and no click handler is attached to it in this class.
        /// </summary>
        protected override void InitializeButtons()
        {
            _defineButton = new Button();
            _defineButton.Content = Localize.Me("Define");
            _defineButton.IsDefault = true;
            _defineButton.Click += new RoutedEventHandler(_defineButton_Click);

            _cancelButton = new Button();
            _cancelButton.Content = Localize.Me("Cancel");
            _cancelButton.IsCancel = true;
        }

        #endregion

        void _defineButton_Click(object sender, RoutedEventArgs e)
        {
            List<Entity> moreEntities = new List<Entity>();
            foreach(Entity entity in this.ListViews.SelectedItems)
            {
                moreEntities.Add(entity);
            }

            // Every selected item is passed, including those already related before the dialog
            // opened. The call therefore receives the full new set rather than only the additions.
            this._control.DefineRelation(Entity, moreEntities);
            // Dropping the control reference makes AvailableEntities return an empty collection
            // from here on.
            this._control = null;
        }
    }
}
