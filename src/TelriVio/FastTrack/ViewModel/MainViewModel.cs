/*
 * Drives the FastTrack screen. It holds a server-stored list of named configurations, the
 * configuration being edited, and a QueriesViewModel built from it. The constructor wires commands
 * and messenger handlers, sets the database (which initializes SQL connections) and downloads the
 * list in the background. That download selects the last configuration used for this host and
 * database, or a placeholder "Untitled" entry. Unsaved changes are found by comparing the
 * configuration's XML with the XML recorded at the last apply or upload. New, select, rename and
 * save flows prompt through dialogs before uploading. Running confirms, validates and then starts
 * either the whole configuration or a temporary one holding selected queries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardSharedStructures.FastTrack;
using BoardSharedStructures.TaskAndProceduresClasses;
using TelriVio.FastTrack.ViewModelUtils;
using BoardUtilities;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

namespace TelriVio.FastTrack.ViewModel
{
	public class MainViewModel : TelriVio.ViewModelUtils.BoardViewModelBase
	{
		#region Properties And Fields

		#region Class Properties

		/// <summary>
		/// The placeholder stands for a configuration that was never saved.
		/// CheckNewConfigurationName rejects it as a name, it is never stored as last used, and it
		/// is never deleted on the server.
		/// </summary>
		private readonly string TEMP_CONFIGURATION_NAME = String.Format("<{0}>", Localize.Me("Untitled FastTrack"));

		public SqlManager SqlManager
		{
			get
			{
				return _sqlManager;
			}
		}

		public FastTrackConfiguration Configuration
		{
			get
			{
				return _configuration;
			}
			private set
			{
				_configuration = value;
				RaisePropertyChanged("Configuration");
			}
		}

		public string CurrentDatabase
		{
			get
			{
				return _currentDatabase;
			}
			set
			{
				// Only a real change calls OnDatabaseChanged, so assigning the same name does not
				// reinitialize connections.
				if (value != _currentDatabase)
				{
					_currentDatabase = value;
					RaisePropertyChanged("CurrentDatabase");
					OnDatabaseChanged(value);
				}
			}
		}

		public QueriesViewModel Queries
		{
			get
			{
				return _queries;
			}
			private set
			{
				_queries = value;
				RaisePropertyChanged("Queries");
			}
		}

		public bool IsFederatorSelected
		{
			get
			{
				// CanRunAll uses the same test: any non-blank selection counts, including the
				// placeholder.
				return !string.IsNullOrWhiteSpace(SelectedConfiguration);
			}
		}

		public bool CanRunAll
		{
			get
			{
				return !string.IsNullOrWhiteSpace(SelectedConfiguration);
			}
		}

		#region Configuration
		
		public ObservableCollection<string> Configurations
		{
			get
			{
				return _configurations;
			}

			set
			{
				_configurations = value;
				RaisePropertyChanged("Configurations");
			}
		}

		public string SelectedConfiguration
		{
			get
			{
				return _selectedConfiguration;
			}
			set
			{
				_selectedConfiguration = value;
				RaisePropertyChanged("SelectedConfiguration");
				RaisePropertyChanged("IsFederatorSelected");

				// Every selection other than the placeholder is recorded as last used for the
				// connected host and current database, and DownloadConfigurationList reads it
				// back. Null is passed through too, as happens after a delete.
				if (value != TEMP_CONFIGURATION_NAME)
				{
					FederatorUtils.SetLastFederator(BoardContext.Current.ConnectedHost, CurrentDatabase, value);
				}
			}
		}

		#endregion

		public ReadOnlyCollection<string> AvailableConnections
		{
			get
			{
				return _availableConnections;
			}
			private set
			{
				_availableConnections = value;
				RaisePropertyChanged("AvailableConnections");
			}
		}

		#endregion

		#region Commands

		public RelayCommand NewConfigurationCommand { get; private set; }
		public RelayCommand RemoveConfigurationCommand { get; private set; }
		public RelayCommand RunAllCommand { get; private set; }
		public RelayCommand SaveCommand { get; private set; }
		public RelayCommand SaveAsCommand { get; private set; }
		public RelayCommand RenameCommand { get; private set; }
		
		#endregion
		
		#region Class Fields
	
		private readonly SqlManager _sqlManager = new SqlManager();

		private FastTrackConfiguration _configuration;
		private string _currentDatabase;
		private QueriesViewModel _queries;

		private ObservableCollection<string> _configurations;
		private string _selectedConfiguration;

		private string _lastSerializedConfiguration;
		
		private ReadOnlyCollection<string> _availableConnections;
		
		#endregion
		#endregion

		#region Constructors	
		
		/// <summary>
		/// Main view model constructor.
		/// </summary>
		/// <param name="selectedDbName">Database name</param>
		public MainViewModel(string selectedDbName)
		{
			NewConfigurationCommand = new RelayCommand(PleaseCreateNewConfiguration);
			// Delete, save, save-as, rename and run are enabled only while some name is selected.
			RemoveConfigurationCommand = new RelayCommand(PleaseDeleteCurrentConfiguration, () => !string.IsNullOrWhiteSpace(SelectedConfiguration));
			RunAllCommand = new RelayCommand(() => RunConfiguration(Configuration), () => CanRunAll);
			SaveCommand = new RelayCommand(() => PleaseSave(), () => !string.IsNullOrWhiteSpace(SelectedConfiguration));
			SaveAsCommand = new RelayCommand(PleaseSaveAs, () => !string.IsNullOrWhiteSpace(SelectedConfiguration));
			RenameCommand = new RelayCommand(PleaseRenameCurrentConfiguration, () => !string.IsNullOrWhiteSpace(SelectedConfiguration));

			// Both registrations are removed in Cleanup.
			Messenger.Default.Register<RunSelectedQueriesMessage>(this, (message) => RunSelectedQueries(message.QueriesToExecute));
			Messenger.Default.Register<AvailableConnectionsMessage>(this, (message) => AvailableConnections = message.AvailableConnections.AsReadOnly());

			// The database is set before the list download, so connections exist and the last-used
			// lookup uses this database.
			CurrentDatabase = selectedDbName;
			DownloadConfigurationList();
		}

		#endregion

		#region Class Methods

		public override void Cleanup()
		{
			if (Queries != null)
			{
				Queries.Cleanup();
			}

			base.Cleanup();
			Messenger.Default.Unregister<RunSelectedQueriesMessage>(this);
			Messenger.Default.Unregister<AvailableConnectionsMessage>(this);
		}

		#region Configuration

		private void PleaseCreateNewConfiguration()
		{
			if (Configurations == null)
			{
				return;
			}

			string sel = SelectedConfiguration;
			// The user is prompted only if something is selected and its XML differs from the last
			// recorded one.
			if (String.IsNullOrWhiteSpace(sel) || !NeedsSaving())
			{
				SelectNewUntitledConfiguration();
				return;
			}

			string chosenConfig;
			var result = AskSave(sel, out chosenConfig);
			if (!result.HasValue)
			{
				return;
			}
			// A No answer discards the changes and goes on to create the new configuration. When
			// the placeholder was named during the prompt, that name is added before uploading.
			if (result.Value)
			{
				if (chosenConfig != sel)
				{
					AddConfigurationToList(chosenConfig);
				}

				UploadCurrentConfiguration(chosenConfig);
			}

			SelectNewUntitledConfiguration();
		}

		/// <summary>
		/// Returns true when nothing is selected. Otherwise it returns the save result, which is
		/// false only when a needed naming dialog is cancelled.
		/// </summary>
		public bool PleaseSave()
		{
			if (String.IsNullOrWhiteSpace(SelectedConfiguration))
			{
				return true;
			}
			
			return SaveCurrentConfiguration(false);
		}

		private void PleaseSaveAs()
		{
			if (String.IsNullOrWhiteSpace(SelectedConfiguration))
			{
				return;
			}
			SaveCurrentConfiguration(true);
		}

		private void PleaseRenameCurrentConfiguration()
		{
			if (Configurations == null || String.IsNullOrWhiteSpace(SelectedConfiguration))
			{
				return;
			}
			
			// The placeholder opens the dialog with an empty name.
			string initialName = SelectedConfiguration == TEMP_CONFIGURATION_NAME ? string.Empty : SelectedConfiguration;
			string newConfigName = String.Empty;

			if (ServiceLocator.DialogService.ShowFastTrackRenameDialog(initialName, ref newConfigName))
			{
				if (newConfigName == SelectedConfiguration)
				{
					return;
				}
				
				// An invalid name reopens the dialog recursively. The upload under the new name
				// runs before the old name is deleted, so if the upload throws, the old entry
				// stays on the server.
				if (CheckNewConfigurationName(newConfigName, false))
				{
					string oldName = SelectedConfiguration;
					AssignNameAndUploadConfiguration(newConfigName);
					DeleteConfigurationOnServer(oldName);

					if (Configurations.Contains(oldName))
					{
						Configurations.Remove(oldName);
					}
				}
				else
				{
					PleaseRenameCurrentConfiguration();
				}
			}
		}

		private void PleaseDeleteCurrentConfiguration()
		{
			if (Configurations == null || String.IsNullOrWhiteSpace(SelectedConfiguration))
			{
				return;
			}

			string msg = String.Format(Localize.Me("Are you sure you want to delete FastTrack '{0}'?"), SelectedConfiguration);
			var res = BoardMessageBox.Show(msg, Localize.Me("Delete FastTrack"), MessageBoxButton.YesNo, false);
			if (res == MessageBoxResult.Yes)
			{
				// The placeholder exists only locally, so it is only removed from the list.
				// ApplyConfiguration(null) still builds a fresh QueriesViewModel.
				if (SelectedConfiguration != TEMP_CONFIGURATION_NAME)
				{
					DeleteConfigurationOnServer(SelectedConfiguration);
				}

				if (Configurations.Contains(SelectedConfiguration))
				{
					Configurations.Remove(SelectedConfiguration);
				}

				SelectedConfiguration = null;
				ApplyConfiguration(null);
			}
		}

		/// <summary>
		/// Returns false only when the save prompt is cancelled or the save fails. The load runs in
		/// the background, so true does not mean the configuration has arrived yet.
		/// </summary>
		public bool TrySelectConfiguration(string configName)
		{
			// ignore if the config name is the same as the selected name
			if (configName == SelectedConfiguration)
			{
				return true;
			}

			if (NeedsSaving() && !string.IsNullOrWhiteSpace(SelectedConfiguration))
			{
				string chosenConfigName;
				string oldConfigName = SelectedConfiguration;
				var res = AskSave(SelectedConfiguration, out chosenConfigName);
				if (!res.HasValue)
				{
					return false;
				}

				if (res.Value)
				{
					// When the placeholder gets a name here, it is uploaded and selected under
					// that name. configName then becomes that name, so the load below fetches the
					// newly saved configuration.
					if (oldConfigName != chosenConfigName)
					{
						AssignNameAndUploadConfiguration(chosenConfigName);
					}
					else if (!SaveCurrentConfiguration(false))
					{
						return false;
					}

					if (oldConfigName != chosenConfigName)
					{
						configName = SelectedConfiguration;
					}
				}
			}

			LoadConfiguration(configName);
			return true;
		}

		#endregion

		#region SaveCurrentConfiguration

		/// <summary>
		/// The placeholder and Save As always ask for a name, and return false if that dialog is
		/// cancelled. Otherwise the configuration is uploaded under the selected name.
		/// </summary>
		private bool SaveCurrentConfiguration(bool savingAs)
		{
			if (SelectedConfiguration == TEMP_CONFIGURATION_NAME || savingAs)
			{
				string chosenConfigName;
				string initialName = SelectedConfiguration == TEMP_CONFIGURATION_NAME ? string.Empty : SelectedConfiguration;
				if (AskNewConfigurationName(initialName, out chosenConfigName, savingAs))
				{
					AssignNameAndUploadConfiguration(chosenConfigName);
					return true;
				}

				return false;
			}

			UploadCurrentConfiguration(SelectedConfiguration);
			return true;
		}

		/// <summary>
		/// Returns null for Cancel, false for No and true for Yes. For the placeholder, Yes also
		/// asks for a name and returns false if that dialog is cancelled. chosenConfigName stays
		/// the current name unless a new one is entered.
		/// </summary>
		private bool? AskSave(string currentConfigName, out string chosenConfigName)
		{
			chosenConfigName = currentConfigName;
			var res = BoardMessageBox.Show("Save current configuration?", "Save", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
			if (res == MessageBoxResult.Cancel)
			{
				return null;
			}

			if (res == MessageBoxResult.No)
			{
				return false;
			}

			// res == YES

			// temp config name
			if (currentConfigName == TEMP_CONFIGURATION_NAME)
			{
				string newName;
				if (AskNewConfigurationName(string.Empty, out newName, false))
				{
					chosenConfigName = newName;
					return true;
				}

				return false;
			}

			return true;
		}

		private bool AskNewConfigurationName(string initialName, out string chosenName, bool savingAs)
		{
			chosenName = string.Empty;
			// A rejected name reopens the dialog with the same initial name, recursing until the
			// name is valid or the dialog is cancelled.
			if (ServiceLocator.DialogService.ShowFastTrackSaveAsDialog(initialName, ref chosenName))
			{
				if (CheckNewConfigurationName(chosenName, savingAs))
				{
					return true;
				}

				return AskNewConfigurationName(initialName, out chosenName, savingAs);
			}

			return false;
		}

		private bool CheckNewConfigurationName(string configName, bool savingAs)
		{
			if (String.IsNullOrWhiteSpace(configName) ||
				configName == TEMP_CONFIGURATION_NAME)
			{
				BoardMessageBox.Show("Please enter a valid name.", "Rename", MessageBoxButton.OK, MessageBoxImage.Exclamation);
				return false;
			}

			// An existing name passes only if it is the current selection and this is not Save As.
			// Saving "Sales" as "Sales" passes, while Save As to "Sales" is rejected.
			if (Configurations.Contains(configName))
			{
				if (configName != SelectedConfiguration || savingAs)
				{
					BoardMessageBox.Show("A configuration with this name already exists.", "Rename", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					return false;
				}
			}

			return true;
		}

		private void AssignNameAndUploadConfiguration(string configName)
		{
			// The list and selection change only after the upload call returns. The selection
			// setter also records the name as last used.
			UploadCurrentConfiguration(configName);
			AddConfigurationToList(configName);
			SelectedConfiguration = configName;
		}

		private void SelectNewUntitledConfiguration()
		{
			string newName = string.Empty;
			// savingAs is true here, so any existing name is rejected. The empty configuration is
			// uploaded under the new name straight away.
			if (AskNewConfigurationName(string.Empty, out newName, true))
			{
				if (!Configurations.Contains(newName))
				{
					Configurations.Add(newName);
				}
				SelectedConfiguration = newName;
				ApplyConfiguration(new FastTrackConfiguration());
				SaveCurrentConfiguration(false);
			}
		}

		private void AddConfigurationToList(string configName)
		{
			// The list is rebuilt as a sorted copy without the placeholder and assigned as a new
			// collection. For example, ["B", placeholder] plus "A" becomes ["A", "B"].
			var oldList = new List<string>(Configurations);
			if (!oldList.Contains(configName))
			{
				oldList.Add(configName);
			}
			if (oldList.Contains(TEMP_CONFIGURATION_NAME))
			{
				oldList.Remove(TEMP_CONFIGURATION_NAME);
			}

			oldList.Sort();
			Configurations = new ObservableCollection<string>(oldList);
		}

		private void UploadCurrentConfiguration(string configName)
		{
			// Recording the XML after the upload resets NeedsSaving. If SaveSQLFederator throws,
			// the older record stays.
			BoardServerInterface.BoardServerInterface.SaveSQLFederator(Configuration, CurrentDatabase, configName);

			// last sent config
			_lastSerializedConfiguration = Configuration.ToXML();
		}

		private void DeleteConfigurationOnServer(string configName)
		{
			if (String.IsNullOrWhiteSpace(configName) || configName == TEMP_CONFIGURATION_NAME)
			{
				return;
			}
			
			BoardServerInterface.BoardServerInterface.RemoveSQLFederatorProtocol(configName);
		}

		#endregion

		#endregion

		#region Query Execution

		/// <summary>
		/// Runs the selected queries, overriding the current queries (i.e. "Runs Only Selected" functionality)
		/// </summary>
		private void RunSelectedQueries(IEnumerable<Query> queries)
		{
			// The temporary configuration copies only DbTime and takes the given queries. It is
			// never stored, so the saved baseline is untouched.
			FastTrackConfiguration tempConfiguration = new FastTrackConfiguration()
			{ 
				DbTime = Configuration.DbTime, 
				Queries = new List<Query>()
			};
			
			tempConfiguration.Queries.AddRange(queries);

			RunConfiguration(tempConfiguration);
		}

		public void RunConfiguration(FastTrackConfiguration configuration)
		{
			if (string.IsNullOrWhiteSpace(SelectedConfiguration))
			{
				return;
			}

			// Exactly one query gets the singular question.
			var question = configuration.Queries.Count == 1 ?
			               Localize.Me("Do you really want to run the query?") :
			               Localize.Me("Do you really want to run the queries?");

			var response = ServiceLocator.MessageBoxService.Show(question,
				Localize.Me("Run FastTrack"), MessageBoxButton.YesNo, MessageBoxImage.Question, false);
			if (response != MessageBoxResult.Yes)
			{
				return;
			}

			try
			{
				// Only SqlFederatorValidationException is handled, by showing its message and
				// stopping. Other exceptions propagate.
				configuration.Validate(CurrentDatabase);
			}
			catch (SqlFederatorValidationException ex)
			{
				ServiceLocator.MessageBoxService.Show(String.Format(Localize.Me("Please correct this error:{0}{1}"), Environment.NewLine, ex.Message),
					Localize.Me("Invalid Configuration"), MessageBoxButton.OK, MessageBoxImage.Asterisk, false);

				return;
			}

			StartConfigurationOnServer(configuration);
		}

		private void StartConfigurationOnServer(FastTrackConfiguration configuration)
		{
			// The selected name is passed even when a temporary subset configuration is being run.
			Procedures.Action.AutomaticProcedureGenerator.ExecuteFastTrackProcedure(configuration, CurrentDatabase, SelectedConfiguration);
		}

		#endregion

		private void LoadConfiguration(string configName)
		{
			if (string.IsNullOrWhiteSpace(configName))
			{
				return;
			}

			// The placeholder is never on the server, so an empty configuration is applied
			// synchronously.
			if (configName == TEMP_CONFIGURATION_NAME)
			{
				SelectedConfiguration = configName;
				ApplyConfiguration(new FastTrackConfiguration());
				return;
			}

			// BackgroundWorker raises RunWorkerCompleted through the starting thread's
			// synchronization context, so the bound properties below are set on the UI thread when
			// started from it.
			var bw = new BackgroundWorker();
			bw.DoWork += (s, e) =>
			{
				e.Result = DownloadConfiguration(configName);
			};
			bw.RunWorkerCompleted += (s, e) =>
			{
				// On error the selection and configuration stay unchanged.
				if (e.Error != null)
				{
					ServiceLocator.MessageBoxService.Show(String.Format("Could not retrieve configuration '{0}'", e.Error.Message), null);
					return;
				}

				// A null result becomes an empty configuration. The placeholder is dropped from
				// the list once a server configuration loads.
				FastTrackConfiguration cfg = (e.Result as FastTrackConfiguration) ?? new FastTrackConfiguration();

				SelectedConfiguration = configName;

				if (Configurations.Contains(TEMP_CONFIGURATION_NAME))
				{
					Configurations.Remove(TEMP_CONFIGURATION_NAME);
				}

				ApplyConfiguration(cfg);
			};

			bw.RunWorkerAsync();
		}

		private FastTrackConfiguration DownloadConfiguration(string configName)
		{
			return BoardServerInterface.BoardServerInterface.LoadSQLFederator(configName);
		}

		private void DownloadConfigurationList()
		{
			ServiceLocator.BackgroundWorkerService.Execute<object, List<string>>(
				null,
				args =>
				{
					return ServiceLocator.BoardServerService.GetSQLFederatorProtocols();
				},
				res =>
				{
					// A null list counts as empty. If the last-used name is missing, the
					// placeholder is appended after sorting and selected. For example, ["A", "B"]
					// with last "C" becomes ["A", "B", placeholder].
					List<string> cfgList = res ?? new List<string>();
					cfgList.Sort();

					string selectedConfig = FederatorUtils.GetLastFederator(BoardContext.Current.ConnectedHost, CurrentDatabase);
					if (!cfgList.Contains(selectedConfig))
					{
						cfgList.Add(TEMP_CONFIGURATION_NAME);
						selectedConfig = TEMP_CONFIGURATION_NAME;
					}

					Configurations = new ObservableCollection<string>(cfgList);
					// Configuration is still null at this point, so NeedsSaving is false and no
					// save prompt appears.
					TrySelectConfiguration(selectedConfig);
				},
				ex =>
				{
					ServiceLocator.MessageBoxService.Show(String.Format("Could not retrieve protocol list: {0}", ex.Message), null);
				}
				);
		}

		#region Query Execution

		/// <summary>
		/// Configuration is set first because the new QueriesViewModel is built from this view
		/// model. The old one is cleaned up, and each query refreshes its field names. The recorded
		/// XML makes a freshly applied configuration count as saved.
		/// </summary>
		private void ApplyConfiguration(FastTrackConfiguration configuration)
		{
			Configuration = configuration;

			// dispose last queries
			if (Queries != null)
			{
				Queries.Cleanup();
			}

			Queries = new QueriesViewModel(this);
			Queries.Queries.ToList().ForEach(x => x.RefreshFieldNames());

			// mark the last program we sent 
			_lastSerializedConfiguration = Configuration == null ?
				null :
				Configuration.ToXML();
		}

		#endregion

		#region Needs Saving?

		/// <summary>
		/// Only serialized XML is compared, so undoing an edit makes the configuration clean again.
		/// </summary>
		public bool NeedsSaving()
		{
			if (Configuration == null || !IsFederatorSelected)
			{
				return false;
			}

			var str = Configuration.ToXML();
			return _lastSerializedConfiguration != str;
		}

		#endregion

		#region Cube

		#region Database Changed

		/// <summary>
		/// A blank database skips connection setup, but the queries are still notified.
		/// </summary>
		private void OnDatabaseChanged(string newDatabase)
		{
			// reset connections
			if (!String.IsNullOrWhiteSpace(CurrentDatabase))
			{
				SqlManager.InitializeConnections(CurrentDatabase);
			}

			// pass event to queries
			if (Queries != null)
			{
				Queries.OnDatabaseChanged();
			}
		}

		#endregion

		#endregion
	}
}
