using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using TelriVio.ViewModelUtils;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.CommandWpf;

namespace TelriVio.Crawler
{
    /// <summary>
    /// Result panel for member hits. It is the only panel shown here that offers apply-select,
    /// because a member result carries the entity and member indexes that a screen selection needs.
    /// </summary>
    public class MembersResultPanelViewModel : AbstractCrawlerResultPanelViewModel
    {
        public override Visibility ApplySelectVisibility
        {
            get { return Visibility.Visible; }
        }

        public override string Name
        {
            get { return Localize.Me("Members"); }
        }

        public override string Image
        {
            get { return "/BoardSharedStructures;component/BoardSilverlightSharedStructures/DragDropLayout/Images/Members.png"; }
        }

        public MembersResultPanelViewModel()
        {
            // The casts assume every result passed in is a CrawlerMemberResult. The command is
            // enabled only while a screen is open and that screen does not deny selection.
            ApplySelectCommand = new RelayCommand<ICrawlerResult>(r => CrawlerUtils.ApplySelectToScreen(GetDataDictionary(r.DBName), r.DBName, ((CrawlerMemberResult)r).EntityIdx, ((CrawlerMemberResult)r).MemberIdx), f => BoardContext.Current.CurrentScreen != null && !BoardContext.Current.CurrentScreen.DenySelectOnScreen);
        }

        public override object GetGroupHeader(object o)
        {
            // The group key is the EntityIdx value produced by the PropertyGroupDescription in
            // ProcessResults, so the unboxing cast to int must match that property's type.
            int entityIdx = (int)o;
            return BoardContext.Current.GetDataDictionary(CurrentDatabase).Entities[entityIdx].Description;
        }

        /// <summary>
        /// If there are items from different entities, we'll make a grouped collection, otherwise the items
        /// are used as is.
        /// </summary>
        /// <param name="results"></param>
        protected override void ProcessResults(List<ICrawlerResult> results)
        {
            // break it down to the actual type to access EntityIdx
            var consolidated = results.OfType<CrawlerMemberResult>().ToList();

            // On an empty list this is null, and the flat branch then assigns an empty list.
            var firstItem = consolidated.FirstOrDefault();

            // if all items belong to the same entity, we don't need to group, so the items are set as they are
            if (firstItem != null && consolidated.Any(x => firstItem.EntityIdx != x.EntityIdx))
            {
                // there is at least one item belonging to a different parent
                // group them, sort them and set the items
                var cvs = new CollectionViewSource();
                // The group name "EntityIdx" must stay in step with the cast in GetGroupHeader.
                cvs.GroupDescriptions.Add(new PropertyGroupDescription("EntityIdx"));

                // Sorting by the same key keeps the groups in ascending entity order.
                cvs.SortDescriptions.Add(new System.ComponentModel.SortDescription("EntityIdx", System.ComponentModel.ListSortDirection.Ascending));
                cvs.Source = consolidated.ToList();

                Items = cvs.View;
            }
            else
            {
                // A plain list is used for a single entity or an empty result, so no group headers
                // are shown.
                Items = consolidated;
            }
        }
    }
}
