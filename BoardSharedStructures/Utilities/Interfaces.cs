using System.Windows.Controls;

namespace BoardUtilities.Interfaces
{
    /// <summary>Dialog content closed by an OK and a Cancel button.</summary>
    public interface IOkCancelDialog
    {
        Button OKButton { get; }

        Button CancelButton { get; }
    }
}
