// Namespaces the screens' files import that hold none of the types they use.
namespace BoardAnalyzerUtils.ViewModelUtils { }
namespace BoardUtilities.Validation { }

namespace BoardUtilities
{
    /// <summary>The ways a control on a screen can be nudged.</summary>
    public enum Directions
    {
        Left,
        Right,
        Up,
        Down
    }
}

namespace ViewModelUtils
{
    /// <summary>The selection pane gives way to the window that nudges the selected control.</summary>
    public class SwitchToMovePanelMessage : Message
    {
    }

    /// <summary>The nudging window closed: the selection pane shows again.</summary>
    public class SwitchToControlSelectionWindowMessage : Message
    {
    }
}
