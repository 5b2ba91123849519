// Stand-in for the Infragistics data presenter event arguments (vendor library not served by any registry).
using System;

namespace Infragistics.Windows.DataPresenter.Events
{
    public class FieldLayoutInitializedEventArgs : EventArgs
    {
        public FieldLayoutInitializedEventArgs(FieldLayout fieldLayout)
        {
            FieldLayout = fieldLayout;
        }

        public FieldLayout FieldLayout { get; }
    }

    public class RecordActivatedEventArgs : EventArgs
    {
        public RecordActivatedEventArgs(Record record)
        {
            Record = record;
        }

        public Record Record { get; }
    }

    public class SelectedItemsChangedEventArgs : EventArgs
    {
    }
}
