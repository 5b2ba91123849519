/*
 * Plain holder for lists of users, capsules and batch files, all public fields.
 */
using BoardSharedStructures;
using System.Collections.Generic;

namespace EvvaRex.BoardProcedures
{
    sealed class ServerData
    {
        public List<string> Users;
        public List<string> Capsules;
        public List<DataReaderFile> BatchFiles;
    }
}
