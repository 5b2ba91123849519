/*
 * Builds XML descriptions of a database's entities and cubes, or of a capsule's screens and their
 * layouts, and saves each as a file in a folder. Both public methods build an XElement tree and
 * hand it to Write, which makes the folder, derives the file name and returns the saved path.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardClientLibrary
{
    /// <summary>Writes the metadata of a database (its entities and cubes) or of a capsule (its screens and layouts) as XML files in a folder.</summary>
    public static class MetaDataExtractor
    {
        /// <summary>Writes "&lt;database&gt; metadata.xml" and gives its path.</summary>
        public static string WriteDatabase(string folder, DataDictionary dd)
        {
            // Entities are ordered by index; Parents joins the names of the entities in
            // MoreAggregate with commas, and null names or descriptions become empty attributes.
            var entities = dd.Entities.Values.OrderBy(e => e.Idx).Select(e => new XElement("Entity",
                new XAttribute("Idx", e.Idx), new XAttribute("Name", e.CoreEntity.Name ?? ""), new XAttribute("Description", e.Description ?? ""),
                new XAttribute("Members", e.CoreEntity.ItemNumber), new XAttribute("MaxMembers", e.CoreEntity.MaxItemNumber),
                new XAttribute("Parents", string.Join(",", e.MoreAggregate.Select(i => dd.GetEntity(i).CoreEntity.Name)))));
            // Cubes keep the dictionary's order; Entities joins the names of the cube's structure
            // entities.
            var cubes = dd.Cubes.Select(c => new XElement("Cube", new XAttribute("Idx", c.Idx), new XAttribute("Name", c.Name ?? ""),
                new XAttribute("Description", c.Description ?? ""), new XAttribute("Entities", string.Join(",", c.Structure.Select(i => dd.GetEntity(i).CoreEntity.Name)))));
            return Write(folder, dd.DatabaseName, new XElement("Database", new XAttribute("Name", dd.DatabaseName), entities, cubes));
        }

        /// <summary>Writes "&lt;name&gt; metadata.xml" with the capsule's screens and their layouts (a screen not open is drawn from the controls it keeps), and gives its path.</summary>
        public static string WriteCapsule(string folder, string name, Capsule capsule)
        {
            // A screen with neither a designer nor stored controls gives no layouts; any other
            // screen is opened through the capsule manager, and only its controls that carry a
            // layout are listed.
            var screens = capsule.Screens.Values.Select(s => new XElement("Screen", new XAttribute("Name", s.ScreenName ?? ""), new XAttribute("Database", s.DefaultDatabase ?? ""),
                (s.PageDesigner == null && s.ControlsXaml.Count == 0 ? Enumerable.Empty<IBoardToolboxControl>() : BoardCapsuleManager.CapsuleManager.OpenScreen(capsule, s.Guid).PageDesigner.AllChildren).OfType<IBoardToolboxControlWithLayout>().Where(c => c.Layout != null).Select(c => c.Layout.CoreLayout)
                    .Select(l => new XElement("Layout", new XAttribute("Database", l.DatabaseName ?? ""), new XAttribute("Title", l.Title ?? ""),
                        new XAttribute("Rows", string.Join(",", l.ByRowIdx)), new XAttribute("Columns", string.Join(",", l.ByColIdx)),
                        new XAttribute("Cubes", string.Join(",", l.Blocks.Values.OfType<InfocubeBlock>().Where(b => b.Cube != null).Select(b => b.Cube.Name)))))));
            return Write(folder, name, new XElement("Capsule", new XAttribute("Name", name), screens));
        }

        private static string Write(string folder, string name, XElement root)
        {
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(folder);
            // Each character invalid in file names is replaced by an underscore, so "Sales/Q1"
            // gives "Sales_Q1 metadata.xml".
            string path = Path.Combine(folder, string.Join("_", name.Split(Path.GetInvalidFileNameChars())) + " metadata.xml");
            // An existing file with this name is overwritten.
            new XDocument(root).Save(path);
            return path;
        }
    }
}
