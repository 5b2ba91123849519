using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BoardBaseClasses;
using BoardSharedStructures;
using ValetSharedStructures;
using Server = BoardServerInterface.BoardServerInterface;

namespace BoardClientLibrary.Valet
{
    /// <summary>What the Valet wizard asks of the server, with the client's own part (AvailableDatabases...) left to the application.</summary>
    public interface IServerCallService
    {
        IList<string> AvailableDatabases { get; }
        IList<string> RemoteFiles { get; }
        IList<string> SqlConnections { get; }
        void CreateNewDb(string dbName, int from, int to);
        string GetCurrentDb();
        DataDictionary GetDataDictionary(string databasename);
        IList<string> GetTables(string connection);
        void Discover(ValetModel model, Capsule currentCapsule);
        ValetClass ProcessDataModelStep(ValetModel model, Func<BoardConnectorQuery, BoardConnectorAdapter> getAdapter, out string intermediateFile, out bool deleteAfter);
        void DetectRenew(ValetModel model);
        NewMergeSummary ManageNewAndMergedCounts(ValetModel model, DataDictionary dataDictionary);
        void Blend(ValetModel model, bool replace);
    }

    /// <summary>The wizard's steps that go to the server: reading and analysing the source, checking it against the database, loading it.</summary>
    public abstract class ValetService
    {
        /// <summary>
        /// The screens Discover copies for a cube with and without time, resources of the application. Its
        /// screen page holds the data view (of the toolbox stand-in) whose layout Discover points at the cube,
        /// the same for both.
        /// </summary>
        protected const string ScreenTemplate = "TelriVio.ValetUI.Templates.Screen.xaml";
        protected const string ScreenTemporalTemplate = ScreenTemplate;

        protected DataDictionary GetDataDictionaryCallBack(string databaseName)
        {
            return Server.AskDataDictionary(databaseName);
        }

        /// <summary>
        /// Reads the source and analyses it. A remote file, a SQL statement or a connector query is first
        /// read into an intermediate file, which the caller deletes (deleteAfter); a local file is read in
        /// place with the model's encoding. Null when there is no source.
        /// </summary>
        public ValetClass ProcessDataModelStep(ValetModel model, Func<BoardConnectorQuery, BoardConnectorAdapter> getAdapter, out string intermediateFile, out bool deleteAfter)
        {
            intermediateFile = model.FileName;
            deleteAfter = false;
            var encoding = string.IsNullOrEmpty(model.Encoding) ? System.Text.Encoding.UTF8 : System.Text.Encoding.GetEncoding(model.Encoding);
            string text = null;
            // The wizard lists the SQL connections and connector extractions of the first database.
            string listed = BoardUtilities.Utils.GetFirstPermittedDb(BoardContext.Current.AvailableDatabases);
            if (model.IsRemoteFile)
                text = Server.GetValetRemoteFile(model.FileName);
            else if (!string.IsNullOrEmpty(model.Statement))
            {
                var protocol = new ODBCDataReadProtocol { ProtocolConnection = Server.DataReader_GetConnection(listed, model.ConnectionString), SqlSelect = model.Statement };
                text = CsvText.FromTable(Server.DataReader_GetSqlDataTable(listed, protocol));
            }
            else if (model.BoardConnectorQuery != null)
            {
                var query = model.BoardConnectorQuery;
                text = CsvText.FromTable(Server.ExecuteQuery(listed, getAdapter(query), query, query.Connection));
            }
            if (text != null)
            {
                intermediateFile = Path.GetTempFileName();
                deleteAfter = true;
                encoding = System.Text.Encoding.UTF8;
                File.WriteAllText(intermediateFile, text, encoding);
            }
            if (string.IsNullOrEmpty(intermediateFile))
                return null;
            return ValetModel.Analyse(CsvText.Parse(File.ReadAllText(intermediateFile, encoding)), model.FlatMode);
        }

        /// <summary>Finds the relationships and alerts again after the user changed the columns.</summary>
        public void DetectRenew(ValetModel model)
        {
            model.Renew(string.IsNullOrEmpty(model.SelectedDatabase) ? null : GetDataDictionaryCallBack(model.SelectedDatabase));
        }

        /// <summary>How many of the cubes, entities and relationships the load makes anew and how many it merges into the database's.</summary>
        public NewMergeSummary ManageNewAndMergedCounts(ValetModel model, DataDictionary dataDictionary)
        {
            var cubes = model.GetNewAndMergedCubes(dataDictionary);
            var entities = model.GetNewAndMergedEntities(dataDictionary);
            Func<string, Entity> stored = name => dataDictionary == null ? null : dataDictionary.Entities.Values.FirstOrDefault(e => string.Equals(e.CoreEntity.Name, name, StringComparison.OrdinalIgnoreCase));
            return new NewMergeSummary
            {
                NewCubesCount = cubes.Count(c => c.MergeType == MergeTypeEnum.New),
                MergedCubesCount = cubes.Count(c => c.MergeType == MergeTypeEnum.Merged),
                NewEntitiesCount = entities.Count(e => e.MergeType == MergeTypeEnum.New),
                MergedEntitiesCount = entities.Count(e => e.MergeType == MergeTypeEnum.Merged),
                NewRelationshipsCount = model.RelationshipPairs.Count(p => stored(p.Child.BoardName) == null || stored(p.Parent.BoardName) == null
                    || !stored(p.Child.BoardName).MoreAggregate.Contains(stored(p.Parent.BoardName).Idx))
            };
        }

        /// <summary>Loads the source into the selected database, replacing the values of the cubes it merges into when asked, and reads the database's structure again.</summary>
        public void Blend(ValetModel model, bool replace)
        {
            Server.ValetBlend(model.SelectedDatabase, model.GetBlendData(GetDataDictionaryCallBack(model.SelectedDatabase), replace));
            BoardContext.Current.SetDataDictionary(model.SelectedDatabase, GetDataDictionaryCallBack(model.SelectedDatabase));
        }
    }
}
