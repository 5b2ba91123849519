using System;
using GalaSoft.MvvmLight.Messaging;

namespace TelriVio
{
    /// <summary>The layout of the control of that Id (every one, for Guid.Empty) runs again: its drop areas close.</summary>
    public class LayoutRefreshingMessage : MessageBase
    {
        public LayoutRefreshingMessage(Guid controlId)
        {
            ControlId = controlId;
        }

        public Guid ControlId { get; private set; }
    }

    /// <summary>The layouts of the screen of that Guid run again.</summary>
    public class ScreenRefreshingMessage : MessageBase
    {
        public ScreenRefreshingMessage(Guid screenId)
        {
            ScreenId = screenId;
        }

        public Guid ScreenId { get; private set; }
    }
}
