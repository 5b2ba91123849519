/*
 * Keeps an app-wide record of the last federator chosen for each host and database, and provides a
 * base class that ties each federator view model to the MainViewModel whose configuration it
 * reads.
 */
using System;
using BoardSharedStructures;
using BoardSharedStructures.FastTrack;
using TelriVio.FastTrack.ViewModel;
using TelriVio.FastTrack.ViewModelUtils;
using TelriVio.ViewModelUtils;
using System.Collections.Generic;

namespace TelriVio.FastTrack.ViewModelUtils
{
    public static class FederatorUtils
    {
        /// <summary>
        /// Creates the inner dictionary the first time a host is seen, then overwrites any earlier
        /// federator stored for the same host and database.
        /// </summary>
        public static void SetLastFederator(string host, string database, string federator)
        {
            if (!_lastFederatorUsed.ContainsKey(host))
            {
                _lastFederatorUsed.Add(host, new Dictionary<string, string>());
            }
            _lastFederatorUsed[host][database] = federator;
        }

        /// <summary>
        /// Returns null instead of throwing when either the host or the database has never been
        /// recorded.
        /// </summary>
        public static string GetLastFederator(string host, string database)
        {
            if (
                !_lastFederatorUsed.ContainsKey(host)
                ||
                !_lastFederatorUsed[host].ContainsKey(database)
                )
            {
                return null;
            }

            return _lastFederatorUsed[host][database];
        }

        private readonly static Dictionary<string, Dictionary<string, string>> _lastFederatorUsed
            = new Dictionary<string, Dictionary<string, string>>();
    }

    public abstract class FederatorViewModelBase : BoardViewModelBase
    {
        public MainViewModel Main { get; private set; }

        /// <summary>
        /// Read through Main on every access, so it always follows the configuration MainViewModel
        /// currently holds.
        /// </summary>
        protected FastTrackConfiguration Configuration
        {
            get
            {
                return Main.Configuration;
            }
        }

        protected FederatorViewModelBase(MainViewModel main)
        {
            if (main == null)
            {
                throw new ArgumentNullException("main");
            }
            Main = main;
        }
        /// <summary>
        /// Empty by default, so a derived class that needs to react to a database change must
        /// override it.
        /// </summary>
        public virtual void OnDatabaseChanged()
        {
        }
    } 
}
