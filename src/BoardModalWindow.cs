using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;

namespace TelriVio
{
    /// <summary>
    /// The dialog window that hosts a screen's content. It closes when one of its closing buttons is
    /// clicked (unless the button's own handler marked the click handled, or the content finds itself
    /// invalid), and then raises WindowClosed with the button that closed it.
    /// </summary>
    public class BoardModalWindow : Window, IDisposable
    {
        private Button _clickedClosingButton;

        public BoardModalWindow(object content, params Button[] closingButtons)
        {
            Content = DialogContent = content;
            ShowInTaskbar = false;
            foreach (var button in closingButtons ?? new Button[0])
                button.Click += ClosingButton_Click;
        }

        public event DialogClosing WindowClosed;

        /// <summary>The content the window was made with; it stays after the window closes.</summary>
        public object DialogContent { get; private set; }

        /// <summary>Closes the window as that closing button would.</summary>
        public void Close(Button closingButton)
        {
            _clickedClosingButton = closingButton;
            Close();
        }

        /// <summary>Closes the window as that closing button would; without validation the content cannot keep it open.</summary>
        public void Close(Button closingButton, bool validate)
        {
            _skipClosingValidation = !validate;
            Close(closingButton);
        }

        private bool _skipClosingValidation;

        private void ClosingButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            var validated = Content as IDialogWithValidation;
            if (validated != null && !validated.IsDialogValid(button, this))
                return;
            _clickedClosingButton = button;
            if (IsLoaded)
                Close();
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            var validated = Content as IDialogWithIsClosingValidation;
            if (validated != null && !_skipClosingValidation && !validated.IsClosingDialogValid(_clickedClosingButton, this))
            {
                _clickedClosingButton = null;
                e.Cancel = true;
            }
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            var content = Content;
            // The content is released so that it can be shown again in another window.
            Content = null;
            WindowClosed?.Invoke(this, new DialogCloseEventArgs(_clickedClosingButton, content));
        }

        /// <summary>Shows the window modally at the given size, centred on the main window, and returns when it closes.</summary>
        public bool? ShowDialog(double width, double height, bool resizable = false)
        {
            Width = width;
            Height = height;
            Prepare(resizable);
            return base.ShowDialog();
        }

        /// <summary>Shows the window modally, sized to its content.</summary>
        public bool? ShowDialog(bool resizable)
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            Prepare(resizable);
            return base.ShowDialog();
        }

        public new bool? ShowDialog()
        {
            return ShowDialog(false);
        }

        /// <summary>
        /// Shows the window at a place on the screen, at the given size or sized to its content; a modal
        /// window returns when it closes, another at once (with null).
        /// </summary>
        public bool? ShowDialog(double width, double height, double left, double top, bool resizable, bool sizeToContent, bool modal)
        {
            Width = width;
            Height = height;
            if (sizeToContent)
                SizeToContent = SizeToContent.WidthAndHeight;
            Prepare(resizable);
            WindowStartupLocation = WindowStartupLocation.Manual;
            Left = left;
            Top = top;
            if (modal)
                return base.ShowDialog();
            Show();
            return null;
        }

        /// <summary>Closes the window on behalf of its content, as if no closing button was clicked.</summary>
        public void Close(object content)
        {
            if (content == Content)
                Close();
        }

        /// <summary>Lets go of the content and of the window's listeners.</summary>
        public void Dispose()
        {
            WindowClosed = null;
            Content = null;
        }

        /// <summary>Whether the title is shown without the application's name.</summary>
        public bool HideApplicationName { get; set; }

        private void Prepare(bool resizable)
        {
            ResizeMode = resizable ? ResizeMode.CanResize : ResizeMode.NoResize;
            if (!HideApplicationName)
                Title = string.IsNullOrEmpty(Title) ? "TelriVio" : Title + " - TelriVio";
            var owner = BoardContext.Current.MainWindow;
            if (owner != null && owner != this && owner.IsVisible)
            {
                Owner = owner;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }

    public delegate void DialogClosing(object sender, DialogCloseEventArgs args);

    public class DialogCloseEventArgs : EventArgs
    {
        public DialogCloseEventArgs(Button clickedClosingButton, object dialogContent)
        {
            ClickedClosingButton = clickedClosingButton;
            DialogContent = dialogContent;
        }

        /// <summary>The closing button that closed the window; null when it was closed another way.</summary>
        public Button ClickedClosingButton { get; private set; }

        public object DialogContent { get; private set; }
    }

    /// <summary>Weak listening to WindowClosed, so a listener can outlive the windows it listens to.</summary>
    public class DialogClosedEventManager : WeakEventManager
    {
        private static DialogClosedEventManager CurrentManager
        {
            get
            {
                var manager = (DialogClosedEventManager)GetCurrentManager(typeof(DialogClosedEventManager));
                if (manager == null)
                {
                    manager = new DialogClosedEventManager();
                    SetCurrentManager(typeof(DialogClosedEventManager), manager);
                }
                return manager;
            }
        }

        public static void AddListener(BoardModalWindow source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedAddListener(source, listener);
        }

        public static void RemoveListener(BoardModalWindow source, IWeakEventListener listener)
        {
            CurrentManager.ProtectedRemoveListener(source, listener);
        }

        protected override void StartListening(object source)
        {
            ((BoardModalWindow)source).WindowClosed += OnWindowClosed;
        }

        protected override void StopListening(object source)
        {
            ((BoardModalWindow)source).WindowClosed -= OnWindowClosed;
        }

        private void OnWindowClosed(object sender, DialogCloseEventArgs e)
        {
            DeliverEvent(sender, e);
        }
    }

    /// <summary>Dialog content that checks itself before a closing button closes it.</summary>
    public interface IDialogWithValidation
    {
        bool IsDialogValid(Button sender, BoardModalWindow win);
    }

    /// <summary>Dialog content that may keep its window open however it is being closed.</summary>
    public interface IDialogWithIsClosingValidation
    {
        bool IsClosingDialogValid(object sender, BoardModalWindow win);
    }
}
