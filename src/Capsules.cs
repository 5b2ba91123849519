using System;

namespace TelriVio
{
    /// <summary>The start page asks to open the capsule at the path of the server's tree.</summary>
    public delegate void CapsuleOpenRequestedDelegate(string path);
}

namespace ViewModelUtils
{
    /// <summary>A message that view models send each other through the messenger.</summary>
    public abstract class Message : GalaSoft.MvvmLight.Messaging.MessageBase
    {
    }
}

namespace Developer
{
}

namespace BoardSharedStructures.Globalization
{
}

namespace TelriVio
{
    /// <summary>The corporate identity (toolbox defaults, colour palette) was saved or put back.</summary>
    public class CorporateCustomizationHasBeenChanges : global::ViewModelUtils.Message
    {
    }
}

namespace TelriVio.ToolBoxes.NewStickyNotes
{
}

namespace BoardAnalyzerUtils.Configuration
{
}

namespace BoardSharedStructures.Factory
{
}

namespace BoardModelView.ViewModel.ToolBoxes.TextBox
{
}

namespace BoardModelView.ViewModel.ToolBoxes.StickyNotes
{
}

namespace BoardUtilities.Boards
{
}

namespace BoardSiteMapLibrary
{
}

namespace ViewModelUtils.BoardMVVM
{
}

namespace BoardProcedures.UnitConversion
{
}

namespace BoardUtilities.BoardLinkage
{
}
