/*
 * Removes screens from a capsule and reads and writes capsule tiles. DeleteScreen passes screen
 * templates (ScreenType.Masks) to DeleteScreenTemplate; other screens have their Guid dropped from
 * the capsule's four screen collections, and the site map is then searched recursively for nodes
 * with that Guid's ID. A tile is serialized with BinaryFormatter and stored either through the
 * server interface or in a file beside the capsule, its path with ".tile" appended.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardCapsuleManager
{
    public static partial class CapsuleManager
    {
        /// <summary>Takes a screen (or a screen template, or a room) out of the capsule and its site map.</summary>
        public static void DeleteScreen(Capsule capsule, Guid screenGuid, ScreenType type)
        {
            // A null capsule leaves nothing to remove, so the call does nothing.
            if (capsule == null)
                return;
            // Templates go through DeleteScreenTemplate, which also unlinks and redraws the
            // screens that followed them.
            if (type == ScreenType.Masks)
            {
                DeleteScreenTemplate(capsule, screenGuid);
                return;
            }
            capsule.ScreenList.Remove(screenGuid);
            capsule.Screens.Remove(screenGuid);
            capsule.TemplatesMapping.Remove(screenGuid);
            capsule.NotYetSavedScreens.Remove(screenGuid);
            // Site map node IDs hold the Guid as a string, so the match is made on
            // screenGuid.ToString().
            RemoveNodes(capsule.SiteMapDefinition.Root, screenGuid.ToString());
        }

        private static void RemoveNodes(SiteMapFolder folder, string id)
        {
            // ToList copies the children, so a matching node can be removed from folder.Folders
            // without breaking the loop over it.
            foreach (var container in folder.Folders.ToList())
            {
                // Folders are only searched into and never removed, even when their ID matches.
                if (container is SiteMapFolder)
                    RemoveNodes((SiteMapFolder)container, id);
                else if (container.ID == id)
                    folder.Folders.Remove(container);
            }
        }

        /// <summary>The tile of the capsule at the path (beside its file, or on the server); null when it has none.</summary>
        public static CapsuleTileProperties GetCapsuleTileProperties(LocationEnum location, string path)
        {
            // A remote tile comes from the server; a local one is read only when the tile file
            // exists, otherwise data stays null.
            byte[] data = location == LocationEnum.Remote ? BoardServerInterface.BoardServerInterface.GetCapsuleTile(path)
                : File.Exists(TileFile(path)) ? File.ReadAllBytes(TileFile(path)) : null;
            if (data == null)
                return null;
            using (var stream = new MemoryStream(data))
                return (CapsuleTileProperties)new BinaryFormatter().Deserialize(stream);
        }

        public static void SaveCapsuleTileProperties(LocationEnum location, string path, CapsuleTileProperties properties)
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                // The bytes are produced once in memory and then go unchanged to either the server
                // or the file.
                new BinaryFormatter().Serialize(stream, properties);
                data = stream.ToArray();
            }
            if (location == LocationEnum.Remote)
                BoardServerInterface.BoardServerInterface.SaveCapsuleTile(path, data);
            else
                File.WriteAllBytes(TileFile(path), data);
        }

        private static string TileFile(string path)
        {
            // "Sales\Budget.cpsx" gives "Sales\Budget.cpsx.tile".
            return path + ".tile";
        }
    }
}
