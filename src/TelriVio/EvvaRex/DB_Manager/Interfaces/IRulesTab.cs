using System.Collections.Generic;
using BoardSharedStructures.DBManagement;

namespace TelriVio.EvvaRex.DB_Manager.Interfaces
{
    /// <summary>The rules tab of the DB Manager: it reads a database's rules and gives their groups.</summary>
    public interface IRulesTab
    {
        void GetRules(string DBName);
        List<DB_Group> GetRulesGroups();
    }
}
