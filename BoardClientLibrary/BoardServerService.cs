using BoardSharedStructures;

namespace BoardClientLibrary
{
    /// <summary>The client's server calls, as the service locator hands them to lower libraries.</summary>
    public class BoardServerService : IBoardServerService
    {
        public Element GetElementByIdx(string databaseName, int entityIdx, int elementIdx)
        {
            return BoardServerInterface.BoardServerInterface.GetElementByIdx(databaseName, entityIdx, elementIdx);
        }
    }
}
