/*
 * Shows a modal password dialog and returns the entered password with its save flag, or null when
 * the dialog closes by any button but OK; the shorter overloads pass null title, comment and
 * password.
 */
using BoardSharedStructures;
using BoardUtilities;
using System.Windows;
using System.Windows.Controls;

namespace TelriVio
{
    public class Utilities
    {
		public static PasswordAnswer AskPassword()
		{
			return AskPassword(null, null, true);
		}

		public static PasswordAnswer AskPassword(string title, string comment, bool hasPassword)
		{
			return AskPassword(title, comment, hasPassword, null);
		}

		public static PasswordAnswer AskPassword(string title, string comment, bool hasPassword, string providedPassword)
		{
			bool hasCanceled = false;
			bool save = false;
			string pass = null;
			AskPasswordDialog pwdDialog = new AskPasswordDialog() { Comment = comment, HasPassword = hasPassword };
			// A provided password is prefilled and Save is ticked.
			if (!string.IsNullOrEmpty(providedPassword)) {
				pwdDialog.SetPassword(providedPassword);
				pwdDialog.Save = true;
			}
			BoardModalWindow modalWindow = new BoardModalWindow(pwdDialog, pwdDialog.OkButton, pwdDialog.CancelButton);
			// Only with no title and a password expected is the default title used; otherwise the
			// given title, even null, stands.
			modalWindow.Title = string.IsNullOrEmpty(title) && hasPassword ? "Password Required" : title;
			modalWindow.WindowClosed += (sender, args) =>
				{
					if (args.ClickedClosingButton != ((AskPasswordDialog)(args.DialogContent)).OkButton)
					{
						hasCanceled = true;
						return;
					}

					save = ((AskPasswordDialog)(args.DialogContent)).Save;
					pass = ((AskPasswordDialog)(args.DialogContent)).Password;
				};
			modalWindow.ShowDialog();
			if (hasCanceled) return null;

			return new PasswordAnswer(pass, save);
		}
	}
}
