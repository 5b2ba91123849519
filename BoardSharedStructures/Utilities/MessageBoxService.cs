/*
 * Implements IMessageBoxService by passing each call with its arguments unchanged to
 * BoardMessageBox.Show, so code using the interface gets the client's message box.
 */
using System.Windows;
using BoardUtilities;

namespace BoardSharedStructures
{
    /// <summary>The message box service the application registers: the client's own message box.</summary>
    public class MessageBoxService : IMessageBoxService
    {
        public MessageBoxResult Show(string text, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None, bool localize = true)
        {
            return BoardMessageBox.Show(text, caption, button, image, localize);
        }

        public MessageBoxResult Show(string text, bool localize)
        {
            return BoardMessageBox.Show(text, localize);
        }
    }
}
