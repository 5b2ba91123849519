/*
 * Visitor whose Visit hands each report configurator item to the callback last passed to
 * SetAction. Before any callback is set, visits do nothing.
 */
using System;
using BoardSilverlightSharedStructures;

namespace TelriVio
{
    public class ReportConfiguratorVisitor:IReportConfiguratorItemVisitor
    {
        private Action<ReportConfiguratorItem> _action;

        public void SetAction(Action<ReportConfiguratorItem> action)
        {
            _action = action;
        }

        public void Visit(ReportConfiguratorItem menuItem)
        {
            if (_action != null)
            {
                _action(menuItem);
            }
        }
    }
}
