/*
 * Value wrapper around an extraction type that the query list groups by, supplying a localized
 * display name and an icon path for the group header. Two instances are equal when their types
 * match, and the hash code comes from the type as well. So the separate instances that SAPQuery
 * creates for each read fall into the same group.
 */
using BoardApiContract;
using BoardUtilities.Globalization;

namespace EvvaRex.DB_Manager
{
    public class SAPQueryGroup
    {
        private readonly ExtractionType _type;

        public SAPQueryGroup(ExtractionType type)
        {
            _type = type;
        }

        /// <summary>
        /// Casts the argument with no type check, so it expects another SAPQueryGroup; the
        /// comparison uses only the wrapped type.
        /// </summary>
        public override bool Equals(object obj)
        {
            return _type == ((SAPQueryGroup)obj)._type;
        }

        /// <summary>
        /// Hashes the same field that Equals compares, so equal groups share a hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return _type.GetHashCode();
        }

        public string Name
        {
            get
            {
                // A type with no case gets an empty name, while TableJoin has a name of its own
                // but no icon of its own.
                switch (_type)
                {
                    case ExtractionType.None:
                        return Localize.Me("None");
                    case ExtractionType.Table:
                        return Localize.Me("Table");
                    case ExtractionType.BAPI:
                        return Localize.Me("BAPI");
                    case ExtractionType.Query:
                        return Localize.Me("Query");
                    case ExtractionType.BWCube:
                        return Localize.Me("BW Cube");
                    case ExtractionType.OHS:
                        return Localize.Me("OHS");
                    case ExtractionType.Hierarchy:
                        return Localize.Me("Hierarchy");
                    case ExtractionType.DeltaQ:
                        return Localize.Me("DeltaQ");
                    case ExtractionType.Report:
                        return Localize.Me("Report");
                    case ExtractionType.TableJoin:
                        return Localize.Me("TableJoin");
                    default:
                        return string.Empty;
                }
            }
        }

        public string Image
        {
            get
            {
                // None, Table and any type without its own case, including TableJoin, share the
                // table icon; each path is a WPF pack URI into an application resource assembly.
                switch (_type)
                {
                    case ExtractionType.None:
                        return "pack://application:,,,/TelriVio;component/Images/SAP/is_table_16trans.png";
                    case ExtractionType.Table:
                        return "pack://application:,,,/TelriVio;component/Images/SAP/is_table_16trans.png";
                    case ExtractionType.BAPI:
                        return "pack://application:,,,/TelriVio;component/Images/SAP/is_bapi_16trans.png";
                    case ExtractionType.Query:
                        return "pack://application:,,,/TelriVio;component/Images/SAP/is_query_16trans.png";
                    case ExtractionType.BWCube:
                        return "pack://application:,,,/TelriVio;component/Images/SAP/is_bwcube_16trans.png";
                    case ExtractionType.OHS:
                        return "pack://application:,,,/TelriVio;component/Images/SAP/is_ohs_16trans.png";
                    case ExtractionType.Hierarchy:
                        return "pack://application:,,,/TelriVio;component/Images/SAP/is_hierarchy_16trans.png";
                    case ExtractionType.DeltaQ:
                        return "pack://application:,,,/TelriVio;component/Images/SAP/is_deltaq_16trans.png";
                    case ExtractionType.Report:
                        return "pack://application:,,,/TelriVio;component/Images/SAP/is_report_16trans.png";
                    default:
                        return "pack://application:,,,/TelriVio;component/Images/SAP/is_table_16trans.png";
                }
            }
        }
    }
}
