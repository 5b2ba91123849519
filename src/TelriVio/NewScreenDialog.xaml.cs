using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;
using BoardSilverlightSharedStructures;
using System.Linq;

namespace TelriVio
{
	/// <summary>
	/// Simple user control to use when adding a new screen.  Screen name gets validated.
	/// </summary>
	public partial class NewScreenDialog : BoardBindableUserControl
	{
		#region properties

		/// <summary>
		/// DependencyProperty for the ScreenName of the current screen.
		/// </summary>
		public static DependencyProperty ScreenNameProperty = DependencyProperty.Register("ScreenName", typeof(string), typeof(NewScreenDialog));
		/// <summary>
		/// DependencyProperty for the DefaultDatabase of the current screen.
		/// </summary>
		public static DependencyProperty DefaultDatabaseProperty = DependencyProperty.Register("DefaultDatabase", typeof(string), typeof(NewScreenDialog));
		/// <summary>
		/// DependencyProperty for the Mask of the current screent.  If Guid.Empty, the new screen won't be based on a mask.
		/// </summary>
		public static DependencyProperty MaskProperty = DependencyProperty.Register("Mask", typeof(Guid), typeof(NewScreenDialog));

		/// <summary>
		/// Gets and sets the ScreenName property.
		/// </summary>
		public string ScreenName
		{
			// The "as" cast returns null rather than throwing if the property has not been set.
			get { return GetValue(ScreenNameProperty) as string; }
			set { SetValue(ScreenNameProperty, value); }
		}

		/// <summary>
		/// Gets and sets the DefaultDatabase property.
		/// </summary>
		public string DefaultDatabase
		{
			get { return GetValue(DefaultDatabaseProperty) as string; }
			set { SetValue(DefaultDatabaseProperty, value); }
		}

		/// <summary>
		/// Gets and sets the Mask property.
		/// </summary>
		public Guid Mask
		{
			get { return (Guid)GetValue(MaskProperty); }
			set { SetValue(MaskProperty, value); }
		}

		/// <summary>
		/// A List of all masks in the current capsule.
		/// </summary>
		public List<MaskListItem> MaskList
		{
			get
			{
				List<MaskListItem> lst = new List<MaskListItem>();
				// A Guid.Empty entry comes first so the user can choose no mask, matching the Mask
				// meaning of Guid.Empty.
				lst.Add(new MaskListItem { ID = Guid.Empty, Name = "" }); // Empty item to be able to select no mask

				// Needs an open capsule: this getter is built again on every read and dereferences
				// CurrentCapsule without a null check.
				foreach(TypedPair<Guid, string> tp in BoardContext.Current.CurrentCapsule.ScreenTemplateList.DataValuesSerialize)
				{
					lst.Add(new MaskListItem { ID = tp.First, Name = tp.Second });
				}
				return lst;
			}
		}

		/// <summary>
		/// Gets the ok button for this usercontrol.
		/// </summary>
		public Button OkButton
		{
			get { return ButtonOk; }
		}

		/// <summary>
		/// Gets the cancel button for this usercontrol.
		/// </summary>
		public Button CancelButton
		{
			get { return ButtonCancel; }
		}

		/// <summary>
		/// Set to true only if dialog was closed by Button_Ok and data entered was valid
		/// </summary>
		public bool IsOk
		{
			get { return isOk; }
			private set { isOk = value; }
		}
		private bool isOk = false;


		#endregion

		#region  constructors
		/// Constructs a new NewScreenDialog.
		public NewScreenDialog()
		{
			if(BoardContext.Current.CurrentCapsule != null)
			{
				// The proposed name is built from the names already in the capsule; without a
				// capsule a fixed localized "Screen 1" is used.
				ScreenName = BoardContext.Current.CurrentCapsule.GetFreshScreenName(BoardContext.Current.CurrentCapsule.ScreenList.Values.Cast<string>().ToList(), Localize.Me("Screen"));
			}
			else
			{
				ScreenName = Localize.Me("Screen") + " 1";
			}


			if(BoardContext.Current.CurrentCapsule != null)
			{
				Mask = BoardContext.Current.CurrentCapsule.LastMaskSelected;
			}

			// get the last database
			string lastDatabase = ClientSettings.Default.GetLastDatabase(BoardContext.Current.ConnectedHost);
			// The last database for this host is used only if the server still lists it; otherwise
			// the first available one, and with none the property stays null.
			if(!string.IsNullOrEmpty(lastDatabase) && 
				BoardContext.Current.AvailableDatabases.Contains(lastDatabase))
			{
				DefaultDatabase = lastDatabase;
			}
			else
			{
				if(BoardContext.Current.AvailableDatabases.Count > 0)
				{
					DefaultDatabase = BoardContext.Current.AvailableDatabases[0];
				}
			}

			// The defaults are set before InitializeComponent so the bound controls show them when
			// first loaded.
			this.InitializeComponent();
		}

