using System;
using System.Collections.Generic;
using System.Linq;

namespace BoardUtilities
{
    /// <summary>The kinds of database an SQL reader connects to.</summary>
    public enum RDBMSType
    {
        ODBC,
        MICROSOFT_SQL_SERVER,
        ORACLE,
        MYSQL,
        POSTGRESQL,
        DB2,
        MICROSOFT_OLAP,
        APIConnection_MDX
    }
}

namespace BoardDBConnection
{
    using BoardUtilities;

    /// <summary>The kinds of database by name, and how each writes a qualified name.</summary>
    public static class RDBMS
    {
        private static readonly string[] Names = { "ODBC", "Microsoft SQL Server", "Oracle", "MySQL", "PostgreSQL", "IBM DB2", "Microsoft OLAP", "API Connection (MDX)" };

        public static string GetRDBMSName(byte id)
        {
            return id < Names.Length ? Names[id] : Names[0];
        }

        public static byte GetRDBMSID(string name)
        {
            return (byte)Math.Max(0, Array.IndexOf(Names, name));
        }

        public static List<string> GetValues()
        {
            return Names.ToList();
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
