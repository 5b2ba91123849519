/*
 * Holds one database field's descriptive data as plain settable properties on top of RDBWrapper:
 * the library and table it belongs to, a sample value, a size, and a numeric and an extended type.
 * The string-backed properties start as empty strings rather than null, so callers such as
 * SQLTable can call Lib.Equals without a null check on unset fields.
 */
using System.Xml.Serialization;
using BoardClientLibrary;
using BoardSharedStructures;

namespace EvvaRex.DB_Manager
{
    public class TableField : RDBWrapper
    {
        public TableField() : base() { }

        private string m_RDBTypeExtended = string.Empty;
        string m_Value = string.Empty;
        string m_Table = string.Empty;
        string m_Lib = string.Empty;

        public string Lib
        {
            get
            {
                return this.m_Lib;
            }
            set
            {
                this.m_Lib = value;
            }
        }

        public string Table
        {
            get
            {
                return this.m_Table;
            }
            set
            {
                this.m_Table = value;
            }
        }

        public string SampleValue
        {
            get
            {
                return this.m_Value;
            }
            set
            {
                this.m_Value = value;
            }
        }

        /// <summary>
        /// DBFieldSize and RDBType stay zero until assigned.
        /// </summary>
        public int DBFieldSize { get; set; }

        public string RDBTypeExtended
        {
            get
            {
                return this.m_RDBTypeExtended;
            }
            set
            {
                this.m_RDBTypeExtended = value;
            }
        }

        public int RDBType { get; set; }
    }
}
