/*
 * Runs whatever action was set last on each visited menu item, and does nothing until one is set.
 * The menu view model reuses one instance and replaces the action before each traversal.
 */
namespace TelriVio
{
    using System;

    public class TreeAccordionItemActionVisitor : ITreeAccordionItemVisitor
    {
        private Action<TreeAccordionMenuItemViewModel> _action;

        public void SetAction(Action<TreeAccordionMenuItemViewModel> action)
        {
            this._action = action;
        }

        public void Visit(TreeAccordionMenuItemViewModel menuItem)
        {
            if (this._action != null)
            {
                this._action(menuItem);
            }
        }
    }
}
