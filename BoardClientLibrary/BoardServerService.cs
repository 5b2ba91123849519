using System.Linq;
using BoardSharedStructures;

namespace BoardClientLibrary
{
    /// <summary>The server calls lower libraries make, passed on to the server interface.</summary>
    public partial class BoardServerService : IBoardServerService
    {
        public Element GetElementByIdx(string databaseName, int entityIdx, int elementIdx)
        {
            return BoardServerInterface.BoardServerInterface.GetElementByIdx(databaseName, entityIdx, elementIdx);
        }
    }
}
