/*
 * Tracks whether a named table is used on one query view model's SQL canvas, kept in sync over the
 * messenger: it applies SQLCanvasTableStatusChangedMessage whose view model id and table name
 * match, and broadcasts one whenever IsUsed actually changes.
 */
using System;
using BoardClientLibrary;
using BoardSharedStructures;
using TelriVio.FastTrack.ViewModelUtils;
using TelriVio.ViewModelUtils;
using GalaSoft.MvvmLight.Messaging;

namespace TelriVio.FastTrack.ViewModel
{
    public class WrapperTable : BoardViewModelBase
    {
        readonly Guid _queryViewModelId;


        bool _isUsed;

        public WrapperTable(Guid queryViewModelId)
        {
            _queryViewModelId = queryViewModelId;

            Messenger.Default.Register<SQLCanvasTableStatusChangedMessage>
                (this, m =>
                       {
                           if (_queryViewModelId == m.ViewModelId && m.Table == Name)
                           {
                               IsUsed = m.Added;
                           }

                       }
                       );
        }

        public String Name { get; set; }

        public bool IsUsed
        {
            get
            {
                return _isUsed;
            }

            set
            {
                // Comparing before assigning stops an echo: a wrapper receiving a matching
                // broadcast finds the value already equal and sends nothing more.
                bool oldVal = (_isUsed != value);
                _isUsed = value;
                RaisePropertyChanged("IsUsed");

                if (oldVal)
                {
                    Messenger.Default.Send(new SQLCanvasTableStatusChangedMessage(_queryViewModelId, Name, value));
                }
            }
        }
    }
}
