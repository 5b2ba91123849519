using System.Collections.Generic;
using System.Linq;

namespace BoardUtilities
{
    public static partial class Utils
    {
        /// <summary>The first of the databases the server lists for the user (it lists only those the user may open); null when there is none.</summary>
        public static string GetFirstPermittedDb(IList<string> databases)
        {
            return databases == null ? null : databases.FirstOrDefault(d => !string.IsNullOrEmpty(d));
        }
    }
}
