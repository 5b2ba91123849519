/*
 * Each shorter overload fills in the defaults and forwards to the full Show, so localization and
 * thread handling stay in one place.
 */
using System;
using System.Windows;
using BoardUtilities.Globalization;

namespace BoardUtilities
{
    /// <summary>
    /// The client's message box, owned by the main window and shown on its thread. The text and caption
    /// are localized unless the caller says they already are.
    /// </summary>
    public static class BoardMessageBox
    {
        public static MessageBoxResult Show(string text, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.None, bool localize = true)
        {
            if (localize)
            {
                text = Localize.Me(text);
                caption = Localize.Me(caption);
            }
            var app = Application.Current;
            // Without a running WPF application there is no dispatcher or main window, so the box
            // is shown at once on the calling thread, with no owner.
            if (app == null)
                return MessageBox.Show(text, caption ?? string.Empty, button, image);
            // Invoke blocks until the user answers, so the result can be returned from any thread;
            // the main window owns the box only while it is visible, otherwise the box is shown
            // without an owner.
            return app.Dispatcher.Invoke(new Func<MessageBoxResult>(() =>
                app.MainWindow != null && app.MainWindow.IsVisible
                    ? MessageBox.Show(app.MainWindow, text, caption ?? string.Empty, button, image)
                    : MessageBox.Show(text, caption ?? string.Empty, button, image)));
        }

        public static MessageBoxResult Show(string text, bool localize)
        {
            return Show(text, string.Empty, MessageBoxButton.OK, MessageBoxImage.None, localize);
        }

        public static MessageBoxResult Show(string text, string caption, bool localize)
        {
            return Show(text, caption, MessageBoxButton.OK, MessageBoxImage.None, localize);
        }

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, bool localize)
        {
            return Show(text, caption, button, MessageBoxImage.None, localize);
        }
    }
}
