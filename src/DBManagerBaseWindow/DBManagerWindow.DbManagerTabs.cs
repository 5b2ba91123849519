using System.Windows;
using System.Windows.Controls;

namespace TelriVio
{
    public partial class DBManagerWindow
    {
        /// <summary>Saves the changes of the tab shown (the tabs that keep changes until they are saved: entities, relations, rules, time range).</summary>
        private void SaveTab_Click(object sender, RoutedEventArgs e)
        {
            var tab = Tabs.SelectedItem as TabItem;
            var control = tab == null ? null : tab.Content as AbstractDBManagerControlWithDBComboBox;
            if (control != null && control.SaveIsNeeded())
                control.Save();
        }
    }
}
