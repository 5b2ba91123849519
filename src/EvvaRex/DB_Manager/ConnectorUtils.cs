/*
 * Runs a named connector query on the server for a database and shows the returned rows in a modal
 * browse window. Before any server call, BrowseData checks two things: that a query name was
 * given, and, when only selected fields are wanted, that each of them is mapped to a 1-based
 * source column. If a check fails, it warns and stops. The query lookup, adapter creation and
 * execution run in a background worker's DoWork. The completion handler either shows the whole
 * result or projects it onto the selected fields, and a separate failure handler reports errors.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using BoardProcedures;
using BoardProcedures.Globalization;
using BoardServerInterface;
using BoardSharedStructures;
using BoardSilverlightSharedStructures;
using TelriVio;
using BoardUtilities;

namespace EvvaRex.DB_Manager
{
    public static class ConnectorUtils
    {
        /// <summary>
        /// tmpFields gives, in order, the output columns and, through Start, the 1-based source
        /// column each one reads; it is only used when onlySelectedFields is true.
        /// </summary>
        public static void BrowseData(Boolean onlySelectedFields, String dbName, String BoardConnectorQueryName, List<IMDBItem> tmpFields)
        {
            if (onlySelectedFields)
                foreach (IMDBItem item in tmpFields)
                    if (item.Start < 1)
                    {
                        BoardMessageBox.Show(String.Format(BoardUtilities.Globalization.Localize.Me("The field {0} must be mapped to a column."), item.Name), BoardUtilities.Globalization.Localize.Me("Server error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

            // A null or empty query name ends here with a warning and no server call.
            if (!String.IsNullOrEmpty(BoardConnectorQueryName))
            {
                BoardBackgroundWorker<Object, DataTable> newWorker = new BoardBackgroundWorker<Object, DataTable>();
                newWorker.DoWork += (o, workEvents) =>
                                        {
                                            // Loads every query defined for the database and takes
                                            // the first one whose name matches exactly.
                                            BoardConnectorQuery tBoardConnectorQuery = BoardServerInterface.BoardServerInterface.BoardConnector_GetQueries(dbName).Find(x => x.Name == BoardConnectorQueryName);
                                            BoardConnectorAdapter tAdapater = AdaptersFactoryForClient.GetAdapter(tBoardConnectorQuery);
                                            workEvents.Result = BoardServerInterface.BoardServerInterface.ExecuteQuery(dbName, tAdapater, tBoardConnectorQuery, tBoardConnectorQuery.Connection);
                                        };
                newWorker.RunWorkerCompleted += (o, workEvents) =>
                                                    {
                                                        // A null result and an empty table both lead to the
                                                        // "No rows returned." message instead of a window.
                                                        if (workEvents.Result != null && workEvents.Result.Rows.Count > 0)
                                                        {
                                                            DataTable result = new DataTable();

                                                            if (onlySelectedFields)
                                                            {
                                                                foreach (IMDBItem item in tmpFields)
                                                                {
                                                                    String defaultName = item.Name;
                                                                    // Duplicate field names gain one trailing space for
                                                                    // each clashing column already added: fields A, A, A
                                                                    // become columns "A", "A " and "A  ", because the
                                                                    // third name grows once on meeting "A" and again on
                                                                    // meeting "A ".
                                                                    foreach (DataColumn col in result.Columns)
                                                                        if (defaultName == col.ColumnName)
                                                                            defaultName += " ";
                                                                    result.Columns.Add(defaultName);
                                                                }

                                                                // Source columns are addressed by position, not by
                                                                // name, so the field mappings must follow the
                                                                // query's column order.
                                                                Int32 columnCount = workEvents.Result.Columns.Count;
                                                                foreach (DataRow row in workEvents.Result.Rows)
                                                                {
                                                                    DataRow newrow = result.NewRow();
                                                                    Int32 i = 0;
                                                                    foreach (IMDBItem item in tmpFields)
                                                                    {
                                                                        // Start is 1-based; a field that points past the
                                                                        // last source column leaves its cell unset, e.g.
                                                                        // Start 3 against 2 columns gives index 2, which
                                                                        // fails 2 < 2.
                                                                        if (item.Start - 1 < columnCount)
                                                                            newrow[i] = row[item.Start - 1]; //The index start at 0 not 1

                                                                        // Incremented for every field, copied or not, so
                                                                        // output column i always belongs to the i-th field.
                                                                        i++;
                                                                    }

                                                                    result.Rows.Add(newrow);
                                                                }
                                                            }
                                                            else
                                                                result = workEvents.Result;

                                                            // Both branches end in the same 800 by 600 modal
                                                            // viewer titled Connector Result.
                                                            BrowseWindow browseWindow = new BrowseWindow(result);
                                                            BoardModalWindow modal =
                                                                new BoardModalWindow(browseWindow, browseWindow.Close) { Title = BoardUtilities.Globalization.Localize.Me("Connector Result") };
                                                            modal.ShowDialog(800d, 600d, true);

                                                        }
                                                        else
                                                        {
                                                            BoardUtilities.BoardMessageBox.Show("No rows returned.","Server error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                                        }

                                                    };
                // Ignores its event arguments and shows only a generic localized warning when the
                // worker fails.
                newWorker.RunWorkerFailed += (x, y) =>
                {
                    BoardUtilities.BoardMessageBox.Show(BoardUtilities.Globalization.Localize.Me("Unable to execute the browse"), BoardUtilities.Globalization.Localize.Me("Server error"), MessageBoxButton.OK, MessageBoxImage.Warning);
                };

                newWorker.RunWorkerAsync();

            }
            else
            {
                BoardMessageBox.Show("You must first select a connection and configure a query.", "Server error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
