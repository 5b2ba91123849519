/*
 * A user control that only loads its XAML, implementing IWaitControl.
 */
using System.Windows.Controls;

namespace TelriVio
{
  public partial class WaitControl : UserControl, BoardUtilities.IWaitControl
  {
    public WaitControl()
    {
      InitializeComponent();
    }
  }
}
