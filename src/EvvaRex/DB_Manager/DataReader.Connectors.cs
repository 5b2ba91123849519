using System.Collections.Generic;
using BoardSharedStructures;
using BoardSharedStructures.DBManagement;
using Server = BoardServerInterface.BoardServerInterface;

namespace EvvaRex.DB_Manager
{
    public partial class DataReader
    {
        public List<DB_Group> GetConnectorGroups()
        {
            return ToGroups(ConnectorList.TempConnectorGroups);
        }

        /// <summary>Edits a connector protocol (a text protocol read from the rows of a connector query); index 0 is a new one.</summary>
        public void EditConnectorProtocol(int idx)
        {
            var protocol = idx == 0 ? new AsciiDataReadProtocol() : Server.DataReader_GetAsciiProtocol(CurrentDatabase, idx);
            var reader = new ConnectorReader(protocol, CurrentDatabase, GetConnectorGroups(), ForbiddenNames(_protocols.ConnectorProtocols, idx));
            ShowReader(reader, reader.CancelButton, "Connector Data Reader");
        }

        public void GoConnectorProtocolClick(AsciiDataReadProtocol protocol)
        {
            RunProtocol(protocol);
        }
    }
}
