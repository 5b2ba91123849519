using System;

namespace TelriVio
{
    /// <summary>The start page asks to open the capsule at the path of the server's tree.</summary>
    public delegate void CapsuleOpenRequestedDelegate(string path);

    /// <summary>A database of a capsule to be named otherwise.</summary>
    public class RenameDatabaseName
    {
        public Guid Id { get; } = Guid.NewGuid();

        public string OldDbName { get; set; }

        public string NewDbName { get; set; }
    }
}

namespace ViewModelUtils
{
    /// <summary>A message that view models send each other through the messenger.</summary>
    public abstract class Message : GalaSoft.MvvmLight.Messaging.MessageBase
    {
    }
}

namespace Developer
{
}

namespace BoardSharedStructures.Globalization
{
}
