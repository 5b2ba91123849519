using System;
using System.Xml.Serialization;
using BoardUtilities;

namespace BoardSharedStructures
{
    /// <summary>The client's own settings, kept for the user between runs.</summary>
    public class ClientSettings : BoardSettings<ClientSettings>
    {
        private static ClientSettings _default;

        public static ClientSettings Default
        {
            get { return _default ?? (_default = Load()); }
        }

        public HostDescription[] Hosts { get; set; } =
        {
            new HostDescription { Title = "localhost", Host = "localhost", IsDefault = true }
        };

        public string LastHost { get; set; }

        public string UpdaterHostTitle { get; set; }

        public bool AskExitConfirmation { get; set; } = true;

        /// <summary>Set from the server's answer at each connection, so it is not kept.</summary>
        [XmlIgnore]
        public TimeSpan OperationTimeout { get; set; }
    }
}
