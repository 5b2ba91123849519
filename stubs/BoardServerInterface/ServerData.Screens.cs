// Stand-in for the analytics server (see BoardServerInterface.cs): the tiles of the capsules it keeps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace BoardServerInterface
{
    public partial class ServerData
    {
        [XmlElement("CapsuleTile")] public List<ServerCapsuleTile> CapsuleTiles { get; set; } = new List<ServerCapsuleTile>();
    }

    /// <summary>The tile of a capsule of the tree, by the capsule's path.</summary>
    public class ServerCapsuleTile
    {
        [XmlAttribute] public string Path { get; set; }
        [XmlText] public string Content { get; set; }
    }

    public static partial class BoardServerInterface
    {
        /// <summary>The tile kept for the capsule at the path; null when it has none.</summary>
        public static byte[] GetCapsuleTile(string path)
        {
            var tile = Data.CapsuleTiles.FirstOrDefault(t => string.Equals(t.Path, path, StringComparison.OrdinalIgnoreCase));
            return tile == null ? null : Convert.FromBase64String(tile.Content);
        }

        public static void SaveCapsuleTile(string path, byte[] content)
        {
            CapsuleAt(path);
            Data.CapsuleTiles.RemoveAll(t => string.Equals(t.Path, path, StringComparison.OrdinalIgnoreCase));
            Data.CapsuleTiles.Add(new ServerCapsuleTile { Path = path, Content = Convert.ToBase64String(content) });
        }
    }
}
