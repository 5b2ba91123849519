/*
 * Info panel model for a member result that combines a member hierarchy view with a list of cubes
 * related to the member's entity. Both properties create a new view model on every read, so state
 * such as the hierarchy's cached member map is not kept between reads.
 */
using BoardSharedStructures;
using TelriVio.ViewModelUtils;

namespace TelriVio.Crawler
{
    public class CrawlerMemberInfoPanelViewModel : BoardViewModelBase
    {
        private readonly CrawlerMemberResult _result;
        public MembersHierarchyViewModel MembersHierarchyViewModel { get { return new MembersHierarchyViewModel(_result); } }

        public CrawlerMemberInfoPanelViewModel(CrawlerMemberResult result)
        {
            _result = result;
        }

        public CrawlerDefaultViewModel CubesViewModel
        {
            get { return new CrawlerEntityInfoPanelViewModel(_result.DBName, _result.EntityIdx); } 
        }
    }

}
