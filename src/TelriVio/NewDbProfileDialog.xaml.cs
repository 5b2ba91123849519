namespace TelriVio
{
	using System.Windows;
	using System.Windows.Controls;
	using System.Collections.Generic;
	using BoardSharedStructures.Security;
	using BoardUtilities;

	/// <summary>
	/// New database profile
	///	</summary>
	public partial class NewDbProfileDialog : UserControl
	{
		public Button OkButton
		{
			get { return this.ButtonOk; }
		}

		public Button CancelButton
		{
			get { return this.ButtonCancel; }
		}
		#region Public Members

		public List<string> AvailableDatabases
		{
			get { return this._availableDatabases; }
			set { this._availableDatabases = value; }
		}
		List<string> _availableDatabases;

		/// <summary>
		/// Dependency Property for Database (the already existing database name)
		/// </summary>
		public static DependencyProperty DbProperty =
			DependencyProperty.Register("Db", typeof(string),
			 typeof(NewDbProfileDialog));
		/// <summary>
		/// Gets or sets the name of the database.
		/// </summary>
		/// <value>Value is stored in Db Dependency Property</value>
		public string Db
		{
			get { return (string)this.GetValue(NewDbProfileDialog.DbProperty); }
			set { this.SetValue(NewDbProfileDialog.DbProperty, value); }
		}

		/// <summary>
		/// Dependency Property for Database ProfileName
		/// </summary>
		public static DependencyProperty DbProfileProperty =
			DependencyProperty.Register("DbProfile", typeof(string),
			 typeof(NewDbProfileDialog));
		/// <summary>
		/// Gets or sets the name of the profile to connect with.
		/// </summary>
		/// <value>Value is stored in DbProfile Dependency Property</value>
		public string DbProfile
		{
			get { return (string)this.GetValue(NewDbProfileDialog.DbProfileProperty); }
			set { this.SetValue(NewDbProfileDialog.DbProfileProperty, value); }
		}
		#endregion Public Members



		#region Constructors

		/// <summary>
		/// Initializes a new instance of the NewDbProfileDialog class.
		/// </summary>
		public NewDbProfileDialog(BoardSecurityProfile profile, TypedPair<string, string> selectedItem)
		{
			// A null selectedItem means a new mapping: only databases the profile does not yet map
			// are offered.
			if (selectedItem == null)
			{
				// New profile
				this.AvailableDatabases = new List<string>();
				foreach (string database in BoardBaseClasses.BoardContext.Current.AvailableDatabases)
				{
					if (!profile.DatabaseProfiles.ContainsKey(database))
						this.AvailableDatabases.Add(database);
				}
			}
			else
			{
				// Editing profile
				this.AvailableDatabases = new List<string>();
				this.AvailableDatabases.Add(selectedItem.First);
				this.Db = selectedItem.First;
				this.DbProfile = selectedItem.Second;
			}

			this.Initialized += new System.EventHandler(NewDbProfileDialog_Initialized);

			this.InitializeComponent();
		}
		#endregion



		#region Event Handlers

		private void NewDbProfileDialog_Initialized(object sender, System.EventArgs e)
		{
			this.cmbDb.Focus();
		}

		/// <summary>
		/// A database typed into the combo box text is accepted when nothing is selected. Both
		/// checks run, so two messages can show.
		/// </summary>
		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(this.Db))
			{
				if (!string.IsNullOrEmpty(this.cmbDb.Text))
				{
					this.Db = this.cmbDb.Text;
				}
				else
				{
					BoardMessageBox.Show("Please select a database.");
					e.Handled = true;
				}
			}

			// Any failure sets e.Handled, which keeps the dialog open.
			if (string.IsNullOrEmpty(this.DbProfile))
			{
				BoardMessageBox.Show("Please enter a profile.");
				e.Handled = true;
			}
		}
		#endregion
	}
}
