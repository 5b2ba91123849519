// Stand-in for the analytics server (see BoardServerInterface.cs): the entities' row formats.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardServerInterface
{
    public partial class ServerDatabase
    {
        /// <summary>The row formats of each entity, by entity and name.</summary>
        [XmlIgnore] public Dictionary<int, Dictionary<string, GenericSerializableHashtable<int, RowFormat>>> RowFormats { get; set; } = new Dictionary<int, Dictionary<string, GenericSerializableHashtable<int, RowFormat>>>();

        /// <summary>The name of each entity's default row format, by entity.</summary>
        [XmlIgnore] public Dictionary<int, string> DefaultRowFormats { get; set; } = new Dictionary<int, string>();

        /// <summary>Adds the entities' row formats and defaults to the database's structure.</summary>
        private void AddRowFormats(DataDictionary dd)
        {
            foreach (var formats in RowFormats)
                dd.EntityRowFormats[formats.Key] = formats.Value.Keys.OrderBy(n => n).ToList();
            foreach (var entity in dd.Entities.Values)
            {
                string name;
                entity.CoreEntity.DefaultRowFormatter = DefaultRowFormats.TryGetValue(entity.Idx, out name) ? name : null;
            }
        }
    }

    public static partial class BoardServerInterface
    {
        public static GenericSerializableHashtable<int, RowFormat> EntityRowsFormatLoad(string databaseName, int entityIdx, string name)
        {
            Dictionary<string, GenericSerializableHashtable<int, RowFormat>> formats;
            GenericSerializableHashtable<int, RowFormat> format;
            if (!Database(databaseName).RowFormats.TryGetValue(entityIdx, out formats) || !formats.TryGetValue(name, out format))
                throw new BoardClientException(string.Format("The row format '{0}' does not exist.", name));
            return Cloner.Clone(format);
        }

        public static void EntityRowsFormatSave(string databaseName, int entityIdx, string name, GenericSerializableHashtable<int, RowFormat> rowsFormat, bool isDefault)
        {
            var database = Database(databaseName);
            if (!database.RowFormats.ContainsKey(entityIdx))
                database.RowFormats[entityIdx] = new Dictionary<string, GenericSerializableHashtable<int, RowFormat>>();
            database.RowFormats[entityIdx][name] = Cloner.Clone(rowsFormat);
            if (isDefault)
                database.DefaultRowFormats[entityIdx] = name;
            DataDictionaryChanged?.Invoke(databaseName);
        }

        public static void EntityRowsFormatDelete(string databaseName, int entityIdx, string name)
        {
            var database = Database(databaseName);
            Dictionary<string, GenericSerializableHashtable<int, RowFormat>> formats;
            if (database.RowFormats.TryGetValue(entityIdx, out formats))
                formats.Remove(name);
            string defaultName;
            if (database.DefaultRowFormats.TryGetValue(entityIdx, out defaultName) && defaultName == name)
                database.DefaultRowFormats.Remove(entityIdx);
            DataDictionaryChanged?.Invoke(databaseName);
        }
    }
}
