/*
 * Helpers for the DB manager's field lists: they toggle an item's read mode, merge a saved ASCII
 * read protocol into the available items, and reorder chosen fields by type, alongside a join
 * display wrapper and two one-way WPF value converters. ParseProtocolAndGetFields and
 * InsertFieldInTheRightPlace mark items as used and may call SortFields, which rebuilds the
 * caller's list in place. The mode and merge helpers change the shared item objects directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using BoardSharedStructures;
using BoardUtilities;
using BoardServerInterface;
using BoardBaseClasses;
using System.Windows;
using Telerik.Windows.Controls;
using System.Windows.Data;
using System.Globalization;


namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// Five independent flags, each false until set.
    /// </summary>
    class SaveGroupIsNeededRet
    {
        public Boolean ASCII { get; set; }
        public Boolean SQL { get; set; }
        public Boolean DRILLTHROUGH { get; set; }
        public Boolean SAP { get; set; }
        public Boolean CONNECTOR { get; set; }
    }


    public static class ASCIISAPUtils
    {
        /// <summary>
        /// Works as a toggle: an item that already has a mode is cleared to None, otherwise its
        /// type picks the mode. Description and Cube get Replace and Code gets Append. Date gets
        /// Append only when the dictionary entity at item.Idx is not the default temporal one, and
        /// otherwise stays None. Other types stay None, and the database name is read only for Date
        /// items.
        /// </summary>
        public static void ChangeModeOnItem(String database, IMDBItem item)
        {
            if (item.Mode != DBManagerReadTypeEnum.None)
            {
                item.Mode = DBManagerReadTypeEnum.None;
                return;
            }

            switch (item.Type)
            {
                case DBManagerDataReaderFieldTypeEnum.Description:
                case DBManagerDataReaderFieldTypeEnum.Cube:
                    item.Mode = DBManagerReadTypeEnum.Replace;
                    break;

                case DBManagerDataReaderFieldTypeEnum.Date:

                    DataDictionary dd = BoardContext.Current.GetDataDictionary(database);
                    if (!dd.Entities[item.Idx].IsDefaultTemporal)
                        item.Mode = DBManagerReadTypeEnum.Append;

                    break;

                case DBManagerDataReaderFieldTypeEnum.Code:
                    item.Mode = DBManagerReadTypeEnum.Append;
                    break;
            }
        }

        /// <summary>
        /// The item is appended at the end and reaches its type position only when sort is true.
        /// </summary>
        public static void InsertFieldInTheRightPlace(IMDBItem item, List<IMDBItem> currentFields, bool sort)
        {
            currentFields.Add(item);
            item.IsUsed = true;
            if (sort)
                SortFields(currentFields);
        }


        /// <summary>
        /// With any ETL formulas, ParseProtocolAndGetFields keeps the protocol's own field order.
        /// </summary>
        public static Boolean CanSortFields(AsciiDataReadProtocol p)
        {
            return p.ETLFormulas.Count == 0;
        }

        /// <summary>
        /// Each protocol field is matched by type plus index, HyperCubeIdx for cubes and EntityIdx
        /// otherwise, and its settings are copied onto that shared item. Unmatched fields are
        /// skipped. Find returns the first match, so a protocol naming one item twice adds the same
        /// object twice, holding the last field's values.
        /// </summary>
        public static void ParseProtocolAndGetFields(AsciiDataReadProtocol p, List<MDBAbstractItem> list, List<IMDBItem> tmpFields)
        {
            foreach (AsciiDataReadField field in p.Fields)
            {
                if (field.Type == DBManagerDataReaderFieldTypeEnum.Cube)
                {
                    IMDBItem item = (IMDBItem)list.Find(i => i.Idx == field.HyperCubeIdx && i.Type == field.Type);

                    if (item != null)
                    {
                        item.Mode = field.Mode;
                        item.Start = field.Start;
                        item.Width = (short)field.Width;
                        item.DivideBy = field.DivideBy;

                        tmpFields.Add(item);
                        item.IsUsed = true;
                    }
                }
                else
                {
                    IMDBItem item = (IMDBItem)list.Find(i => i.Idx == field.EntityIdx && i.Type == field.Type);

                    if (item != null)
                    {
                        item.Mode = field.Mode;
                        item.Start = field.Start;
                        item.Width = (short)field.Width;
                        item.DivideBy = field.DivideBy;

                        tmpFields.Add(item);
                        item.IsUsed = true;
                    }
                }
            }

            if (CanSortFields(p))
                SortFields(tmpFields);
        }

        /// <summary>
        /// Date items share the Code group, so they keep their relative order among codes. The list
        /// is refilled as codes and dates, then descriptions, then cubes, then constant chars;
        /// groups of any other type are not written back.
        /// </summary>
        public static void SortFields(List<IMDBItem> currentFields)
        {
            Dictionary<DBManagerDataReaderFieldTypeEnum, List<IMDBItem>> d = new Dictionary<DBManagerDataReaderFieldTypeEnum, List<IMDBItem>>();

            foreach (IMDBItem item in currentFields)
            {
                DBManagerDataReaderFieldTypeEnum type = item.Type == DBManagerDataReaderFieldTypeEnum.Date ? DBManagerDataReaderFieldTypeEnum.Code : item.Type;

                if (!d.ContainsKey(type))
                    d.Add(type, new List<IMDBItem>());

                d[type].Add(item);
            }

            currentFields.Clear();

            // prima metto tutti i code
            if (d.ContainsKey(DBManagerDataReaderFieldTypeEnum.Code))
                currentFields.AddRange(d[DBManagerDataReaderFieldTypeEnum.Code]);


            if (d.ContainsKey(DBManagerDataReaderFieldTypeEnum.Description))
            {
                foreach (IMDBItem item in d[DBManagerDataReaderFieldTypeEnum.Description])
                {
                    bool found = false;

                    // Each description goes just after the first item with the same Idx, normally
                    // its code; a match at the excluded last index gives the same result through
                    // Add. Example: for codes 12 and 15, the description of 15 matches nothing at
                    // index 0 and is appended after 15, and the description of 12 is inserted at
                    // index 1.
                    for (int i = 0; i < currentFields.Count - 1; i++)
                    {
                        if (currentFields[i].Idx == item.Idx)
                        {
                            currentFields.Insert(i + 1, item);
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                        currentFields.Add(item);
                }
            }

            if (d.ContainsKey(DBManagerDataReaderFieldTypeEnum.Cube))
                currentFields.AddRange(d[DBManagerDataReaderFieldTypeEnum.Cube]);

            if (d.ContainsKey(DBManagerDataReaderFieldTypeEnum.ConstantChar))
                currentFields.AddRange(d[DBManagerDataReaderFieldTypeEnum.ConstantChar]);
        }
    }

    /// <summary>
    /// Both join sides are rebuilt on every read from the join's library, table and field, so
    /// changing Join or RDBMSType changes the next result; Join must be set before either side is
    /// read.
    /// </summary>
    public class JoinWrapper
    {
        SqlJoin m_Join;
        BoardUtilities.RDBMSType m_RDBMSType;

        public BoardUtilities.RDBMSType RDBMSType
        {
            get { return m_RDBMSType; }
            set { m_RDBMSType = value; }
        }

        public SqlJoin Join
        {
            get { return m_Join; }
            set { m_Join = value; }
        }

        public string LeftJoin
        {
            get
            {
                return BoardDBConnection.RDBMS.CreateStatement(m_Join.LLib, m_Join.LTable, m_Join.LField, m_RDBMSType);
            }
        }

        public string RightJoin
        {
            get
            {
                return BoardDBConnection.RDBMS.CreateStatement(m_Join.RLib, m_Join.RTable, m_Join.RField, m_RDBMSType);
            }
        }

        public JoinWrapper(SqlJoin join, BoardUtilities.RDBMSType RDBMSType)
        {
            m_Join = join;
            m_RDBMSType = RDBMSType;
        }
    }

    public class ShortRemoveOneConverter : IValueConverter
    {
        /// <summary>
        /// Unboxes a short and returns an int one lower, so 5 gives 4 and 0 gives -1; a value boxed
        /// as any other type throws InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (short)value - 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class CSVColumnWidthConverter : IValueConverter
    {
        /// <summary>
        /// A non-null parameter maps true to 80 and false to 0; without one, true maps to 0 and
        /// false to 40.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (parameter != null)
                return ((bool)value) ? 80 : 0;
            else
                return ((bool)value) ? 0 : 40;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
