/*
 * A control that flips a cube version between RDB and non-RDB through HeaderModel.IsRDB, and edits
 * an RDB version's ROLAP read protocol in a modal SQL Builder. A left click toggles IsRDB. When
 * leaving RDB, the click removes the server-side protocol, resets ProtocolIdx to 0 and re-analyses
 * the version. SetRDBButton_Click saves the cube, and its completion callback opens either the
 * existing protocol or a new one. The dialog's SaveCompleted writes the returned index into the
 * version and saves again. Every step reaches the version through
 * HeaderModel.Cube.ExtractVersion(HeaderModel.Version).
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using BoardSharedStructures;

using BoardServerInterface;
using System.Windows.Controls.Primitives;
using BoardClientLibrary;
using System.Windows.Interop;
using BoardProcedures;
using BoardBaseClasses;
using BoardUtilities;


namespace EvvaRex.DB_Manager
{
	/// <summary>
	/// Interaction logic for DBTypeSelectorControl.xaml
	/// </summary>
	public partial class DBTypeSelectorControl : Control
	{
		/// <summary>
		/// The handlers below dereference this without a null check, so it has to be set before the
		/// user interacts.
		/// </summary>
		public HeaderModel HeaderModel
		{
			get { return (HeaderModel)GetValue(HeaderModelProperty); }
			set { SetValue(HeaderModelProperty, value); }
		}

		// Using a DependencyProperty as the backing store for HeaderModel.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty HeaderModelProperty =
			DependencyProperty.Register("HeaderModel", typeof(HeaderModel), typeof(DBTypeSelectorControl), new PropertyMetadata(null));



		public DBTypeSelectorControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Cleanup runs only while the version is currently RDB. The toggle afterwards always
		/// happens.
		/// </summary>
		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			Boolean saveNeeded = false;

			if (HeaderModel.IsRDB)
			{
				// A zero ProtocolIdx skips the server lookup and removal.
				if (HeaderModel.Cube.ExtractVersion(HeaderModel.Version).ProtocolIdx != 0)
				{
					try
					{
						MouseManager.SetWait();
						ROLAPDataReadProtocol protocol = BoardServerInterface.BoardServerInterface.DataReader_GetROLAPProtocol(HeaderModel.CurrentDatabase, HeaderModel.Cube.ExtractVersion(HeaderModel.Version).ProtocolIdx);
						if (protocol != null)
						{
							BoardServerInterface.BoardServerInterface.DataReader_RemoveProtocol(HeaderModel.CurrentDatabase, protocol);
						}
						// The index resets even when no protocol was found. If the lookup or
						// removal throws, this line is skipped and ProtocolIdx keeps its old
						// value.
						HeaderModel.Cube.ExtractVersion(HeaderModel.Version).ProtocolIdx = 0;
					}
					catch (Exception ex)
					{
						// tant pis, on l'efface direct
					}
				}

				try
				{
					// Only a BoardClientException wrapping an OverflowException is acted on: the
					// version is removed from the cube and a refresh is requested. Other
					// BoardClientExceptions are swallowed, and other exception types leave this
					// handler.
					LayoutAnalysis.CubeAnalysis.CubeVersionAnalysis(true, BoardContext.Current.GetDataDictionary(HeaderModel.CurrentDatabase), HeaderModel.Cube.ExtractVersion(HeaderModel.Version));
				}
				catch (BoardClientException ex)
				{
					if (ex.InnerException != null && ex.InnerException is OverflowException)
					{
						BoardSharedStructures.CubeVersion lookForCv = HeaderModel.Cube.ExtractVersion(HeaderModel.Version);
						HeaderModel.Cube.Version.Remove(lookForCv);

						saveNeeded = true;
					}
				}

				MouseManager.SetToNull();

			}


			HeaderModel.IsRDB = !HeaderModel.IsRDB;

			// Refreshes the control only after a version was removed above.
			if (saveNeeded == true)
			{
				HeaderModel.RefreshControl();
			}

			base.OnMouseLeftButtonDown(e);
		}

		/// <summary>
		/// Acts only while RDB. A ProtocolIdx of 0 becomes 10000 before saving, and
		/// HeaderModel_SaveCompleted treats both values alike as having no protocol yet.
		/// </summary>
		private void SetRDBButton_Click(object sender, RoutedEventArgs e)
		{
			if (HeaderModel.IsRDB)
			{
				if (HeaderModel.Cube.ExtractVersion(HeaderModel.Version).ProtocolIdx == 0)
				{
					HeaderModel.Cube.ExtractVersion(HeaderModel.Version).ProtocolIdx = 10000;
				}

				HeaderModel.SaveCube(HeaderModel_SaveCompleted);
			}

		}

		/// <summary>
		/// Runs after the save and reads ProtocolIdx again. 0 or 10000 opens a new protocol. Any
		/// other index is fetched from the server; if the fetch fails or returns null, a new
		/// protocol is opened instead, otherwise the existing one is edited.
		/// </summary>
		private void HeaderModel_SaveCompleted()
		{
			Int32 protocolIdx = this.HeaderModel.Cube.ExtractVersion(this.HeaderModel.Version).ProtocolIdx;

			switch (protocolIdx)
			{
				case 0:
				case 10000:
					this.CreateNewProtocol();
					break;
				default:
					MouseManager.SetWait();
					ROLAPDataReadProtocol existingProtocol = null;
					try
					{
						existingProtocol = BoardServerInterface.BoardServerInterface.DataReader_GetROLAPProtocol(this.HeaderModel.CurrentDatabase, protocolIdx);
					}
					catch (Exception ex)
					{
					}
					MouseManager.SetToNull();

					if (existingProtocol != null)
					{
						SQLReader sqlBuilder = new SQLReader(existingProtocol, this.HeaderModel.CurrentDatabase, this.HeaderModel.Cube, HeaderModel.Version);

						TelriVio.BoardModalWindow bmw = new TelriVio.BoardModalWindow(sqlBuilder, sqlBuilder.GetClosingButtons())
						{
							Title = BoardUtilities.Globalization.Localize.Me("SQL Builder")
						};

						// Saves the cube again only when the dialog reports an index different
						// from the stored one, so an unchanged protocol causes no extra save.
						sqlBuilder.SaveCompleted += new SQLReader.SaveCompletedHandler(
							(idx) =>
							{
								if (this.HeaderModel.Cube.ExtractVersion(this.HeaderModel.Version).ProtocolIdx != idx)
								{
									this.HeaderModel.Cube.ExtractVersion(this.HeaderModel.Version).ProtocolIdx = idx;
									this.HeaderModel.SaveCube(null);
								}
							});

						bmw.ShowDialog(1024.0, 768.0, true);
					}
					else
					{
						this.CreateNewProtocol();
					}

					break;
			}
		}

		/// <summary>
		/// Edits a fresh empty protocol. A returned index of 0 leaves the version's ProtocolIdx,
		/// which may still be 10000, and the cube unchanged.
		/// </summary>
		private void CreateNewProtocol()
		{
			ROLAPDataReadProtocol protocol = new ROLAPDataReadProtocol();
			SQLReader sqlBuilder = new SQLReader(protocol, this.HeaderModel.CurrentDatabase, this.HeaderModel.Cube, HeaderModel.Version);
			TelriVio.BoardModalWindow bmw = new TelriVio.BoardModalWindow(sqlBuilder, sqlBuilder.GetClosingButtons())
			{
				Title = BoardUtilities.Globalization.Localize.Me("SQL Builder")
			};

			sqlBuilder.SaveCompleted += new SQLReader.SaveCompletedHandler(
			(idx) =>
			{
				if (idx != 0)
				{
					this.HeaderModel.Cube.ExtractVersion(this.HeaderModel.Version).ProtocolIdx = idx;
					this.HeaderModel.SaveCube(null);
				}
			});

			bmw.ShowDialog(1024.0, 768.0, true);
		}
	}
}
