using System;
using System.Collections.Generic;
using System.Linq;

namespace BoardUtilities
{
    /// <summary>The kinds of database an SQL reader connects to.</summary>
    public enum RDBMSType : byte
    {
        ODBC = 0,
        MICROSOFT_SQL_SERVER = 1,
        ACCESS = 2,
        DB2 = 3,
        ORACLE = 4,
        EXCEL = 6,
        MYSQL = 7,
        POSTGRESQL = 8,
        MICROSOFT_OLAP = 9,
        APIConnection_MDX = 10
    }
}

namespace BoardDBConnection
{
    using BoardUtilities;

    /// <summary>The kinds of database by name, and how each writes a qualified name.</summary>
    public static class RDBMS
    {
        private static readonly Dictionary<RDBMSType, string> Names = new Dictionary<RDBMSType, string>
        {
            { RDBMSType.ODBC, "ODBC" }, { RDBMSType.MICROSOFT_SQL_SERVER, "Microsoft SQL Server" }, { RDBMSType.ACCESS, "Microsoft Access" },
            { RDBMSType.DB2, "IBM DB2" }, { RDBMSType.ORACLE, "Oracle" }, { RDBMSType.EXCEL, "Microsoft Excel" }, { RDBMSType.MYSQL, "MySQL" },
            { RDBMSType.POSTGRESQL, "PostgreSQL" }, { RDBMSType.MICROSOFT_OLAP, "Microsoft OLAP" }, { RDBMSType.APIConnection_MDX, "API Connection (MDX)" }
        };

        public static string GetRDBMSName(byte id)
        {
            string name;
            return Names.TryGetValue((RDBMSType)id, out name) ? name : Names[RDBMSType.ODBC];
        }

        public static byte GetRDBMSID(string name)
        {
            return (byte)Names.FirstOrDefault(n => n.Value == name).Key;
        }

        public static List<string> GetValues()
        {
            return Names.Values.ToList();
        }

        /// <summary>The name quoted the way the database quotes identifiers.</summary>
        public static string Quote(string name, RDBMSType type)
        {
            switch (type)
            {
                case RDBMSType.MICROSOFT_SQL_SERVER:
                case RDBMSType.MICROSOFT_OLAP:
                case RDBMSType.APIConnection_MDX:
                    return "[" + name.Replace("]", "]]") + "]";
                case RDBMSType.MYSQL:
                    return "`" + name.Replace("`", "``") + "`";
                default:
                    return "\"" + name.Replace("\"", "\"\"") + "\"";
            }
        }

        /// <summary>The qualified name of a table (with its schema or library when there is one).</summary>
        public static string CreateStatement(string lib, string table, RDBMSType type)
        {
            return string.IsNullOrEmpty(lib) ? Quote(table, type) : Quote(lib, type) + "." + Quote(table, type);
        }

        /// <summary>The qualified name of a field of a table.</summary>
        public static string CreateStatement(string lib, string table, string field, RDBMSType type)
        {
            return CreateStatement(lib, table, type) + "." + Quote(field, type);
        }
    }
}
