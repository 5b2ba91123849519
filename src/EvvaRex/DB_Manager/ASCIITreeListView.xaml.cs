/*
 * Hosts the ASCII protocol tree list and sends its per-row commands (edit, go, remove, copy, ETL)
 * to a DataReader held by weak reference. Each handler reads the row's protocol or index from the
 * Tag of the element that raised it and passes it to DataReader. The ETL command first fetches the
 * full protocol from the server on a background worker, then opens a modal ETL dialog and reloads
 * the protocol list unless the dialog was cancelled. TempASCIIGroups raises PropertyChanged so
 * that bindings on this control, which is its own DataContext, refresh.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DataPresenter.Events;
using BoardUtilities.Globalization;
using BoardSharedStructures.Grouping;
using System.Linq;
using BoardSharedStructures;
using System.ComponentModel;
using BoardServerInterface;

namespace EvvaRex.DB_Manager
{
	/// <summary>
	/// Interaction logic for ASCIITreeListView.xaml
	/// </summary>
	public partial class ASCIITreeListView : UserControl, INotifyPropertyChanged
	{
		#region ---------- DECLARATIONS ----------
		/// <summary>
		/// Weak, so this view does not keep the reader alive; once the target has been collected,
		/// the DataReader getter returns null.
		/// </summary>
		private System.WeakReference m_DataReader;
		private GroupContainer<AsciiDataReadProtocol, Group<AsciiDataReadProtocol>> m_tempASCIIGroups;
		#endregion

		public ASCIITreeListView()
		{
			// Set before InitializeComponent so XAML bindings resolve against this control's own
			// properties.
			this.DataContext = this;
			InitializeComponent();
		}

		#region ---------- PROPERTIES ----------
		
		
		public DataReader DataReader
		{
			get
			{
				return (DataReader)m_DataReader.Target;
			}
			set
			{
				m_DataReader = new System.WeakReference(value);
			}
		}

		public GroupContainer<AsciiDataReadProtocol, Group<AsciiDataReadProtocol>> TempASCIIGroups
		{
			get
			{
				return m_tempASCIIGroups;
			}
			set
			{
				this.m_tempASCIIGroups = value;
				this.NotifyPropertyChanged("TempASCIIGroups");
			}
		}

		public ASCIITreeListViewControl ASCIITreeListViewControl
		{
			get
			{
				return this._ASCIITreeListView;
			}
			set
			{
				this._ASCIITreeListView = value;
			}
		}

		#endregion

		#region ---------- EVENT HANDLERS ----------

		//Edit
		private void EditAsciiProtocolClick(object sender, RoutedEventArgs e)
		{
			// Here the Tag holds the protocol index as a boxed int, while the other handlers
			// expect a protocol object; a Tag of any other type makes the cast throw.
			int idx = (int)((FrameworkElement)sender).Tag;

			DataReader.EditAsciiProtocol(idx);
		}

		//Go
		private void GoAsciiProtocolClick(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
		{
			DataReader.GoAsciiProtocolClick((AsciiDataReadProtocol)((FrameworkElement)sender).Tag);
		}

		//Remove
        private void RemoveProtocolClick(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
        {
            var protocol = (DataReadProtocol)((FrameworkElement)sender).Tag;
			
			DataReader.RemoveProtocol(protocol, true);
        }

		//Copy
		private void CopyProtocolClick(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
		{
			DataReadProtocol protocol = (DataReadProtocol)((FrameworkElement)sender).Tag;

			DataReader.GetProtocolForCopy(protocol);
		}

		// ETL
		private void ETLProtocolClick(object sender, ActiproSoftware.Windows.Controls.Ribbon.Controls.ExecuteRoutedEventArgs e)
		{
			AsciiDataReadProtocol protocol = (AsciiDataReadProtocol)((FrameworkElement)sender).Tag;

			//get the protocol from server
			BoardSilverlightSharedStructures.BoardBackgroundWorker<int, AsciiDataReadProtocol> bwProtocol 
				= new BoardSilverlightSharedStructures.BoardBackgroundWorker<int, AsciiDataReadProtocol>();

			bwProtocol.DoWork +=
				delegate(object o, BoardSilverlightSharedStructures.DoWorkEventArgs<int, AsciiDataReadProtocol> workEvents)
				{
					// Runs on the worker thread and loads the complete protocol by its Idx for the
					// current database.
					workEvents.Result = BoardServerInterface.BoardServerInterface.DataReader_GetAsciiProtocol(DataReader.CurrentDatabase, workEvents.Argument);
				};

			bwProtocol.RunWorkerCompleted +=
				delegate(object o, BoardSilverlightSharedStructures.RunWorkerCompletedEventArgs<AsciiDataReadProtocol> workEvents)
				{
					// Restores the cursor that was set to wait before the worker started.
					BoardUtilities.MouseManager.SetToNull();
					AbstractETL DataReaderControl = new ASCIIETL(workEvents.Result, DataReader.GetASCIIGroups(), DataReader.CurrentDatabase);
					TelriVio.BoardModalWindow ETLDialog = new TelriVio.BoardModalWindow(DataReaderControl, DataReaderControl.GetClosingButtons());
					ETLDialog.Title = BoardUtilities.Globalization.Localize.Me("ETL");
					ETLDialog.WindowClosed += delegate(System.Object sender2, TelriVio.DialogCloseEventArgs args2)
					{
						// Any closing button except cancel counts as a change, so the protocol
						// list is reloaded from the current database.
						if (args2.ClickedClosingButton != DataReaderControl._cancelButton)
						{
							DataReader.GetProtocols(DataReader.CurrentDatabase, false);
						}
					};

					ETLDialog.ShowDialog();
				};

			// The wait cursor stays until the completed handler clears it.
			BoardUtilities.MouseManager.SetWait();
			bwProtocol.RunWorkerAsync(protocol.Idx);
		}

		#endregion

		#region ---------- PROPERTY CHANGED NOTIFIER ----------
		
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(String name)
		{
			// With no subscribers the event is null, so nothing is raised.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		#endregion
	}
}
