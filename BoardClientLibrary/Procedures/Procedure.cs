/*
 * Defines the interface of the windows that edit a step, and ProcedureSerializer, which writes
 * procedures and steps as indented XML with a DataContractSerializer and reads them back. Each
 * serializer is built with the same list of known types. That list lets a step, block, selection
 * or trigger procedure held as a base type or interface be written and read. Copy writes to a
 * memory stream and reads the result back into new objects, which gives a deep copy. Serialize and
 * Deserialize pass through to Write and to Read of a Procedure, to serve as IProcedureSerializer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using BoardSharedStructures;
using BoardSharedStructures.Grouping;
using Procedures.Action;

namespace BoardClientLibrary
{
    /// <summary>A window that edits a procedure step.</summary>
    public interface IActionContainer : System.ComponentModel.INotifyPropertyChanged
    {
        Procedures.Action.ISimpleAction TempAction { get; }
    }
}

namespace Procedures
{
    /// <summary>Writes procedures and their steps as XML (a DataContractSerializer document) and reads them back.</summary>
    public class ProcedureSerializer : IProcedureSerializer
    {
        /// <summary>The kinds of steps, and the kinds of the blocks, selections and trigger procedures they hold.</summary>
        private static readonly Type[] KnownTypes =
        {
            typeof(PlaceholderAction), typeof(SelectionAction), typeof(InteractiveSelectionAction), typeof(SelectEntityBasedOnCubeAction),
            typeof(BlockSelectionAction), typeof(SaveCurrentSelectionAction), typeof(ASCIIDataReaderAction), typeof(SQLDataReaderAction),
            typeof(SAPDataReaderAction), typeof(BoardConnectorDataReaderAction), typeof(ExecuteValetAction), typeof(DataFlowAction),
            typeof(NexelWriteBackAction), typeof(ClearCubeAction), typeof(CubeAlignAction), typeof(ClearEntityAction),
            typeof(NormalizeTreeAction), typeof(CreateDataMartAction), typeof(ServerCommandAction), typeof(ExtractCubeAction),
            typeof(ExtractEntityAction), typeof(ExtractTreeAction), typeof(GoToGroupAction), typeof(IfThenElseAction),
            typeof(ShowMessageAction), typeof(CallProcedureAction), typeof(WriteInLogAction), typeof(CompareFileAction),
            typeof(GoToScreenAction), typeof(GoToCapsuleAction), typeof(PrintScreenAction), typeof(ExportScreenAction),
            typeof(LayoutExportAction), typeof(RefreshOfficeFilesAction), typeof(BroadcastingAction), typeof(BroadcastingActionTXT),
            typeof(InfocubeBlock), typeof(AlgorithmBlock), typeof(RankingBlock), typeof(EntityBlock),
            typeof(RuleBlock), typeof(PlaceholderBlock), typeof(DynamicUserSelection), typeof(OnOpenCoreProcedure),
            typeof(OnCloseCoreProcedure), typeof(PagerTriggerCoreProcedure), typeof(MdxAction)
        };

        private static DataContractSerializer Serializer(Type type)
        {
            // A new serializer is made on each call. A member that holds a step or block must be
            // one of the listed kinds, or the write fails with a SerializationException.
            return new DataContractSerializer(type, KnownTypes);
        }

        public static string Write(object value)
        {
            var text = new StringBuilder();
            // The root element takes its name from the value's runtime type. Read<T> succeeds only
            // when T has that same contract, and Deserialize always asks for a Procedure.
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { Indent = true }))
                Serializer(value.GetType()).WriteObject(writer, value);
            return text.ToString();
        }

        public static T Read<T>(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml)))
                return (T)Serializer(typeof(T)).ReadObject(reader);
        }

        /// <summary>A deep copy of a procedure or of a step.</summary>
        public static T Copy<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                Serializer(value.GetType()).WriteObject(stream, value);
                // Rewinds to the start of what was just written; without it ReadObject would start
                // at the end of the stream and fail.
                stream.Position = 0;
                // Reads with the same runtime type it wrote with, so the copy has that type and
                // shares no objects with value.
                return (T)Serializer(value.GetType()).ReadObject(stream);
            }
        }

        public string Serialize(object procedure)
        {
            return Write(procedure);
        }

        public object Deserialize(string serializedProcedure)
        {
            return Read<Procedure>(serializedProcedure);
        }
    }

}
