// Stand-in for the Actipro MonthCalendar (vendor library not served by any registry): the WPF Calendar.
namespace ActiproSoftware.Windows.Controls.Calendar
{
    public class MonthCalendar : global::System.Windows.Controls.Calendar
    {
    }
}
