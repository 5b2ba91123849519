/*
 * Abstract drop target that keeps a list of entities read from the owner's layout. Users add
 * entities by dropping toolbox entities or entity members on it, remove them with a command, and
 * drag them out to other targets. Subclasses do the actual add, delete and read against the
 * layout, and Refresh rebuilds Entities from GetLayoutEntities. Moves between targets go through
 * the MvvmLight messenger: the target that accepts a move-drop sends ItemDroppedMessage, and the
 * instance whose MyId matches the drag source deletes the entity on its side. Dispose removes that
 * listener.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoardSilverlightSharedStructures;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight;
using LayoutAnalysis;
using BoardClientLibrary;
using BoardServerInterface;
using BoardSharedStructures;
using BoardProcedures;
using KeyFileController;
using BoardUtilities;
using BoardBaseClasses;

namespace TelriVio
{
    public abstract class EntitiesDropTargetViewModel : LayoutDropTargetViewModelBase, IDisposable
    {
        #region properties

        public abstract CodeDesc DisplayMode { get; set; }

        /// <summary>
        /// Readonly so bindings keep the same instance; Refresh clears and refills it rather than
        /// replacing it.
        /// </summary>
        private readonly ObservableCollection<IEntity> _entities = new ObservableCollection<IEntity>();

        private Visibility _optionsVisibility;

        /// <summary>
        /// Refresh sets this to Collapsed when the list is empty and Visible otherwise. Every set
        /// raises a change notification, even when the value is unchanged.
        /// </summary>
        public Visibility OptionsVisibility
        {
            get
            {
                return _optionsVisibility;
            }
            protected set
            {
                _optionsVisibility = value;
                RaisePropertyChanged("OptionsVisibility");
            }
        }

        public ObservableCollection<IEntity> Entities
        {
            get
            {
                return _entities;
            }
        }

        private RelayCommand<IEntity> _deleteItemCommand;
        /// <summary>
        /// Created on first access and reused afterwards. A null parameter does nothing.
        /// </summary>
        public RelayCommand<IEntity> DeleteItemCommand
        {
            get
            {
                if (_deleteItemCommand == null)
                {
                    _deleteItemCommand = new RelayCommand<IEntity>(ent =>
                    {
                        if (ent != null)
                        {
                            DeleteEntity(ent.Idx);
                            // LayoutEdited dereferences OwnerControl and its layout, so it is
                            // skipped when there is no owner. The entity is still deleted through
                            // the subclass.
                            if (OwnerControl != null)
                            {
                                LayoutEdited();
                            }
                        }
                    });
                }
                return _deleteItemCommand;
            }
        }
        #endregion

        #region abstract methods

        protected abstract void AddEntity(int entityIdx);

        protected abstract void DeleteEntity(int entityIdx);

        protected abstract ReadOnlyCollection<IEntity> GetLayoutEntities();

        #endregion

        protected EntitiesDropTargetViewModel()
        {
            // Every ItemDroppedMessage reaches this handler. It acts only for a move whose source
            // is this instance and whose target is a different one, so a copy or a drop back onto
            // itself removes nothing.
            Messenger.Default.Register<ItemDroppedMessage>(this, (m) =>
            {
                if (m.DraggedObject != null && m.DraggedObject.IsDragMove && m.DraggedObject.DragSource == MyId && m.DraggedObject.DragTarget != MyId)
                {
                    // entity moved to another view, removing it here
                    if (m.DraggedObject is EntityReportConfiguratorItem)
                    {
                        // Only entity items are removed here. StartDrag in this class always
                        // builds an EntityReportConfiguratorItem, so drags that start here are of
                        // that type.
                        DeleteEntity(((EntityReportConfiguratorItem)m.DraggedObject).Idx);
                    }
                }
            });
        }

        /// <summary>
        /// Accepts an entity, or an entity member that has EnabledDropOnEntityTargets set, and
        /// reads its database name and entity index. For example, a member with that flag false
        /// leaves dbName null, so the item is rejected.
        /// </summary>
        protected override bool CanDrop(ReportConfiguratorItem droppedItem)
        {
            string dbName = null;
            int entityIdx = 0;

            EntityReportConfiguratorItem entityItem = droppedItem as EntityReportConfiguratorItem;
            if (entityItem != null)
            {
                dbName = entityItem.DbName;
                entityIdx = entityItem.Idx;
            }

            EntityMemberReportConfiguratorItem entityMemberItem = droppedItem as EntityMemberReportConfiguratorItem;
            if (entityMemberItem != null && entityMemberItem.EnabledDropOnEntityTargets)
            {
                dbName = entityMemberItem.DbName;
                entityIdx = entityMemberItem.EntityIdx;
            }

            // An index of 0 is treated as "no entity".
            if (string.IsNullOrWhiteSpace(dbName) || entityIdx == 0)
            {
                return false;
            }

            var layout = GetLayout();

            // With no layout, or a layout with no database yet, any entity is accepted.
            // ContentDropped creates the layout before Drop runs.
            if (layout == null || string.IsNullOrWhiteSpace(layout.DatabaseName))
            {
                return true;
            }

            if (dbName != layout.DatabaseName)
            {
                return false;
            }

            // Rejects entities already present in this target.
            if (GetLayoutEntities().Count(ent => ent.Idx == entityIdx) > 0)
            {
                return false;
            }

            // GetLayout returned non-null above, so OwnerControl.Layout is set here. The entity
            // must be one of the axes LayoutAnalysis finds for this layout and its database's data
            // dictionary.
            var layoutEntities = LayoutAnalysis.LayoutAnalysis.GetLayoutAxes(BoardContext.Current.GetDataDictionary(OwnerControl.Layout.CoreLayout.DatabaseName), OwnerControl.Layout.CoreLayout, OwnerControl.Layout.IsDataFlowLayout);

            return layoutEntities.Contains(entityIdx);
        }

        /// <summary>
        /// ContentDropped uses this to refuse drops that started in this same target.
        /// </summary>
        protected override bool CanDropToSelf
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The position and isSelf arguments are not used; the entity is added through the
        /// subclass.
        /// </summary>
        protected override void Drop(ReportConfiguratorItem droppedItem, int position, bool isSelf)
        {
            // if entity drop from toolbox
            EntityReportConfiguratorItem entityItem = droppedItem as EntityReportConfiguratorItem;
            if (entityItem != null)
            {
                AddEntity(entityItem.Idx);
            }

            EntityMemberReportConfiguratorItem entityMemberItem = droppedItem as EntityMemberReportConfiguratorItem;
            if (entityMemberItem != null && entityMemberItem.EnabledDropOnEntityTargets)
            {
                AddEntity(entityMemberItem.EntityIdx);
            }

            // Only a move sends the message; a Ctrl-copy leaves the source as it was. An empty
            // DragSource means no target started the drag, so nobody needs notifying.
            if (droppedItem.IsDragMove && droppedItem.DragSource != Guid.Empty)
            {
                // dragged from another control, notify the source to remove the item
                Messenger.Default.Send(new ItemDroppedMessage(droppedItem));
            }
        }

        public override void Refresh()
        {
            // Clears first, so when there is no layout the list ends empty.
            Entities.Clear();

            var coreLayout = GetLayout();
            if (coreLayout == null)
            {
                return;
            }

            foreach (var idx in GetLayoutEntities())
            {
                Entities.Add(idx);
            }

            if (Entities.Count == 0)
            {
                OptionsVisibility = Visibility.Collapsed;
            }
            else
            {
                OptionsVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The pressed element's DataContext must be an IEntity, or no drag starts.
        /// </summary>
        protected override void StartDrag(FrameworkElement source)
        {
            var coreLayout = GetLayout();
            if (coreLayout == null || source == null)
            {
                return;
            }

            var entity = source.DataContext as IEntity;

            if (entity == null)
            {
                return;
            }

            // Tags the item with the layout's database name, so CanDrop on the receiving target
            // can compare databases.
            var draggedItem = new EntityReportConfiguratorItem { DbName = coreLayout.DatabaseName, Idx = entity.Idx };
            StartDrag(draggedItem, source, MyId);
        }

        #region Totals

        /// <summary>
        /// if TotalsVisibility is set to collapsed the option for the user to add or remove total areas from the report will be hidden
        /// </summary>
        public virtual Visibility TotalsVisibility
        {
            get
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// determines whether or not to show the total areas on the report
        /// </summary>
        public virtual bool ShowTotals { get; set; }

        #endregion

        #region Disposing

        /// <summary>
        /// Cleanup
        /// </summary>
        public void Dispose()
        {
            // Stops this instance from reacting to later drops after it is discarded.
            Messenger.Default.Unregister<ItemDroppedMessage>(this);
        }

        #endregion
    }
}
