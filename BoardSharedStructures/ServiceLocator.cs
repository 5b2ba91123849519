using System.Collections.Generic;
using System.Windows;

namespace BoardSharedStructures
{
    /// <summary>
    /// The services that lower libraries call and the application registers at its start.
    /// </summary>
    public static partial class ServiceLocator
    {
        public static IMessageBoxService MessageBoxService { get; set; }
        public static ISecurityService SecurityService { get; set; }
    }

    public interface IMessageBoxService
    {
        MessageBoxResult Show(string text, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None, bool localize = true);

        MessageBoxResult Show(string text, bool localize);
    }

    public interface ISecurityService
    {
        /// <summary>Shows why the password is too weak; false when it is.</summary>
        bool CheckPasswordComplexityAndShowErrorMessage(string password);

        /// <summary>Whether the hash is one of the current user's last passwords; shows a message when it is.</summary>
        bool IsPasswordInsideLastUsedAndShowErrorMessage(string passwordHash);

        bool IsPasswordInsideLastUsedAndShowErrorMessage(string passwordHash, List<string> lastUsedPasswords);

        /// <summary>Whether the server keeps the users' passwords (rather than an identity provider).</summary>
        bool ManagePassword { get; }
    }
}
