/*
 * Marks a menu view model as having unsaved changes whenever any action runs, and ignores the
 * action id. The menu view model installs it as its item configurations' ActionExecuter.
 */
namespace TelriVio
{
    using BoardSharedStructures;

    public class SlidingMenuNewChangesActioneExecuter : IActionExecuter
    {
        private readonly TreeAccordionMenuViewModelBase _treeAccordionvm;

        public SlidingMenuNewChangesActioneExecuter(TreeAccordionMenuViewModelBase treeAccordionvm)
        {
            this._treeAccordionvm = treeAccordionvm;
        }

        public void Execute(string actionId)
        {
            this._treeAccordionvm.NewChanges = true;
        }
    }
}
