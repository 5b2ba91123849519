/*
 * Bundles a DataDictionary and an array of connection entries into one argument object.
 */
using BoardSharedStructures;

namespace EvvaRex.DB_Manager
{
    internal class InitReaderArguments
    {
        public DataDictionary DD;
        public string[] Connections;
    }
}
