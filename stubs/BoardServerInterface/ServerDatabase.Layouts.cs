// Stand-in for the analytics server (see BoardServerInterface.cs): the expressions saved from layouts.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures;

namespace BoardServerInterface
{
    public partial class ServerData
    {
        [XmlElement("Expression")] public List<ServerExpression> Expressions { get; set; } = new List<ServerExpression>();
    }

    /// <summary>An algorithm block saved from a layout: a cube of its database, computed rather than stored.</summary>
    public class ServerExpression
    {
        [XmlAttribute] public string Database { get; set; }
        [XmlAttribute] public int Idx { get; set; }
        [XmlAttribute] public string Name { get; set; }
        /// <summary>The entity indexes the expression is computed by, separated by spaces.</summary>
        [XmlAttribute] public string Structure { get; set; }
        [XmlAttribute] public string Algorithm { get; set; }
    }

    public partial class ServerDatabase
    {
        /// <summary>Adds the database's expressions to its cubes.</summary>
        private void AddLayoutStructures(DataDictionary dd)
        {
            foreach (var expression in BoardServerInterface.Data.Expressions.Where(e => e.Database == Name))
                dd.Cubes.Add(new Cube { Idx = expression.Idx, Name = expression.Name, Description = expression.Name, Structure = expression.Structure.Split(' ').Select(int.Parse).ToList(), IsExpression = true });
        }
    }
}
