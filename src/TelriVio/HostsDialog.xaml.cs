/*
 * Editor for the list of server hosts kept in ClientSettings.Default.Hosts. The constructor fills
 * the bound Hosts collection with a Cloner.XamlClone result for each saved entry, and the add and
 * delete buttons change that collection. Checking auto-login on one host clears IsDefault on the
 * others. ButtonOk_Click checks every entry and, only when all pass, writes the collection back to
 * the settings as an array in the same order.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BoardUtilities;
using System.Collections.ObjectModel;
using BoardSharedStructures;
using BoardUtilities.Globalization;
using BoardClientLibrary;

namespace TelriVio
{
    public partial class HostsDialog : UserControl
    {
        public ObservableCollection<HostDescription> Hosts
        {
            get { return (ObservableCollection<HostDescription>)GetValue(HostsProperty); }
            set { SetValue(HostsProperty, value); }
        }
        public static DependencyProperty HostsProperty =
            DependencyProperty.Register("Hosts", typeof(ObservableCollection<HostDescription >), typeof(HostsDialog));

        public HostsDialog()
        {
            var hosts = new ObservableCollection<HostDescription>();
            // A null saved list yields an empty collection, so Hosts is never null and Add and the
            // OK loop can use it directly.
            if (ClientSettings.Default.Hosts != null)
            {
                foreach (var host in ClientSettings.Default.Hosts)
                {
                    hosts.Add(Cloner.XamlClone<HostDescription>(host));
                }
            }
            Hosts = hosts;

            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Hosts.Add(new HostDescription());
        }

        private void DeleteButton_Click(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            // Expects the row's HostDescription in the button's Tag; any other sender or Tag
            // leaves the list unchanged.
            var btn = sender as DeleteButton;
            if (btn == null) return;
            var hostDesc = btn.Tag as HostDescription;
            if (hostDesc == null) return;
            Hosts.Remove(hostDesc);
        }
        private void CheckBoxAutoLogin_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            // The checkbox Tag must carry its own host, which is the one kept as default.
            var checkBox = sender as CheckBox;
            if (checkBox == null) return;
            var hostDesc = checkBox.Tag as HostDescription;
            if (hostDesc == null) return;

            // Only one host logs in automatically: checking this box clears IsDefault on every
            // other host; unchecking it leaves the others alone.
            if (checkBox.IsChecked == true)
            {
                foreach (var host in Hosts)
                {
                    if (host != hostDesc)
                    {
                        host.IsDefault = false;
                    }
                }
            }
        }

        /// <summary>
        /// Stops at the first problem found: an empty title, a remote host with no hostname, or a
        /// title another entry also uses. Each case shows a warning, marks the event handled and
        /// returns before the settings are written. Example: two hosts both titled "Lab" fail in
        /// the inner loop while checking the first of them.
        /// </summary>
        public void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            foreach (var hostDesc in Hosts)
            {
                if (string.IsNullOrEmpty(hostDesc.Title))
                {
                    BoardMessageBox.Show("All hosts must have a title.", "Empty Name", MessageBoxButton.OK, MessageBoxImage.Warning);
                    e.Handled = true;
                    return;
                }
                if (string.IsNullOrEmpty(hostDesc.Host) && hostDesc.IsRemoteHost)
                {
                    BoardMessageBox.Show(String.Format(Localize.Me("Please set the hostname for host '{0}'."), hostDesc.Title), Localize.Me("Empty Hostname"), MessageBoxButton.OK, MessageBoxImage.Warning, false);
                    e.Handled = true;
                    return;
                }
                foreach (var host in Hosts)
                {
                    // Compares by reference to skip the entry itself, then by title text, so
                    // identical titles on two separate objects are caught.
                    if ((host != hostDesc) && (hostDesc.Title == host.Title))
                    {
                        BoardMessageBox.Show(String.Format(Localize.Me("There is more than one host with title '{0}'."), hostDesc.Title), Localize.Me("Duplicated Name"), MessageBoxButton.OK, MessageBoxImage.Warning, false);
                        e.Handled = true;
                        return;
                    }
                }
            }
            // Copies the collection into a new array in its current order; an empty collection
            // saves an empty array, not null.
            HostDescription[] tmp = null;
            if (Hosts != null)
            {
                tmp = new HostDescription[Hosts.Count];
                var cnt = 0;
                foreach (var host in Hosts)
                {
                    tmp[cnt] = host;
                    ++cnt;
                }
            }
            ClientSettings.Default.Hosts = tmp;
        }
        /// <summary>
        /// Resetting SelectedIndex to -1 on every change keeps the list from holding a selected
        /// row.
        /// </summary>
        private void HostsListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var hostsList = sender as ListView;
            if (hostsList != null)
            {
                hostsList.SelectedIndex = -1;
            }
        }
    }
}
