using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;

namespace BoardClientLibrary
{
    /// <summary>The password rules the client applies before it sends a new password to the server.</summary>
    public class SecurityService : ISecurityService
    {
        /// <summary>A host that signs in through SAML leaves the passwords to its identity provider.</summary>
        public bool ManagePassword
        {
            get
            {
                var host = BoardServerInterface.BoardServerInterface.SelectedHost;
                return host == null || !host.UseSAML;
            }
        }

        public const int MinimumPasswordLength = 8;

        public bool CheckPasswordComplexityAndShowErrorMessage(string password)
        {
            if (password.Length >= MinimumPasswordLength && password.Any(char.IsLetter) && password.Any(char.IsDigit))
                return true;
            ShowError(string.Format("The password must be at least {0} characters long and contain both letters and digits.", MinimumPasswordLength));
            return false;
        }

        /// <summary>Checks against the last passwords of the connected user.</summary>
        public bool IsPasswordInsideLastUsedAndShowErrorMessage(string passwordHash)
        {
            var connection = BoardServerInterface.BoardServerInterface.Connection;
            return IsPasswordInsideLastUsedAndShowErrorMessage(passwordHash, connection == null ? null : connection.LastPasswords);
        }

        public bool IsPasswordInsideLastUsedAndShowErrorMessage(string passwordHash, List<string> lastUsedPasswords)
        {
            if (lastUsedPasswords == null || !lastUsedPasswords.Contains(passwordHash))
                return false;
            ShowError("This password has been used recently: please choose another one.");
            return true;
        }

        /// <summary>Tells the user why the password is refused.</summary>
        protected virtual void ShowError(string text)
        {
            ServiceLocator.MessageBoxService.Show(text);
        }
    }
}
