using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BoardSharedStructures;

namespace BoardSharedStructures
{
    /// <summary>The layout of a data flow step: its blocks, the block the expression writes (TargetLetter) and the expression over the block letters.</summary>
    [Serializable]
    public class DataFlowLayout : DataViewLayout
    {
        public DataFlowLayout() { }

        public DataFlowLayout(string databaseName) : base(databaseName) { }

        public override bool IsDataFlowLayout { get { return true; } }

        /// <summary>The algorithm, e.g. "b*1.1" or "a+b".</summary>
        public string Expression { get; set; }

        /// <summary>The letter of the cube block the results are written into.</summary>
        public string TargetLetter { get; set; }

        /// <summary>The cube block of that letter; null when there is none.</summary>
        public InfocubeBlock GetBlockBasedOnLetter(string letter)
        {
            return CoreLayout.Blocks.Values.OfType<InfocubeBlock>().FirstOrDefault(b => b.Letter == letter);
        }
    }

    public static class LayoutUtils
    {
        /// <summary>
        /// Renames the block letters of an algorithm after a block moved (the two letters swap) or was removed
        /// (the first letter's block is gone: the letters after it move back one).
        /// </summary>
        public static string ReplaceAlgorithmVariables(string firstLetter, string secondLetter, string algorithm, bool moved)
        {
            if (string.IsNullOrEmpty(algorithm))
                return algorithm;
            int removed = PositionOf(firstLetter);
            return Regex.Replace(algorithm, @"\b[a-z]{1,2}\b", m =>
            {
                if (moved)
                    return m.Value == firstLetter ? secondLetter : m.Value == secondLetter ? firstLetter : m.Value;
                int position = PositionOf(m.Value);
                return position > removed ? Block.LetterOf(position - 1) : m.Value;
            });
        }

        private static int PositionOf(string letter)
        {
            return letter.Length == 1 ? letter[0] - 'a' : (letter[0] - 'a' + 1) * 26 + letter[1] - 'a';
        }
    }
}

namespace BoardUtilities
{
    public static partial class Utils
    {
        /// <summary>The blocks of the layout an algorithm names by their letters, in the order it names them.</summary>
        public static List<Block> GetBlocksFromAlgorithm(Layout layout, string algorithm)
        {
            var blocks = layout.CoreLayout.Blocks.Values.ToDictionary(b => b.Letter);
            return Regex.Matches(algorithm ?? string.Empty, @"\b[a-z]{1,2}\b").Cast<Match>().Where(m => blocks.ContainsKey(m.Value)).Select(m => blocks[m.Value]).ToList();
        }

        /// <summary>The value of an algorithm when each block letter stands for the value given for it (null: not a letter); null when it cannot be computed.</summary>
        public static double? EvaluateAlgorithm(string algorithm, Func<string, double?> valueOf)
        {
            var formula = Regex.Replace(algorithm, @"\b[a-z]{1,2}\b(?!\()", m =>
            {
                var value = valueOf(m.Value);
                return value.HasValue ? "(" + value.Value.ToString("0.###############", CultureInfo.InvariantCulture) + ")" : m.Value;
            });
            var sheet = new FormulaSheet();
            sheet.Reset(1, 1);
            sheet.SetText("=" + formula, 0, 0);
            var result = sheet.GetValue(0, 0);
            return result is double && !double.IsNaN((double)result) && !double.IsInfinity((double)result) ? (double)result : (double?)null;
        }
    }

    public static partial class SerializationHelper
    {
        /// <summary>A procedure as the capsule or the server keeps it.</summary>
        public static string SerializeProcedureToString(Procedures.Procedure procedure)
        {
            return procedure == null ? null : ServiceLocator.ProcedureSerializer.Serialize(procedure);
        }

        public static Procedures.Procedure DeserializeProcedureFromString(string serializedProcedure)
        {
            return (Procedures.Procedure)ServiceLocator.ProcedureSerializer.Deserialize(serializedProcedure);
        }
    }
}

namespace BoardSharedStructures
{
    public static partial class ServiceLocator
    {
        public static IProcedureSerializer ProcedureSerializer { get; set; }
    }

    /// <summary>Writes and reads procedures as text (the client library knows the kinds of their steps).</summary>
    public interface IProcedureSerializer
    {
        string Serialize(object procedure);

        object Deserialize(string serializedProcedure);
    }

    public partial class ClientSettings
    {
        /// <summary>Whether the procedure steps show their workflow details (F8 in the step configuration).</summary>
        public bool ShowWorkflow { get; set; }

        /// <summary>Whether the layout windows show the layouts' scripts.</summary>
        public bool ShowLayoutScript { get; set; }
    }