		#endregion

		#region event handlers

		/// <summary>
		/// Sets the AskAgain check box from the client settings.
		/// </summary>
		/// <param name="e">Parameters describing the event.</param>
		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			// The check box means "don't ask again", so it is the inverse of
			// AskNewScreenConfirmation.
			if (ClientSettings.Default.AskNewScreenConfirmation)
			{
				this.AskAgain.IsChecked = false;
			}
			else
			{
				this.AskAgain.IsChecked = true;
			}
		}

		private void DontShowAgain_Checked(object sender, RoutedEventArgs e)
		{
			// Also wired for unchecking; IsChecked.Value throws if the box is ever in the
			// indeterminate state.
			if (this.AskAgain.IsChecked.Value)
			{
				ClientSettings.Default.AskNewScreenConfirmation = false;
			}
			else
			{
				ClientSettings.Default.AskNewScreenConfirmation = true;
			}
		}

		/// <summary>
		/// Event handler for the OK button.  If input data is valid, dialog gets closed with DialogResult equal to true.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			if(ScreenNameTextBox.GetBindingExpression(TextBox.TextProperty).HasError)
			{
				BoardUtilities.BoardMessageBox.Show(ScreenNameTextBox.GetBindingExpression(TextBox.TextProperty).ValidationError.ErrorContent.ToString(), false);
				e.Handled = true;
				return;
			}

			if(BoardContext.Current.CurrentCapsule != null)
			{
				foreach(string name in BoardContext.Current.CurrentCapsule.ScreenList.Values)
				{
					// The duplicate check ignores case, so "Sales" and "sales" clash.
					if(name.ToLower().Equals(ScreenName.ToLower()))
					{
						BoardUtilities.BoardMessageBox.Show("A screen with this name already exists in this capsule.");
						e.Handled = true;
						return;
					}
				}
			}

			// save last mask
			if(BoardContext.Current.CurrentCapsule != null)
			{
				BoardContext.Current.CurrentCapsule.LastMaskSelected = Mask;
			}
			// Settings are saved only after every check has passed, so a rejected OK leaves the
			// last mask and database unchanged.
			ClientSettings.Default.SetLastDatabase(DefaultDatabase, BoardContext.Current.ConnectedHost);
			ClientSettings.Default.Save(true);

			// IsOk is set only on this path, so callers can tell a valid OK from a cancel or a
			// failed validation.
			isOk = true;
		}
		#endregion
	}

	#region validation rules

	/// <summary>
	///  ValidationRule for a valid screen name.
	/// </summary>
	public class ScreenNameValidationRule : ValidationRule
	{
		string _errorMessage;

		/// <summary>
		/// Gets or sets the ErrorMessage property.
		/// </summary>
		public string ErrorMessage
		{
			get { return _errorMessage; }
			set { _errorMessage = value; }
		}

		/// <summary>
		/// Validates whether the input string is a valid screen name.  A valid screen name cannot start with a space or a period or contain invalid file characters.
		/// </summary>
		/// <param name="value">Always a string</param>
		/// <param name="cultureInfo">The assembly's culture information.</param>
		/// <returns>Validation result</returns>
		public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
		{
			ValidationResult result = new ValidationResult(true, null);

			if(value == null)
			{
				ErrorMessage = Localize.Me("Please enter a name for the screen.");
				return new ValidationResult(false, ErrorMessage);
			}

			string screenName = (string)value;

			if(screenName.Length == 0)
			{
				ErrorMessage = Localize.Me("Please enter a name for the screen.");
				result = new ValidationResult(false, ErrorMessage);
			}
			else if(screenName.StartsWith(" ") || screenName.StartsWith("."))
			{
				ErrorMessage = Localize.Me("Screen name cannot start with a space or a period.");
				result = new ValidationResult(false, ErrorMessage);
			}
			else
			{
				// checking for invalid characters
				foreach(char c in System.IO.Path.GetInvalidFileNameChars())
				{
					if(screenName.Contains(c.ToString()))
					{
						ErrorMessage = Localize.Me("Screen name contains invalid characters.");
						result = new ValidationResult(false, ErrorMessage);
						break;
					}
				}
			}

			return result;
		}
	}

	#endregion

	/// <summary>
	/// Simple class for mask selection
	/// </summary>
	public class MaskListItem
	{
		/// <summary>
		/// Gets and sets the ID property.
		/// </summary>
		public Guid ID
		{
			get;
			set;
		}

		/// <summary>
		/// Gets and sets the Name property.
		/// </summary>
		public string Name
		{
			get;
			set;
		}
	}
}
