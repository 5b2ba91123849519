// Stand-in for the analytics server (see BoardServerInterface.cs): the FastTracks it keeps, and the
// descriptions a FastTrack gives the members of a database.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures;
using BoardSharedStructures.FastTrack;
using ValetSharedStructures;

namespace BoardServerInterface
{
    public partial class ServerData
    {
        [XmlElement("FastTrack")] public List<ServerFastTrack> FastTracks { get; set; } = new List<ServerFastTrack>();
    }

    public class ServerFastTrack
    {
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Database { get; set; }
        public FastTrackConfiguration Configuration { get; set; }
    }

    public partial class ServerDatabase
    {
        /// <summary>Gives the members of the entity of that name the descriptions the source has for their codes.</summary>
        public void SetDescriptions(ValetBlendEntity source)
        {
            var entity = Entities.First(e => string.Equals(e.Name, source.Name, StringComparison.OrdinalIgnoreCase));
            var descriptions = source.Elements.GroupBy(e => e.Code).ToDictionary(g => g.Key, g => g.Last().Description);
            string description;
            foreach (var element in Elements.Where(e => e.Entity == entity.Idx))
                if (descriptions.TryGetValue(element.Code, out description))
                    element.Description = description;
        }
    }
}
