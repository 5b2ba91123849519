/*
 * Places a new HostsDialog inside HostsContainer as an options panel for editing the server list.
 * The dialog's host collection is exposed through Hosts, next to a localized description and an
 * icon path.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using BoardUtilities;
using BoardUtilities.Globalization;


using ActiproSoftware.Windows.Controls.Ribbon;

using BoardSharedStructures;
using BoardBaseClasses;



using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace TelriVio
{
	public partial class BoardOptionsHost : BoardBindableUserControl, IBoardOptionsPanel
	{
		HostsDialog m_hd;

        

		#region Properties

		public string Description
		{
			get { return Localize.Me("Edit this list to manage the availables Board Servers in your network"); }
		}

		public string OptionImagePath
		{
			get { return @"pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/64/Connected.png"; }
		}

		private ObservableCollection<HostDescription> m_hosts;
		public ObservableCollection<HostDescription> Hosts
		{
			get
			{
				return m_hosts;
			}

			set
			{
				m_hosts = value;
			}
		}
		#endregion

		public BoardOptionsHost()
		{
			InitializeComponent();

			m_hd = new HostsDialog();
			HostsContainer.Content = m_hd;
			// Hosts keeps the collection the dialog returned at construction. Its setter only
			// replaces the field, so a later assignment does not reach the dialog.
			Hosts = m_hd.Hosts;
		}

		public override string ToString()
		{
			return Localize.Me("Hosts");
		}


	}
}
