/*
 * Drives the crawler search bar: it tracks the chosen database and the filter text, runs the
 * server search on a background worker and broadcasts the results over the default messenger.
 * Choosing a new database clears old results, loads its data dictionary and re-runs the search
 * with the current filter. A server connection resets the filter and asks listeners to clear.
 * Cleanup removes the messenger registrations made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BoardBaseClasses;
using BoardGoal;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using TelriVio.ViewModelUtils;
using BoardUtilities;
using BoardUtilities.Globalization;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using ViewModelUtils;

namespace TelriVio.Crawler
{
    public class CrawlerViewModel : BoardViewModelBase
    {
        private string _itemsFilter;
        public RelayCommand ClearFilterCommand { get; private set; }

        public RelayCommand SearchCommand { get; private set; }

        public RelayCommand RefreshAvailableDatabasesCommand { get; private set; }

        public CrawlerViewModel()
        {
            // Clearing sends an empty result list for the current database rather than a clear
            // message; the command is enabled only while the filter has text.
            ClearFilterCommand = new RelayCommand(() =>
            {
                ItemsFilter = null;
                Messenger.Default.Send(new CrawlerResultsMessage(Database, new List<ICrawlerResult>()));
            }, () => !string.IsNullOrEmpty(ItemsFilter));

            SearchCommand = new RelayCommand(ExecuteSearch);

            // Raising the change makes bound views re-read AvailableDatabases, which queries the
            // server again on each read.
            RefreshAvailableDatabasesCommand = new RelayCommand(() => RaisePropertyChanged("AvailableDatabases"));

            Messenger.Default.Register<DatabaseChangedMessage>(this, m =>
            {
                Database = m.Database;
            });

            Messenger.Default.Register<ServerConnectedMessage>(this, p =>
            {
                ItemsFilter = null;
                RaisePropertyChanged("AvailableDatabases");
                Messenger.Default.Send(new ClearCrawlerResultsMessage());
            });
        }

        public override void Cleanup()
        {
            base.Cleanup();
            Messenger.Default.Unregister<DatabaseChangedMessage>(this);
            Messenger.Default.Unregister<ServerConnectedMessage>(this);
        }

        public List<string> AvailableDatabases
        {
            get
            {
                var availableDbs = new List<string>();
                try
                {
                    // Any error from the server call is swallowed, so the list is empty when
                    // disconnected or when the call fails.
                    availableDbs = BoardContext.Current.IsConnected ? ServiceLocator.BoardServerService.CrawlerGetDbList() : new List<string>();
                }
                catch (Exception)
                {
                }

                return availableDbs;
            }
        }

        private string _database;
        public string Database
        {
            get
            {
                return _database;
            }

            set
            {
                // A null value leaves the database unchanged and, unlike other values, raises no
                // change notification.
                if (value == null)
                    return;

                // Only an available database that differs from the current one triggers the
                // reload; other values just raise the notification and keep the old database.
                if (_database != value && BoardContext.Current.AvailableDatabases.Contains(value))
                {
                    _database = value;
                    Messenger.Default.Send(new ClearCrawlerResultsMessage());
                    BoardContext.Current.GetDataDictionary(value);
                    RaisePropertyChanged("AvailableDatabases");
                    ExecuteSearch();
                }
                RaisePropertyChanged("Database");
            }
        }

        public string ItemsFilter
        {
            get { return _itemsFilter; }
            set
            {
                _itemsFilter = value;
                RaisePropertyChanged("ItemsFilter");
            }
        }

        void ExecuteSearch()
        {
            // The worker returns null when there is no filter, which the result handler turns into
            // a clear message; on error, results are cleared and the message is shown.
            ServiceLocator.BackgroundWorkerService.Execute<object, Dictionary<CrawlerSourceEnum, List<TypedPair<Guid, CrawlerResult>>>>(null,
                args => ItemsFilter != null ? ServiceLocator.BoardServerService.CrawlerFind(Database, ItemsFilter) : null,
                res =>
                {
                    if (res != null)
                    {
                        Messenger.Default.Send(new CrawlerResultsMessage(Database,
                            res.Select(x => x.Value).SelectMany(x => x.Select(y =>
                            {
                                // The server keys each result by a Guid, which is copied into the
                                // result's ID before the lists from all sources are flattened into
                                // one.
                                y.Second.ID = y.First;
                                return y.Second;
                            })).OfType<ICrawlerResult>().ToList()));
                    }
                    else
                    {
                        Messenger.Default.Send(new ClearCrawlerResultsMessage());
                    }
                },
                ex =>
                {
                    Messenger.Default.Send(new ClearCrawlerResultsMessage());
                    ServiceLocator.MessageBoxService.Show(ex.Message, string.Empty, System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Exclamation);
                });
        }
    }
}
