/*
 * Member hierarchy model for a member result. It exposes the root entity from the result's
 * database and, through MoreAggregateGetIdxs, a map from entity index to related member index for
 * that member, fetched once from the board server service. Apply-select and dragging act only on
 * entities found in that map. Applying calls CrawlerUtils.ApplySelectToScreen with the mapped
 * member, and dragging builds an entity-member item for DoDragAndDrop.
 */
using System;
using System.Windows;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using BoardUtilities;
using GalaSoft.MvvmLight.CommandWpf;
using BoardBaseClasses;

namespace TelriVio.Crawler
{
    public class MembersHierarchyViewModel : CrawlerDataDictionaryAwareViewModel
    {
        private readonly CrawlerMemberResult _result;
        public RelayCommand<IEntity> ApplySelectCommand { get; protected set; }
        public RelayCommand<FrameworkElement> ItemMouseDownCommand { get; private set; }

        private GenericSerializableHashtable<int, int> _moreAggregateGetIdxs;

        public MembersHierarchyViewModel(CrawlerMemberResult result)
        {
            _result = result;

            ItemMouseDownCommand = new RelayCommand<FrameworkElement>(DragStarted);
            // The can-execute check requires an open screen that allows selection and an entity
            // present in the map. This also means GetMemberFromEntityIdx's indexer is reached only
            // for known entities.
            ApplySelectCommand = new RelayCommand<IEntity>(
                (entity) => CrawlerUtils.ApplySelectToScreen(GetDataDictionary(_result.DBName), _result.DBName, entity.Idx, GetMemberFromEntityIdx(entity.Idx)),
                (entity) =>
                       {
                           return BoardContext.Current.CurrentScreen != null && !BoardContext.Current.CurrentScreen.DenySelectOnScreen && entity != null && MoreAggregateGetIdxs != null && MoreAggregateGetIdxs.ContainsKey(entity.Idx);
                       });
        }

        public override void Cleanup()
        {
            base.Cleanup();
        }


        public string Database
        {
            get { return _result.DBName; }
        }

        /// <summary>
        /// Indexes the map directly; both callers check ContainsKey first.
        /// </summary>
        private int GetMemberFromEntityIdx(int entityIdx)
        {
            return MoreAggregateGetIdxs[entityIdx];
        }


        public GenericSerializableHashtable<int, int> MoreAggregateGetIdxs
        {
            get
            {
                // The map is fetched on first read and then cached. A failed call falls back to an
                // empty map, so the server is not asked again.
                if (_moreAggregateGetIdxs == null)
                {
                    try
                    {
                        _moreAggregateGetIdxs = ServiceLocator.BoardServerService.RelationsMoreAggregateGetIdxs(_result.DBName, _result.EntityIdx, _result.MemberIdx);
                    }
                    catch (Exception)
                    {
                        _moreAggregateGetIdxs = new GenericSerializableHashtable<int, int>();
                    }

                    // The result's own entity is mapped to its own member, so the root stays
                    // selectable and draggable even after a failed fetch; e.g. entity 3 with
                    // member 17 adds the entry 3 to 17.
                    _moreAggregateGetIdxs.Add(_result.EntityIdx, _result.MemberIdx);
                }
                return _moreAggregateGetIdxs;
            }
        }

        public IDataDictionary DataDictionary
        {
            get { return GetDataDictionary(_result.DBName); }
        }

        /// <summary>
        /// Null when the database has no data dictionary.
        /// </summary>
        public IEntity RootEntity
        {
            get
            {
                IDataDictionary dataDictionary = GetDataDictionary(_result.DBName);
                return dataDictionary != null ? dataDictionary.GetEntityFromIdx(_result.EntityIdx) : null;
            }
        }

        private void DragStarted(FrameworkElement sourceControl)
        {
            if (sourceControl == null)
            {
                return;
            }

            var entity = sourceControl.DataContext as IEntity;
            // Entities missing from the map start no drag.
            if (entity != null && MoreAggregateGetIdxs != null && MoreAggregateGetIdxs.ContainsKey(entity.Idx))
            {
                var item = new EntityMemberReportConfiguratorItem
                {
                    DbName = _result.DBName,
                    Name = entity.Description,
                    EntityIdx = entity.Idx,
                    MemberIdx = GetMemberFromEntityIdx(entity.Idx),
                    EnabledDropOnEntityTargets = true
                };

                DoDragAndDrop(sourceControl, item);
            }
        }
    }
}
