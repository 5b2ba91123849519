/*
 * Password prompt whose comment, password, save flag and has-password flag are dependency
 * properties a host can bind. The password reaches Password only when OK is clicked or SetPassword
 * is called, and the OK and Cancel buttons are exposed for the host to handle.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for AskPasswordDialog.xaml
    /// Yet another password dlg :).
    /// </summary>
    public partial class AskPasswordDialog : UserControl
    {
        /// <summary>
        /// Registered without metadata, so the defaults are null for the string properties and
        /// false for the bool properties.
        /// </summary>
        public static DependencyProperty CommentProperty = DependencyProperty.Register("Comment", typeof(string), typeof(AskPasswordDialog));
        public static DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(AskPasswordDialog));
        public static DependencyProperty SaveProperty = DependencyProperty.Register("Save", typeof(bool), typeof(AskPasswordDialog));
        public static DependencyProperty HasPasswordProperty = DependencyProperty.Register("HasPassword", typeof(bool), typeof(AskPasswordDialog));

        /// <summary>
        /// Initializes a new instance of the <see cref="AskPasswordDialog"/> class.
        /// </summary>
        public AskPasswordDialog()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets a value indicating whether result.
        /// </summary>
        public bool Result
        {
            // Plain auto-property rather than a dependency property, so bindings see no change;
            // only the OK handler sets it to true.
            get;
            set;
        }

        /// <summary>
        /// The comment.
        /// </summary>
        public string Comment
        {
            get
            {
                return (string)GetValue(CommentProperty);
            }
            
            set
            {
                SetValue(CommentProperty, value);
            }
        }

        /// <summary>
        /// The password.
        /// </summary>
        public string Password
        {
            get
            {
                return (string)GetValue(PasswordProperty);
            }

            set
            {
                SetValue(PasswordProperty, value);
            }
        }

        /// <summary>
        /// The has password.
        /// </summary>
        public bool HasPassword
        {
            get
            {
                return (bool)GetValue(HasPasswordProperty);
            }

            set
            {
                SetValue(HasPasswordProperty, value);
            }
        }

        /// <summary>
        /// The save property.
        /// </summary>
        public bool Save
        {
            get
            {
                return (bool)GetValue(SaveProperty);
            }

            set
            {
                SetValue(SaveProperty, value);
            }
        }

        /// <summary>
        /// Exposes the named XAML button so code outside the control can attach its own handlers to
        /// it.
        /// </summary>
        public System.Windows.Controls.Button OkButton
        {
            get { return ButtonOk; }
        }

        public System.Windows.Controls.Button CancelButton
        {
            get { return ButtonCancel; }
        }

        /// <summary>
        /// Handles visibility workaround for embedded controls (disappearing contents issue).
        /// </summary>
        private void PasswordTextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is Visibility && ((Visibility)e.NewValue) == Visibility.Visible)
            {
                ((PasswordBox)sender).Visibility = Visibility.Visible;
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            this.Result = true;
            // WPF's PasswordBox.Password is not a dependency property and cannot be bound, so the
            // typed text is copied into Password here instead.
            Password = PasswordTextBox.Password;
        }

        /// <summary>
        /// Writes both the Password property and the PasswordBox, since neither updates the other
        /// by binding; use this to prefill the box rather than setting Password alone.
        /// </summary>
        public void SetPassword(string pwd)
        {
            Password = pwd;
            PasswordTextBox.Password = pwd;
        }

    }
}
