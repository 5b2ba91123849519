using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using BoardBaseClasses;
using BoardSharedStructures;

namespace BoardClientLibrary
{
    /// <summary>
    /// Reads the connected user's mailbox from the server every PollingDelay minutes while the
    /// connection is open, into BoardContext.Current.AvailableUserMessagesToDisplay.
    /// </summary>
    public class BoardMailboxChecker
    {
        public static BoardMailboxChecker Current { get; } = new BoardMailboxChecker();

        private Timer _timer;
        private int _pollingDelay = 1;

        /// <summary>Minutes between two reads (the debug window restores 1). Setting it (even to the same value) reads at once and restarts the count.</summary>
        public int PollingDelay
        {
            get { return _pollingDelay; }
            set
            {
                _pollingDelay = value;
                if (_timer != null)
                    _timer.Change(TimeSpan.Zero, TimeSpan.FromMinutes(_pollingDelay));
            }
        }

        public void Start()
        {
            Stop();
            _timer = new Timer(state => CheckNow(), null, TimeSpan.Zero, TimeSpan.FromMinutes(_pollingDelay));
        }

        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        /// <summary>Reads the mailbox now; does nothing while disconnected.</summary>
        public void CheckNow()
        {
            if (!BoardServerInterface.BoardServerInterface.IsConnected)
                return;
            var messages = new ObservableCollection<MailboxMessage>(BoardServerInterface.BoardServerInterface.GetMailboxMessages());
            var app = Application.Current;
            if (app == null || app.Dispatcher.CheckAccess())
                BoardContext.Current.AvailableUserMessagesToDisplay = messages;
            else
                app.Dispatcher.BeginInvoke(new Action(() => BoardContext.Current.AvailableUserMessagesToDisplay = messages));
        }
    }
}
