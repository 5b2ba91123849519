using System.Collections.Generic;
using System.Linq;
using BoardSharedStructures;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace Procedures.Action
{
    /// <summary>
    /// Reads an OLAP cube of a connection into the database: the dimensions included become entities (with the levels
    /// chosen), its measures cubes; the forced base entities structure the cubes, the forced measures are read too.
    /// </summary>
    public class MdxAction : ServerAction
    {
        public string ConnectionName { get; set; }
        public string CubeName { get; set; }
        /// <summary>Whether the connection is to SAP Business Warehouse (else to MS Analysis Services).</summary>
        public bool IsBW { get; set; }
        /// <summary>The dimensions included, each with the hierarchies (levels) chosen.</summary>
        public Dictionary<string, List<string>> IncludedEntities { get; set; } = new Dictionary<string, List<string>>();
        public List<StringWrapper> ForcedBaseEntities { get; set; } = new List<StringWrapper>();
        public List<StringWrapper> ForcedMeasures { get; set; } = new List<StringWrapper>();

        public void NotifyForcedBaseEntities()
        {
            NotifyPropertyChanged("ForcedBaseEntities");
        }

        /// <summary>Runs the federator of the server on the step's cube; its report goes to the procedure's log.</summary>
        protected override void Run(ProcedureContext context)
        {
            context.Log.Add(BoardServerInterface.BoardServerInterface.RunFederator(DatabaseName, ConnectionName, CubeName, IncludedEntities.Keys.ToList(),
                ForcedBaseEntities.Select(f => f.String).ToList(), ForcedMeasures.Select(f => f.String).ToList()));
        }
    }
}
