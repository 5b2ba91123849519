using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using BoardSharedStructures;

namespace EvvaRex.DB_Manager
{
    public partial class EditRuleControl
    {
    }
}
