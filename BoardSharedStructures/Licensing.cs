using System.Collections.Generic;

namespace BoardSharedStructures.Licensing
{
    /// <summary>A licence read from a key file: what the key grants, by property.</summary>
    public class ClientLicense
    {
        private readonly Dictionary<string, string> _properties;

        public ClientLicense(Dictionary<string, string> properties)
        {
            _properties = properties;
        }

        public Dictionary<string, string> GetKeyProperties()
        {
            return new Dictionary<string, string>(_properties);
        }
    }
}
