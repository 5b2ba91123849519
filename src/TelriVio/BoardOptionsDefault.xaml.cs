/*
 * Provides the default options panel of the client. It defines ribbon commands for the logs, the
 * key manager and the resets, and it handles the panel's theme, license, password, language, cache
 * and workspace-reset actions. Most handlers write their result into ClientSettings.Default, which
 * the panel shares with the rest of the client. The QAT and recent-document resets go through the
 * Workspace property instead, and they do nothing until that property is set. Theme commands work
 * as a pair: the CanExecute handler ticks the checkable item whose theme matches
 * ThemeManager.CurrentTheme, and the Execute handler applies the chosen theme and stores it as the
 * skin.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Collections.Generic;
using System.IO;

using System.Text;
using System.Windows;
using System.Windows.Controls;

using System.Windows.Input;

using Microsoft.Win32;


using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using ActiproSoftware.Windows.Themes;



using BoardUtilities;
using BoardUtilities.Globalization;


using BoardSharedStructures;
using BoardBaseClasses;

using BoardApiContract;
using ComboBox = System.Windows.Controls.ComboBox;
using BoardClientLibrary;
using BoardClientLibrary.Controls;
using BoardUICommon.Controls;

namespace TelriVio
{
	public partial class BoardOptionsDefault : BoardBindableUserControl, IBoardOptionsPanel
	{
		/// <summary>
		/// Backing fields for the static command properties below. Each field stays null until its
		/// property is first read, and every later read returns that same instance.
		/// </summary>
		private static RibbonCommand m_OpenErrorLog;
		private static RibbonCommand m_OpenRolapLog;
		private static RibbonCommand m_KeyManager;
		private static RibbonCommand m_ResetQAT;
		private static RibbonCommand m_ResetRecents;

		public static RibbonCommand OpenErrorLog
		{
			get
			{
				if (m_OpenErrorLog == null)
				{
					// The command is tied to the Ribbon type and gets a localized label and
					// tooltip. Its 32-pixel icon path is built from the workspace icon folder, for
					// example IconsBaseDir + "32/" + "Reportbook" + ".png".
					m_OpenErrorLog = new RibbonCommand(
						"OpenErrorLog",
						typeof(Ribbon),
						Localize.Me("Open Error Log File"),
						null,
						WorkspaceCommands.IconsBaseDir + "32/" + "Reportbook" + ".png",
						Localize.Me("Open the error log file.")
						);
				}
				return m_OpenErrorLog;
			}
		}
		public static RibbonCommand OpenRolapLog
		{
			get
			{
				if (m_OpenRolapLog == null)
				{
					m_OpenRolapLog = new RibbonCommand(
						"OpenRolapLog",
						typeof(Ribbon),
						Localize.Me("Open SQL Log"),
						null,
						WorkspaceCommands.IconsBaseDir + "32/" + "Database-View" + ".png",
						Localize.Me("Open the logged SQL queries and errors.")
						);
				}
				return m_OpenRolapLog;
			}
		}


		public static RibbonCommand KeyManager
		{
			get
			{
				if (m_KeyManager == null)
				{
					m_KeyManager = new RibbonCommand(
						"KeyManager",
						typeof(Ribbon),
						Localize.Me("Key Manager"),
						null,
						WorkspaceCommands.IconsBaseDir + "32/" + "Key" + ".png",
						Localize.Me("Create and validate your key file.")
						);
				}
				return m_KeyManager;
			}
		}


		public static RibbonCommand ResetQAT
		{
			get
			{
				if (m_ResetQAT == null)
				{
					m_ResetQAT = new RibbonCommand(
						"ResetQAT",
						typeof(Ribbon),
						Localize.Me("Reset Quick Access Toolbar"),
						null,
						WorkspaceCommands.IconsBaseDir + "32/" + "ResetQAT" + ".png",
						Localize.Me("Resets the Quick Access Toolbar to the default value.")
						);
				}
				return m_ResetQAT;
			}
		}

		public static RibbonCommand ResetRecents
		{
			get
			{
				if (m_ResetRecents == null)
				{
					m_ResetRecents = new RibbonCommand(
						"ResetRecents",
						typeof(Ribbon),
						Localize.Me("Clear Recent Documents"),
						null,
						WorkspaceCommands.IconsBaseDir + "32/" + "ResetRecents" + ".png",
						Localize.Me("Clears the Recent Documents list.")
						);
				}
				return m_ResetRecents;
			}
		}


		#region Properties


		IConfigurableWorkspace m_workspace;
		/// <summary>
		/// Setting this property raises a change notification so that bindings refresh. The reset
		/// handlers check it for null before they use it.
		/// </summary>
		public IConfigurableWorkspace Workspace
		{
			get
			{
				return m_workspace;
			}

			set
			{
				m_workspace = value;
				NotifyPropertyChanged("Workspace");
			}
		}

		public string Description
		{
			get { return Localize.Me("Change the most popular options in Board"); }
		}

		public string OptionImagePath
		{
			get { return @"pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/64/PanelSettings.png"; }
		}


		#endregion

		public BoardOptionsDefault()
		{
			InitializeComponent();

			// The button only exists after InitializeComponent has run, so it is made visible
			// after that call.
			this.clearSLPSettingsButton.Visibility = Visibility.Visible;
		}


		/// <summary>
		/// Marks the theme command as handled and as always executable. Then, only when the
		/// parameter is checkable, it ticks the item if its theme name equals
		/// ThemeManager.CurrentTheme.
		/// </summary>
		public void ThemeChangeCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.Handled = true;
			e.CanExecute = true;

			string currentSkin = ThemeManager.CurrentTheme;

			ICheckableCommandParameter chcp = e.Parameter as ICheckableCommandParameter;

			if (chcp != null)
			{
				chcp.Handled = true;

				if (e.Command == WorkspaceCommands.ThemeBlack)
				{
					chcp.IsChecked = (currentSkin == CommonThemeName.Office2007Black.ToString());
				}
				else if (e.Command == WorkspaceCommands.ThemeBlue)
				{
					chcp.IsChecked = (currentSkin == CommonThemeName.Office2007Blue.ToString());
				}
				else if (e.Command == WorkspaceCommands.ThemeSilver)
				{
					chcp.IsChecked = (currentSkin == CommonThemeName.Office2007Silver.ToString());
				}
				else if (e.Command == WorkspaceCommands.ThemeClassic)
				{
					chcp.IsChecked = (currentSkin == (CommonThemeName.Classic.ToString()));
				}

				else if (e.Command == WorkspaceCommands.ThemeAero)
				{
					chcp.IsChecked = (currentSkin == (CommonThemeName.AeroNormalColor.ToString()));
				}


				else if (e.Command == WorkspaceCommands.ThemeHighContrast)
				{
					chcp.IsChecked = (currentSkin == (CommonThemeName.HighContrast.ToString()));
				}
				else if (e.Command == WorkspaceCommands.ThemeLunaHome)
				{
					chcp.IsChecked = (currentSkin == CommonThemeName.LunaHomestead.ToString());
				}
				else if (e.Command == WorkspaceCommands.ThemeLunaMetallic)
				{
					chcp.IsChecked = (currentSkin == CommonThemeName.LunaMetallic.ToString());
				}
				else if (e.Command == WorkspaceCommands.ThemeLunaNormal)
				{
					chcp.IsChecked = (currentSkin == CommonThemeName.LunaNormalColor.ToString());
				}

				else if (e.Command == WorkspaceCommands.ThemeRoyale)
				{
					chcp.IsChecked = (currentSkin == CommonThemeName.RoyaleNormalColor.ToString());
				}

				else
				{
					// Commands not matched above fall back to the parameter's Tag. The item is
					// checked when the Tag holds the current theme name, and it is unchecked when
					// the Tag is not a string.
					chcp.IsChecked = currentSkin == (chcp.Tag as string);
				}
			}
		}
		/// <summary>
		/// Maps each known theme command to its theme name. Each branch compares against a
		/// different command, so at most one branch runs.
		/// </summary>
		public void ThemeChangeCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Command == WorkspaceCommands.ThemeBlack)
			{
				ThemeManager.CurrentTheme = CommonThemeName.Office2007Black.ToString();
			}
			else if (e.Command == WorkspaceCommands.ThemeBlue)
			{
				ThemeManager.CurrentTheme = CommonThemeName.Office2007Blue.ToString();
			}
			else if (e.Command == WorkspaceCommands.ThemeSilver)
			{
				ThemeManager.CurrentTheme = CommonThemeName.Office2007Silver.ToString();
			}
			else if (e.Command == WorkspaceCommands.ThemeClassic)
			{
				ThemeManager.CurrentTheme = CommonThemeName.Classic.ToString();
			}
			else if (e.Command == WorkspaceCommands.ThemeAero)
			{
				ThemeManager.CurrentTheme = CommonThemeName.AeroNormalColor.ToString();
			}
			else if (e.Command == WorkspaceCommands.ThemeHighContrast)
			{
				ThemeManager.CurrentTheme = CommonThemeName.HighContrast.ToString();
			}
			else if (e.Command == WorkspaceCommands.ThemeLunaHome)
			{
				ThemeManager.CurrentTheme = CommonThemeName.LunaHomestead.ToString();
			}
			else if (e.Command == WorkspaceCommands.ThemeLunaMetallic)
			{
				ThemeManager.CurrentTheme = CommonThemeName.LunaMetallic.ToString();
			}
			else if (e.Command == WorkspaceCommands.ThemeLunaNormal)
			{
				ThemeManager.CurrentTheme = CommonThemeName.LunaNormalColor.ToString();
			}
			else if (e.Command == WorkspaceCommands.ThemeRoyale)
			{
				ThemeManager.CurrentTheme = CommonThemeName.RoyaleNormalColor.ToString();
			}
			// This line runs for every command, including unmatched ones, so the stored skin
			// always ends up equal to the theme in force.
			ClientSettings.Default.Skin = ThemeManager.CurrentTheme;

		}

		/// <summary>
		/// Shared CanExecute handler for commands that are never disabled.
		/// </summary>
		public void CanAlwaysExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}




		/// <summary>
		/// Lets the user pick a .key file. The dialog starts in the folder of the current license
		/// file when that file exists. The setting is written only when the dialog returns true, so
		/// cancelling keeps the old path.
		/// </summary>
		private void ButtonBrowseLicense_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog fd = new OpenFileDialog();
			fd.CheckFileExists = true;
			fd.CheckPathExists = true;
			fd.DefaultExt = ".key";
			fd.Filter = Localize.Me("Board key files") + " (.key)|*.key";
			if (File.Exists(ClientSettings.Default.LicenseFile))
				fd.InitialDirectory = Path.GetDirectoryName(ClientSettings.Default.LicenseFile);
			else
				fd.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyComputer);
			if (fd.ShowDialog() == true)
			{
				ClientSettings.Default.LicenseFile = fd.FileName;
			}
		}

		private void ButtonResetLicense_Click(object sender, RoutedEventArgs e)
		{
			ClientSettings.Default.LicenseFile = null;
		}

		/// <summary>
		/// Gates SavedPasswords. It stays false until the show button is clicked, and nothing in
		/// this class sets it back to false.
		/// </summary>
		bool _showPwds = false;

		public List<String> SavedPasswords
		{
			get
			{
				// Passwords are fetched again on each read. While the flag is false the property
				// returns null, so bound controls show nothing.
				if (_showPwds)
					return CapsulePasswordManager.GetSavedPasswords();
				else
					return null;
			}
		}

		private void ButtonClearPasswords_Click(object sender, RoutedEventArgs e)
		{
			// Any answer other than Yes returns before the saved passwords are touched.
			if (BoardMessageBox.Show("Are you sure you want to delete any saved password?", "Clear Passwords", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
				return;

			CapsulePasswordManager.ResetSavedPasswords();
			// Raising the change makes bindings read SavedPasswords again, so a list already shown
			// reflects the reset.
			NotifyPropertyChanged("SavedPasswords");
		}

		private void ButtonShowPasswords_Click(object sender, RoutedEventArgs e)
		{
			// The flag has to be set before the notification, or the getter would still return
			// null. Afterwards the show button is disabled because the list stays visible.
			_showPwds = true;
			NotifyPropertyChanged("SavedPasswords");
			lstPwd.IsEnabled = true;
			btnShowPwd.IsEnabled = false;
		}


		private void OpenRolapLogCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			OpenSQLLog();
		}

		/// <summary>
		/// Collects the server's ROLAP messages into one text, one line per message. A null or
		/// empty list gives a single localized "Empty log." line instead. The text is shown in a
		/// modal window of 700 by 400 with one OK button.
		/// </summary>
		public static void OpenSQLLog()
		{
			try
			{

				var messages = BoardServerInterface.BoardServerInterface.GetROLAPMessages();


				StringBuilder sb = new StringBuilder();

				if ((messages != null)&&( messages.Count > 0 ))
				{
					foreach (string msg in messages)
					{
						sb.AppendLine(msg);
					}

				}
				else
				{
					sb.AppendLine(Localize.Me("Empty log."));
				}



				global::EvvaRex.ShowTextDialog std = new global::EvvaRex.ShowTextDialog(
							Localize.Me("SQL Log"),
							@"pack://application:,,,/TelriVio;component/Images/WorkspaceIcons/32/Database-View.png",
							sb.ToString()
							);

				// The text dialog's own OK button is passed as the window's only button.
				BoardModalWindow bmw = new BoardModalWindow(std, new System.Windows.Controls.Button[] { std.OKButton } );
				bmw.Title = Localize.Me("SQL Log");

				bmw.ShowDialog(700d, 400d, true);


			}
			catch (Exception)
			{
				// Any exception, whether from fetching the messages or from showing the window,
				// ends here with a warning.
				BoardMessageBox.Show("ROLAP log not available.", "ROLAP Log", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		
		private void OpenErrorLogCommandExecuted(object sender, ExecutedRoutedEventArgs e)
		{

			// Opens ErrorLog.txt under the base path through the shell, so the program associated
			// with the file opens it. If the start fails, a warning is shown.
			ProcessStartInfo psi = new ProcessStartInfo();
			psi.FileName = BoardSettings.BasePath + "\\ErrorLog.txt";
			psi.UseShellExecute = true;
			try
			{
				Process.Start(psi);
			}
			catch (Exception)
			{
				BoardMessageBox.Show("Error log file not found.", "Error Log", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}

		}


		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Acts only when an item is selected and that item is not the current culture object.
			// The new culture's name is stored and takes effect at the next start.
			if ((((ComboBox)sender).SelectedItem != null)&&((object)LocalizationManager.CurrentCulture != ((ComboBox)sender).SelectedItem))
			{
				BoardMessageBox.Show("You need to restart Board before the new language will take effect.",
					"Language", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				ClientSettings.Default.Language = ((CultureInfo)((ComboBox)sender).SelectedItem).Name;
			}
		}

		private void ComboBox_Initialized(object sender, EventArgs e)
		{
			((ComboBox)sender).SelectedItem = CultureInfo.GetCultureInfo(ClientSettings.Default.Language);
		}

        public void ClearCacheCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Clears the context cache, then reports it through the workspace notification
			// command.
			BoardContext.Current.ClearCache();
			WorkspaceCommands.ShowNotification.Execute(new Notification("The cache has been cleared."), this);
		}


		public void ClearImageCacheCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Purges the temporary media directory used for images, then shows a notification.
			TempDirectoryUtilites.PurgeDirectory(BoardCapsuleManager.BoardCapsuleManager.TMP_MEDIA_DIRECTORY, 0);
			WorkspaceCommands.ShowNotification.Execute(new Notification("The image cache has been cleared."), this);
		}


		public void ClearSlidingPanelSettingsCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Empties the stored sliding panel layout and flags the context to clear it. The user
			// is then asked to restart because the change is not applied live.
			ClientSettings.Default.SlidingPanelSettings = String.Empty;
			BoardContext.Current.MustClearSLPSettings = true;
			BoardMessageBox.Show("Please restart the Client.", "Restart Client", MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}


		public void ResetQATCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Without a workspace the reset is skipped silently, with no message.
			if (Workspace != null)
			{
				Workspace.ResetQAT();
				BoardMessageBox.Show("The Quick Access Toolbar has been reset.", "QAT Reset", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}

		public void ResetRecentsCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// As with the QAT reset, a null Workspace means nothing is cleared and no message is
			// shown.
			if (Workspace != null)
			{
				Workspace.ClearRecentDocuments();
				BoardMessageBox.Show("The Recent Documents list has been reset.", "Recent Documents", MessageBoxButton.OK, MessageBoxImage.Asterisk);
			}
		}


		public override string ToString()
		{
			// The panel's text form is its localized name.
			return Localize.Me("Default");
		}

	}
}
