// Stand-in for the analytics server (see BoardServerInterface.cs): the expressions saved from layouts.
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures;

namespace BoardServerInterface
{
    public partial class ServerCube
    {
        /// <summary>For an expression saved from a layout: the algorithm it computes; null for a stored cube.</summary>
        [XmlAttribute] public string Expression { get; set; }
    }

    public partial class ServerDatabase
    {
        /// <summary>Marks the dictionary's expression cubes.</summary>
        private void AddLayoutStructures(DataDictionary dd)
        {
            foreach (var cube in Cubes.Where(c => c.Expression != null))
                dd.GetCube(cube.Idx).IsExpression = true;
        }
    }
}