    /// <summary>The errors the server reports by code.</summary>
    public enum BoardErrorCodes
    {
        DB_ACCESS_DENIED,
        DatabasePermissionDenied = DB_ACCESS_DENIED
    }

    public static class BoardExceptionDescription
    {
        public static string GetErrorDescription(BoardErrorCodes code)
        {
            switch (code)
            {
                case BoardErrorCodes.DB_ACCESS_DENIED:
                    return "Your profile does not allow you to change this database.";
                default:
                    return code.ToString();
            }
        }
    }

    /// <summary>The user's security profile does not allow the operation.</summary>
    [Serializable]
    public class BoardSecurityException : BoardClientException
    {
        public BoardSecurityException(string message) : base(message) { }
    }
}

namespace BoardSharedStructures
{
    public abstract partial class Block
    {
        /// <summary>The block as the data flows name it: its letter and its label, e.g. "b: Revenue".</summary>
        public string DataFlowLabel
        {
            get { return Letter + ": " + Label; }
        }
    }

    /// <summary>Where an entity of a layout is: on the rows, on the columns, or on a page (one member chosen).</summary>
    public enum EntityGroup
    {
        Row,
        Column,
        Page
    }

    /// <summary>An entity on a page of a layout: the layout shows only its current member.</summary>
    [Serializable]
    public class LayoutEntityByPage
    {
        public int EntityIdx { get; set; }

        public EntityGroup Group { get; set; } = EntityGroup.Page;

        public int CurrentElementIdx { get; set; }

        public string CurrentElementDescription { get; set; }

        /// <summary>Whether the page was set by a drill (rather than by the layout's design).</summary>
        public bool IsDrillBy { get; set; }
    }

    public partial class CoreLayout
    {
        [System.Runtime.Serialization.OptionalField]
        private List<LayoutEntityByPage> _entitiesByPage = new List<LayoutEntityByPage>();

        /// <summary>The entities on the pages of the layout.</summary>
        public List<LayoutEntityByPage> EntitiesByPage
        {
            get { return _entitiesByPage ?? (_entitiesByPage = new List<LayoutEntityByPage>()); }
        }
    }

    public static class DataViewLayoutExtensions
    {
        /// <summary>A copy of the layout that shows every block (a block of a data view is never hidden in this client, so every block of the copy shows).</summary>
        public static DataViewLayout GetLayoutWithAllBlocksVisible(this DataViewLayout layout, bool copy)
        {
            return copy ? new DataViewLayout { CoreLayout = BoardUtilities.Cloner.Clone(layout.CoreLayout) } : layout;
        }
    }
}

namespace BoardSilverlightSharedStructures
{
    public static class IDataDictionaryUtils
    {
        /// <summary>The cubes stored by the entity or by an entity it aggregates into.</summary>
        public static List<Cube> GetRelatedCubes(Entity entity, DataDictionary dataDictionary)
        {
            return entity.GetRelatedCubes(dataDictionary);
        }
    }
}

namespace BoardUtilities
{
    /// <summary>Repairs the text of a damaged procedure (or other serialized object).</summary>
    public static class XAMLFixer
    {
        /// <summary>
        /// Reads the text with the deserializer; each time it fails at an element, that element goes (a step of the
        /// procedure, when it is inside one) and the reading starts again. Throws when the text is not XML or nothing
        /// more can go.
        /// </summary>
        public static object Repair(string text, Func<string, object> deserializer)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return deserializer(text);
                }
                catch (Exception caught) when (attempt < 100)
                {
                    // A deserializer that reads through reflection wraps the reader's error.
                    var ex = caught;
                    while (ex is System.Reflection.TargetInvocationException)
                        ex = ex.InnerException;
                    if (!(ex is System.Runtime.Serialization.SerializationException || ex is System.Xml.XmlException || ex is InvalidCastException))
                        throw;
                    var match = Regex.Match(ex.Message, @"line (\d+),? position (\d+)", RegexOptions.IgnoreCase);
                    if (!match.Success)
                        throw;
                    var document = System.Xml.Linq.XDocument.Parse(text, System.Xml.Linq.LoadOptions.SetLineInfo);
                    int line = int.Parse(match.Groups[1].Value), position = int.Parse(match.Groups[2].Value);
                    var failed = document.Descendants().LastOrDefault(e =>
                    {
                        var info = (System.Xml.IXmlLineInfo)e;
                        return info.LineNumber < line || (info.LineNumber == line && info.LinePosition <= position);
                    });
                    if (failed == null || failed.Parent == null)
                        throw;
                    var step = failed.AncestorsAndSelf().FirstOrDefault(e => e.Parent != null && e.Parent.Name.LocalName == "Actions") ?? failed;
                    step.Remove();
                    text = document.ToString();
                }
            }
        }
    }
}
