using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace BoardSharedStructures
{
    public partial class CoreEntity
    {
        /// <summary>The name of the entity's row format that data views take unless they choose another; null for none.</summary>
        public string DefaultRowFormatter { get; set; }
    }

    public partial class Entity
    {
        public string DefaultRowFormatter
        {
            get { return CoreEntity.DefaultRowFormatter; }
        }
    }

    public partial class DataDictionary
    {
        /// <summary>The names of each entity's row formats, by entity.</summary>
        public BoardUtilities.GenericSerializableHashtable<int, List<string>> EntityRowFormats { get; set; } = new BoardUtilities.GenericSerializableHashtable<int, List<string>>();
    }

    public partial interface IBoardServerService
    {
        /// <summary>The row format of that name of the entity: a format by element.</summary>
        BoardUtilities.GenericSerializableHashtable<int, RowFormat> EntityRowsFormatLoad(string databaseName, int entityIdx, string name);

        /// <summary>Keeps the row format under the name, replacing one of that name; isDefault makes it the entity's default.</summary>
        void EntityRowsFormatSave(string databaseName, int entityIdx, string name, BoardUtilities.GenericSerializableHashtable<int, RowFormat> rowsFormat, bool isDefault);

        void EntityRowsFormatDelete(string databaseName, int entityIdx, string name);
    }
}

namespace BoardUtilities
{
    /// <summary>The borders a cell format can have.</summary>
    public enum CellBorderEum
    {
        NONE,
        ALL,
        TOP,
        LEFT,
        BOTTOM,
        RIGHT,
        TOPANDBOTTOM,
        LEFTANDRIGHT
    }

    /// <summary>What a text box does with a text it may not take.</summary>
    public enum ForbiddenTextAction
    {
        Refuse,
        AskOverwrite
    }

    public static partial class SerializationHelper
    {
        /// <summary>The object (a [Serializable] one) as text, to compare two states of it.</summary>
        public static string SerializeToString(object value)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }

    public static partial class Utils
    {
        /// <summary>Whether the text has a character names of files cannot have; the first such one.</summary>
        public static bool StringContainsInvalidChars(string text, out string invalidChar)
        {
            int index = (text ?? string.Empty).IndexOfAny(Path.GetInvalidFileNameChars());
            invalidChar = index < 0 ? null : text[index].ToString();
            return index >= 0;
        }
    }
}
