using System;
using System.Threading;
using System.Threading.Tasks;
using BoardSharedStructures;

namespace BoardBaseClasses
{
    public partial class BoardContext
    {
        /// <summary>Whether the server applies the folder profiles to the capsule folders, as it said at log-in or was last set.</summary>
        public bool IsSecurityFolderProfileEnabled
        {
            get
            {
                var connection = BoardServerInterface.BoardServerInterface.Connection;
                return connection != null && connection.IsSecurityFolderProfileEnabled;
            }
            set
            {
                var connection = BoardServerInterface.BoardServerInterface.Connection;
                if (connection != null)
                    connection.IsSecurityFolderProfileEnabled = value;
            }
        }

        /// <summary>
        /// Reads a database's structure in the background, so that it is ready when needed. The callbacks
        /// (each optional) get the sender and run on the scheduler given, or else the caller's.
        /// </summary>
        public Task PreloadDataDictionaryAsync(string databaseName, Action<object, DataDictionary> completed, Action<object, Exception> failed, object sender, TaskScheduler scheduler)
        {
            if (scheduler == null)
                scheduler = SynchronizationContext.Current != null ? TaskScheduler.FromCurrentSynchronizationContext() : TaskScheduler.Default;
            return Task.Run(() => GetDataDictionary(databaseName)).ContinueWith(task =>
            {
                if (task.IsFaulted)
                    failed?.Invoke(sender, task.Exception.GetBaseException());
                else
                    completed?.Invoke(sender, task.Result);
            }, scheduler);
        }
    }
}
