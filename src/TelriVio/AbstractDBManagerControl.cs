/*
 * Base for database manager panels. The constructor applies the shared style, then calls the
 * virtual InitializeButtons and GetFooterButtons, which run before any derived constructor body,
 * and places the footer buttons. LaunchBackgroundWorker disables the GUI, runs the work and, on
 * completion, either clears m_FaultedState and re-enables the GUI, or cleans up, marks the fault
 * and hands off to the failure delegate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BoardSilverlightSharedStructures;

namespace TelriVio
{
    public abstract class AbstractDBManagerControl : BoardBaseClasses.BoardBindableUserControl
    {
        /// <summary>
        /// True after a failed load or background job, false after a successful one; derived
        /// classes update it too.
        /// </summary>
        protected bool m_FaultedState;

        private readonly Footer m_Footer = new Footer();

        public Footer FooterControl { get { return m_Footer; } }

        public AbstractDBManagerControl()
        {
            InitializeButtons();
            Resources.MergedDictionaries.Add(Application.LoadComponent(new Uri(@"/TelriVio;component/DBManagerBaseWindow/DBManagerWindowStyle.xaml", UriKind.Relative)) as ResourceDictionary);
            Style = (Style)FindResource(typeof(AbstractDBManagerControl));
            // Footer buttons are fixed once, at construction.
            m_Footer.AddButtons(GetFooterButtons());
        }

        protected abstract void InitializeButtons();

        public abstract Button[] GetFooterButtons();

        public abstract Button[] GetClosingButtons();

        public void LaunchBackgroundWorker<Input, Output>(BoardDoWorkEventHandler<Input, Output> doWorkDelegate, RunWorkerCompletedDelegate<Output> runWorkerCompletedDelegate, RunWorkerFailedDelegate<Output> failedDelegate = null)
        {
            // Queued through the Dispatcher rather than called directly.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, (DispatcherOperationCallback)delegate { DisableGUI(); return null; }, null);

            var worker = new BoardBackgroundWorker<Input, Output>();
            worker.DoWork += doWorkDelegate;
            worker.RunWorkerCompleted += (o, workEvents) =>
            {
                // On success the result callback runs first, then EnableGUI is queued.
                if (workEvents.Error == null)
                {
                    m_FaultedState = false;
                    if (runWorkerCompletedDelegate != null)
                    {
                        runWorkerCompletedDelegate(workEvents.Result);
                    }
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (DispatcherOperationCallback)delegate { EnableGUI(); return null; }, null);
                }
                else
                {
                    // The error path never re-enables the GUI; it stays disabled unless
                    // failedDelegate or later code enables it.
                    CleanUpOnError();
                    m_FaultedState = true;
                    if (failedDelegate == null)
                    {
                        // Without a failure delegate the error is rethrown from inside the
                        // completion handler.
                        throw workEvents.Error;
                    }
                    else
                    {
                        // The delegate receives the Result, not the exception.
                        failedDelegate(workEvents.Result);
                    }
                }
            };

            // A worker failure takes the same route as a completion carrying an error.
            worker.RunWorkerFailed += (o, workEvents) =>
            {
                CleanUpOnError();
                m_FaultedState = true;
                if (failedDelegate == null)
                {
                    throw workEvents.Error;
                }
                else
                {
                    failedDelegate(workEvents.Result);
                }
            };
            worker.RunWorkerAsync();
        }

        protected virtual void CleanUpOnError()
        {
        }

        protected virtual void DisableGUI()
        {
            Cursor = Cursors.Wait;
            IsEnabled = false;
        }

        protected virtual void EnableGUI()
        {
            Cursor = null;
            IsEnabled = true;
        }
    }
}
