using System.Linq;

namespace BoardCapsuleManager
{
    /// <summary>What part of a database a DB Manager lock is taken for.</summary>
    public enum DbManagerLockType
    {
        /// <summary>The database as a whole.</summary>
        Whatever
    }
}

namespace BoardClientLibrary
{
    public partial class LockManager
    {
        private static string DbManagerKey(string databaseName, BoardCapsuleManager.DbManagerLockType lockType, int objectIdx)
        {
            return string.Format("DbManager:{0}:{1}:{2}", databaseName, lockType, objectIdx);
        }

        /// <summary>
        /// Takes a DB Manager lock; the server is asked for the database the first time this client locks it. False
        /// when the server refuses (another user manages the database). Each successful call needs its RemoveDbManager.
        /// </summary>
        public bool AddDbManager(string databaseName, BoardCapsuleManager.DbManagerLockType lockType, int objectIdx)
        {
            lock (_heldLocks)
            {
                string prefix = string.Format("DbManager:{0}:", databaseName);
                if (!_heldLocks.Any(l => l.StartsWith(prefix)) && !BoardServerInterface.BoardServerInterface.DbManagerLock(databaseName, true))
                    return false;
                _heldLocks.Add(DbManagerKey(databaseName, lockType, objectIdx));
                return true;
            }
        }

        /// <summary>Releases a lock AddDbManager took; the server's lock goes with the last one on the database.</summary>
        public void RemoveDbManager(string databaseName, BoardCapsuleManager.DbManagerLockType lockType, int objectIdx)
        {
            lock (_heldLocks)
            {
                if (!_heldLocks.Remove(DbManagerKey(databaseName, lockType, objectIdx)))
                    return;
                string prefix = string.Format("DbManager:{0}:", databaseName);
                if (!_heldLocks.Any(l => l.StartsWith(prefix)) && BoardServerInterface.BoardServerInterface.IsConnected)
                    BoardServerInterface.BoardServerInterface.DbManagerLock(databaseName, false);
            }
        }
    }
}
