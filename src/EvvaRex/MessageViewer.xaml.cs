using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives;
using BoardBaseClasses;
using BoardClientLibrary;
using BoardServerInterface;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace EvvaRex
{
    /// <summary>
    ///   Interaction logic for MessageViewer.xaml
    /// </summary>
    public partial class MessageViewer
    {
        /// <summary>
        /// current selected Message
        /// </summary>
        private MailboxMessage m_CurrentMessage;

        public MailboxMessage CurrentMessage
        {
            get
            {
                return m_CurrentMessage;
            }

            set
            {
                m_CurrentMessage = value;
                NotifyPropertyChanged("CurrentMessage");
            }
        }

        /// <summary>
        ///   Initializes a new instance of the <see cref="MessageViewer" /> class.
        /// </summary>
        public MessageViewer()
        {
            this.InitializeComponent();
            // Subscribes to a context that outlives this view, which therefore stays referenced as
            // long as that context does.
            BoardContext.Current.PropertyChanged +=
                this.ConnectedHostPropertyChanged;
        }

        /// <summary>
        /// Handles the PropertyChanged event of the ConnectedHost control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ConnectedHostPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ConnectedHost")
            {
                // A change of host ends the shown message, as it belongs to the old server.
                this.CurrentMessage = null;
            }
        }

        /// <summary>
        /// Find a a message that contains FindBox.Text
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void Find(object sender, KeyEventArgs e)
        {
            // Assumes the source holds MailboxMessage items; the cast fails if it is null or of
            // another type.
            var ItemsSource = (System.Collections.Generic.IEnumerable<MailboxMessage>)this._MailListView.ItemsSource;
            // The search is case-sensitive and goes to the first match; an empty FindBox matches
            // every message, so it jumps to the first.
            var i = ItemsSource.FirstOrDefault(c => c.Message.Contains(this.FindBox.Text));
            if (i!= null)
            {
                this._MailListView.ScrollIntoView(i);
            }
        }

        /// <summary>
        /// Prepares Details Display for the Message.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void ReadMessageClick(object sender, MouseButtonEventArgs args)
        {
            if (sender != null && sender is System.Windows.Controls.TextBlock)
            {
                var item = (System.Windows.Controls.TextBlock)sender;
                if (item.Tag is MailboxMessage)
                {
                    this.CurrentMessage = (MailboxMessage)item.Tag;
                    // Marked handled so that the preview mouse-down does not go on to change the
                    // list selection.
                    args.Handled = true;
                }
            }
        }

        /// <summary>
        /// Determines what happens if the execute Button of an Instruction Message is Clicked
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void ExecuteMessageClick(object sender, MouseButtonEventArgs args)
        {
            if (sender != null && sender is ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives.ButtonBase)
            {
                var item = (ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives.ButtonBase)sender;
                if (item.Tag is MailboxMessage)
                {
                    try
                    {
                        MessaggeHelper.ExecuteMessage((MailboxMessage)item.Tag);
                    }
                    catch (BoardClientException ex)
                    {
                        BoardMessageBox.Show(ex.Message, Localize.Me("Procedure Error"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation, false);
                    }
                    args.Handled = true;
                }
            }
        }

        /// <summary>
        /// Determines what happen if the delete button of a message is clicked
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void RemoveMessageClick(object sender, MouseButtonEventArgs args)
        {
            if (sender != null && sender is ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives.ButtonBase)
            {
                var item = (ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives.ButtonBase)sender;
                if (item.Tag is MailboxMessage)
                {
                    var message = (MailboxMessage)item.Tag;
                    this.RemoveMessage(message);
                    args.Handled = true;
                }
            }
        }

        private void RemoveMessage(MailboxMessage message)
        {
            //handle checkpointed/frozen procedures
            var workerInitialize = new BoardSilverlightSharedStructures.BoardBackgroundWorker<MailboxMessage, object>();
            // The server calls run on a background worker to keep the UI thread free.
            workerInitialize.DoWork += (sender1, e1) =>
            {
                // Procedure messages also have server state that is dealt with before the message
                // itself is removed.
                if (e1.Argument is CheckpointedProcedureMessage)
                {
                    BoardServerInterface.BoardServerInterface.GetCheckpointProcedure(((AbstractProcedureMessage)e1.Argument).ContextID);
                }
                else if (e1.Argument is FrozenProcedureMessage)
                {
                    BoardServerInterface.BoardServerInterface.DeleteFrozenProcedure(((AbstractProcedureMessage)e1.Argument).ContextID);
                }

                // The mailbox entry is deleted for every kind of message, after any procedure
                // step.
                MessaggeHelper.DeleteMessage(e1.Argument.Guid);
            };

            workerInitialize.RunWorkerCompleted += (param0, param1) =>
                {
                    this.CurrentMessage = null;
                    // Setting the delay to its own value presumably restarts polling so the list
                    // refreshes without the removed message.
                    BoardMailboxChecker.Current.PollingDelay = BoardMailboxChecker.Current.PollingDelay;
                };

            // Failures are ignored: the message stays in the list and CurrentMessage is kept.
            workerInitialize.RunWorkerFailed += (param0, param1) =>
                {
                };

            // Returns at once; the message disappears only when the mailbox is next polled.
            workerInitialize.RunWorkerAsync(message);
            
        }

        /// <summary>
        /// Resent to the listview source changed event..
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Data.DataTransferEventArgs"/> instance containing the event data.</param>
        private void _MailListView_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            //set curr mesage to null if it was removed
            if (!BoardContext.Current.AvailableUserMessagesToDisplay.Contains(this.CurrentMessage))
            {
                // Also runs when CurrentMessage is null, which just sets it to null again.
                this.CurrentMessage = null;
            }
        }

        /// <summary>
        /// Removes all messages.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
        private void RemoveAllMessagesClick(object sender, MouseButtonEventArgs e)
        {
            // One worker starts per deletable message, all running in parallel; the list is only
            // read here, never changed.
            foreach (var message in BoardContext.Current.AvailableUserMessagesToDisplay)
            {
                if (message.CanBeDeleted)
                {
                    this.RemoveMessage(message);
                }
            }
        }
    }
}
