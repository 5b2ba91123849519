/*
 * Pairs a table header with its field list; the list is created empty when read while unset, so
 * reading TableFields never yields null, even after null is assigned.
 */
using BoardSharedStructures;
using EvvaRex.DB_Manager;
using DevExpress.Data.Filtering;
using ActiproSoftware.Windows;
using System.Collections.Generic;

namespace TelriVio.FastTrack.ViewModel
{
    public class SQLTableWrapper
    {
        public TableHeader TableHeader { get; set; }

        private List<TableField> _tableFields;
        public List<TableField> TableFields
        {
            get
            {
                return _tableFields ?? (_tableFields = new List<TableField>());
            }
            set
            {
                _tableFields = value;
            }
        }
    }
}
