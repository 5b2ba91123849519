namespace TelriVio
{
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// New BoardUser
	///	</summary>
	public partial class NewBoardUserDialog : UserControl
	{
		#region Public Members
		/// <summary>
		/// Dependency Property for Username
		/// </summary>
		public static DependencyProperty UsernameProperty =
			DependencyProperty.Register("Username", typeof(string),
			 typeof(NewBoardUserDialog));

		/// <summary>
		/// Gets or sets name of the User.
		/// </summary>
		/// <value>Value is stored in Username Dependency Property</value>
		public string Username
		{
			get { return (string)this.GetValue(NewBoardUserDialog.UsernameProperty); }
			set { this.SetValue(NewBoardUserDialog.UsernameProperty, value); }
		}


		/// <summary>
		/// Password text on the editor
		/// </summary>
		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}


		/// <summary>
		/// The value from the radio button
		/// </summary>
		public bool ProvidesPassword
		{
			get { return _providesPassword; }
			set { _providesPassword = value; }
		}

		/// <summary>
		/// Dependency Property for Enabling user
		/// </summary>
		public static DependencyProperty IsUserEnabledProperty =
			DependencyProperty.Register("IsUserEnabled", typeof(bool),
			 typeof(NewBoardUserDialog), new PropertyMetadata(true));

		/// <summary>
		/// Gets or sets to enable the user.
		/// </summary>
		/// <value>Value is stored in IsUserEnabled Dependency Property</value>
		public bool IsUserEnabled
		{
			get { return (bool)this.GetValue(NewBoardUserDialog.IsUserEnabledProperty); }
			set { this.SetValue(NewBoardUserDialog.IsUserEnabledProperty, value); }
		}

		/// <summary>
		/// Visibility of the password fields
		/// </summary>
		public Visibility ManagePasswordVisibility
		{
			get
			{
				// The password choice is hidden entirely when the security service does not manage
				// passwords.
				if (!BoardSharedStructures.ServiceLocator.SecurityService.ManagePassword)
					return Visibility.Collapsed;
				else
					return Visibility.Visible;
			}
		}
		#endregion Public Members
		/// <summary>
		/// Update the password of the current user at the next login when this dialog is opened from
		/// the login dialog.
		/// </summary>
		public bool ForceOnFirstLogin
		{
			// Defaults to true.
			get { return _forceOnFirstLogin; }
			set { _forceOnFirstLogin = value; }
		}
		bool _forceOnFirstLogin = true;

		public Button OkButton
		{
			get { return ButtonOk; }
		}

		public Button CancelButton
		{
			get { return ButtonCancel; }
		}

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the NewBoardUserDialog class.
		/// </summary>
		public NewBoardUserDialog()
		{
			// The Initialized handler is attached before InitializeComponent so it runs when
			// initialization finishes.
			this.Initialized += new System.EventHandler(NewBoardUserDialog_Initialized);

			this.InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the NewBoardUserDialog class.
		/// </summary>
		/// <param name="username">Name of the User</param>
		public NewBoardUserDialog(string username, bool providesPassword)
		{
			// This constructor does not attach the focus handler. The username is shown but the
			// user starts disabled.
			this.InitializeComponent();

			this.IsUserEnabled = false;
			this.Username = username;
			this.ProvidesPassword = providesPassword;
			// Both radio buttons are set explicitly so exactly one is checked from the start.
			this.RadioProvidesPassword.IsChecked = providesPassword;
			this.RadioNoPassword.IsChecked = !providesPassword;
		}
		#endregion



		#region Event Handlers

		private void NewBoardUserDialog_Initialized(object sender, System.EventArgs e)
		{
			this.txtUsername.Focus();
		}

		/// <summary>
		/// Setting e.Handled stops the Click from reaching the host's handler, which keeps the
		/// dialog open on invalid input.
		/// </summary>
		private void ButtonOk_Click(object sender, RoutedEventArgs e)
		{
			// The trim is written back so the host sees the trimmed name. A name made only of
			// spaces counts as empty.
			if (this.Username != null)
				this.Username = this.Username.Trim();

			if (string.IsNullOrEmpty(this.Username))
			{
				BoardUtilities.BoardMessageBox.Show("Please enter a username.", "Invalid Username", MessageBoxButton.OK, MessageBoxImage.Warning);
				e.Handled = true;
				return;
			}

			// ProvidesPassword is read from the radio button, not the bound field.
			this.ProvidesPassword = this.RadioProvidesPassword.IsChecked == true;
			if (this.ProvidesPassword)
			{
				if (string.IsNullOrEmpty(this.PasswordTextBox.Password))
				{
					BoardUtilities.BoardMessageBox.Show("Please enter a password.", "Invalid Password", MessageBoxButton.OK, MessageBoxImage.Warning);
					e.Handled = true;
					return;
				}

				if (this.PasswordTextBox.Password != this.PwdConfirmTextBox.Password)
				{
						BoardUtilities.BoardMessageBox.Show("The passwords you entered do not match.", "Invalid Password",
						MessageBoxButton.OK, MessageBoxImage.Warning);
					e.Handled = true;
					return;
				}

				// The complexity check shows its own message, so none is shown here.
				if (!BoardSharedStructures.ServiceLocator.SecurityService.CheckPasswordComplexityAndShowErrorMessage(this.PasswordTextBox.Password))
				{
					e.Handled = true;
					return;
				}
				// Only the hash is kept in Password; it stays unchanged when no password is
				// provided.
				this.Password = BoardSharedStructures.Security.BoardAuthenticationObject.ComputePasswordHash(this.PasswordTextBox.Password);
			}
		}

		/// <summary>
		/// Clicking anywhere in the password area, including disabled boxes, switches to the
		/// password option. The transparent background lets empty space receive the click.
		/// </summary>
		private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (this.RadioProvidesPassword.IsChecked != true)
			{
				this.RadioProvidesPassword.IsChecked = true;
			}
		}

		private void PasswordTextBox_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Focus moves only when the box becomes enabled, which happens when the password
			// option is checked.
			if ((bool)e.OldValue == false && (bool)e.NewValue == true)
			{
				((PasswordBox)sender).Focus();
			}
		}
		#endregion

		#region Private Members
		private string _password;
		private bool _providesPassword;
		#endregion

		private void RadioProvidesPassword_GotFocus(object sender, RoutedEventArgs e)
		{
			// GotFocus bubbles, so this checks that the radio button itself raised it.
			if (e.Source == this.RadioProvidesPassword)
			{
				this.PasswordTextBox.Focus();
			}
		}
	}
}
