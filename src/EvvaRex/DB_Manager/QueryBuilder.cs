/*
 * Turns a list of query-builder fields into query text for a relational database or an MDX source,
 * and builds per-field column expressions that cast or trim values. CreateSQLQuery gathers select
 * columns, FROM tables and GROUP BY terms from the fields, adds join tables and conditions in one
 * of two join styles, then appends the caller's filter. When the MDX flag is set, it hands the
 * fields to CreateMDXQuery instead. BuildODBCFieldString classifies one field through the data
 * dictionary and picks a conversion from a combined code. All table and column references are
 * formatted through BoardDBConnection.RDBMS.CreateStatement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BoardSharedStructures;
using BoardSharedStructures.FastTrack;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace EvvaRex.DB_Manager
{
    //
    // Provides common SQL-logic
    // needed by this and a couple other classes.
    //
    public static class QueryBuilder
    {
        /// <summary>
        /// Creates a SQL query from the specified fields.
        /// </summary>
        public static string CreateSQLQuery(IEnumerable<IQueryBuilderField> fields, List<SqlJoin> sqlJoins, byte sqlJoinMode, 
            string sqlWhere, bool isUsingMDX, RDBMSType dbType)
        {
            // Returns an empty string rather than a query when there is nothing to select; Count()
            // enumerates the sequence, and the loops below enumerate it again.
            if (fields == null || fields.Count() == 0)
                return string.Empty;

            if (isUsingMDX)
                return CreateMDXQuery(fields, dbType);

            // These lists carry state between the phases below: tables feeds FROM, cols feeds
            // SELECT and grpby feeds GROUP BY.
            List<string> tables = new List<string>();
            List<string> cols = new List<string>();
            List<string> grpby = new List<string>();

            foreach (var field in fields)
            {
                // A field with an empty expression adds neither a column nor a table, so a table
                // used only by such fields reaches FROM only if a join brings it in.
                if (field.SqlExpB != String.Empty)
                {
                    // Tables are compared by their formatted text, so the same table under a
                    // different library counts as a separate entry.
                    var table = BoardDBConnection.RDBMS.CreateStatement(field.SqlLib, field.SqlTable, dbType);
                    if (!tables.Contains(table)) //GROUP BY x, ... generates table twice if GROUP BY is standard field!
                    {
                        tables.Add(table);
                    }

                    // Aggregation depends on the field's runtime type: a summed MDBODBCCube field
                    // becomes Sum(expr) and is not grouped, any other field flagged FlagSum is
                    // both selected and added to GROUP BY, and unflagged fields are selected as
                    // they are.
                    if (field is MDBODBCCube && field.FlagSum)
                    { 
                        cols.Add("Sum(" + field.SqlExpB + ")");
                    }
                    else if (field.FlagSum)
                    {
                        grpby.Add(field.SqlExpB);
                        cols.Add(field.SqlExpB);
                    }
                    else
                    {
                        cols.Add(field.SqlExpB);
                    }
                }
            }

            // In join mode 0, joins become a comma-separated FROM list plus equality conditions,
            // so each accepted join's two tables must be added to the table list here.
            if (sqlJoinMode == 0)
            {
                foreach (var item in sqlJoins)
                {
                    bool isAllowedJoin = true;
                    // A join is skipped when any field sits on its left or right table with a
                    // blank library; a join whose tables match no field is kept.
                    foreach (IQueryBuilderField field in fields)
                    {
                        if (item.LTable.Equals(field.SqlTable) || item.RTable.Equals(field.SqlTable))
                        {
                            if (string.IsNullOrWhiteSpace(field.SqlLib))
                            {
                                isAllowedJoin = false;
                                break;
                            }
                        }
                    }
                    if (isAllowedJoin)
                    {
                        var ltable = BoardDBConnection.RDBMS.CreateStatement(item.LLib, item.LTable, dbType);
                        var rtable = BoardDBConnection.RDBMS.CreateStatement(item.RLib, item.RTable, dbType);
                        if (!tables.Contains(ltable)) 
                        {
                            tables.Add(ltable);
                        }
                        if (!tables.Contains(rtable)) 
                        {
                            tables.Add(rtable);
                        }
                    }
                }
            }

            //Start constructing SQL query.--------
            StringBuilder sqlQuery = new StringBuilder("SELECT ");
            // No usable columns means no query, even when join tables were collected above.
            if (cols.Count < 1)
                return string.Empty;

            foreach (var col in cols)
                sqlQuery.Append(col + ", ");
            // Removes only the comma of the trailing ", ", so "SELECT a, b, " becomes "SELECT a, b
            // " with one space left before the line break.
            sqlQuery.Remove(sqlQuery.Length - 2, 1);
            sqlQuery.AppendLine();

            //Tabler(r)-------
            sqlQuery.Append("FROM ");
            // With a nonzero join mode and at least one join, the field tables are not listed; the
            // nested INNER JOIN chain written below follows FROM directly and alone defines the
            // sources.
            if (sqlJoinMode == 0 || sqlJoins.Count == 0)
            {                
                foreach (var table in tables)
                    sqlQuery.Append(table + ", ");
                sqlQuery.Remove(sqlQuery.Length - 2, 1);
                sqlQuery.AppendLine();
            }

            //Table join config-------
            if (sqlJoins.Count > 0)
            {
                if (sqlJoinMode == 0)
                {                
                    // Searches for WHERE anywhere in the upper-cased text built so far, including
                    // column and table names, to decide whether join conditions continue with AND
                    // or open a new WHERE clause.
                    if (sqlQuery.ToString().ToUpper().Contains("WHERE"))
                    {
                        foreach (SqlJoin join in sqlJoins)
                        {
                            sqlQuery.Append(" AND ");
                            sqlQuery.Append(BoardDBConnection.RDBMS.CreateStatement(join.LLib, join.LTable, join.LField, dbType));
                            sqlQuery.Append(" = ");
                            sqlQuery.Append(BoardDBConnection.RDBMS.CreateStatement(join.RLib, join.RTable, join.RField, dbType));
                            sqlQuery.AppendLine();
                        }
                    }
                    else
                    {
                        sqlQuery.Append("WHERE ");
                        foreach (SqlJoin join in sqlJoins)
                        {
                            sqlQuery.Append(BoardDBConnection.RDBMS.CreateStatement(join.LLib, join.LTable, join.LField, dbType));
                            sqlQuery.Append(" = ");
                            sqlQuery.Append(BoardDBConnection.RDBMS.CreateStatement(join.RLib, join.RTable, join.RField, dbType));
                            sqlQuery.Append(" \r\nAND ");
                        }
                        // Each condition ends with " \r\nAND ", so dropping the last four
                        // characters removes the final "AND " but keeps the line break; joins A=B
                        // and C=D give "WHERE A = B \r\nAND C = D \r\n".
                        sqlQuery.Remove(sqlQuery.Length - 4, 4);
                    }
                }
                else
                {
                    // Opens one parenthesis per join after the first, and each later join closes
                    // one; three joins give "((A INNER JOIN B ON ... ) INNER JOIN C ON ... ) INNER
                    // JOIN D ON ...", which is balanced.
                    sqlQuery.Append('(', sqlJoins.Count - 1);

                    SqlJoin lst = sqlJoins[0];
                    sqlQuery.Append(BoardDBConnection.RDBMS.CreateStatement(lst.LLib, lst.LTable, dbType));
                    sqlQuery.Append(" INNER JOIN ");
                    sqlQuery.Append(BoardDBConnection.RDBMS.CreateStatement(lst.RLib, lst.RTable, dbType));
                    sqlQuery.Append("\r\nON ");
                    sqlQuery.Append(BoardDBConnection.RDBMS.CreateStatement(lst.LLib, lst.LTable, lst.LField, dbType));
                    sqlQuery.Append(" = ");
                    sqlQuery.Append(BoardDBConnection.RDBMS.CreateStatement(lst.RLib, lst.RTable, lst.RField, dbType));

                    // Later joins add only their right table, so their left table must already be
                    // in the chain; it appears only in the ON condition.
                    for (int i = 1; i < sqlJoins.Count; i++)
                    {
                        sqlQuery.Append(" ) \r\nINNER JOIN ");
                        lst = sqlJoins[i];
                        sqlQuery.Append(BoardDBConnection.RDBMS.CreateStatement(lst.RLib, lst.RTable, dbType));
                        sqlQuery.Append("\r\nON ");
                        sqlQuery.Append(BoardDBConnection.RDBMS.CreateStatement(lst.LLib, lst.LTable, lst.LField, dbType));
                        sqlQuery.Append(" = ");
                        sqlQuery.Append(BoardDBConnection.RDBMS.CreateStatement(lst.RLib, lst.RTable, lst.RField, dbType));
                    }

                    sqlQuery.Append(" \r\n");
                }
            }

            //WHERE clause-------
            if (!string.IsNullOrWhiteSpace(sqlWhere))
            {
                // The caller's filter continues an existing WHERE with AND, so in join mode 0 it
                // is combined with the join conditions rather than replacing them.
                if (sqlQuery.ToString().ToUpper().Contains("WHERE"))
                {                    
                    sqlQuery.Append("AND " + sqlWhere);                     
                }
                else
                {
                    sqlQuery.Append("WHERE " + sqlWhere);
                }
                sqlQuery.Append(" \r\n");
            }

            //GROUP BY
            if (grpby.Count > 0)
            {
                sqlQuery.Append("GROUP BY ");
                foreach (var field in grpby)
                {
                    sqlQuery.Append(field + ", ");
                }
                // Uses the same trailing-comma removal as the select list; GROUP BY is the last
                // clause and gets no line break.
                sqlQuery.Remove(sqlQuery.Length - 2, 1);
            }

            return sqlQuery.ToString();
        }

        /// <summary>
        /// Builds MDX in one of two shapes, depending on whether any field is a cube. A rule
        /// violation does not throw; a localized warning text is returned in place of the query, so
        /// the caller receives it as the query string.
        /// </summary>
        private static string CreateMDXQuery(IEnumerable<IQueryBuilderField> fields, RDBMSType dbType)
        {
            bool flagCubeFields = false;
            foreach (var field in fields)
            {
                if (field.Type == DBManagerDataReaderFieldTypeEnum.Cube)
                {
                    flagCubeFields = true;
                    break;
                }
            }
            if (flagCubeFields)//multi cubes, one entity
            {
                StringBuilder sb2 = new StringBuilder("SELECT ");
                string cube = string.Empty;
                bool flagIsCode = false;
                int count = 0;

                foreach (var field in fields)
                {
                    // In the cube shape, description fields are rejected outright, and so is a key
                    // after the first cube field, because keys fill the row axes before the cube
                    // set opens.
                    if (field.Type == DBManagerDataReaderFieldTypeEnum.Description)
                    {
                        return Localize.Me("Warning: you cannot use a description field when there are also cube fields.");
                    }
                    if (field.Type == DBManagerDataReaderFieldTypeEnum.Key)
                    {
                        if (flagIsCode)
                        {
                            return Localize.Me("Warning: you must first declare all the code fields and then the list of the cubes.");                                 
                        }
                    }
                    if (field.Type == DBManagerDataReaderFieldTypeEnum.Cube)
                    {
                        // Only the last cube field's table ends up in FROM, since each cube field
                        // overwrites it.
                        cube = BoardDBConnection.RDBMS.CreateStatement(field.SqlLib, field.SqlTable, dbType);
                        if (!flagIsCode)
                        {
                            sb2.Append("{");
                            flagIsCode = true;
                        }
                        sb2.Append(field.SqlExpB.Trim() + ", ");
                    }
                    else if (field.Type == DBManagerDataReaderFieldTypeEnum.Key)
                    {
                        // Each key gets its own axis, numbered from 0, and the cube set takes the
                        // next number; keys K1, K2 and cubes C1, C2 give "SELECT Non Empty
                        // K1.Members On 0, \r\nNon Empty K2.Members On 1, \r\n{C1, C2 } On 2 FROM"
                        // followed by the cube table.
                        sb2.Append("Non Empty " + field.SqlExpB.Trim() + ".Members On " +  (count++) +  ", \r\n");                        
                    }
                }
                // Drops the comma of the last ", ".
                sb2.Remove(sb2.Length - 2, 1);
                sb2.Append("} On " +  count +  " FROM ");
                sb2.Append(cube);
                return sb2.ToString();
            }
            else//multi dimension key fields, if one is description, it has to match table of the preceding key field
            {
                // Starting lastType at Description rejects a description as the first field, and
                // the equality check forces alternation, so two keys or two descriptions in a row
                // return a warning.
                var lastType = DBManagerDataReaderFieldTypeEnum.Description;
                string lastKeySQL = string.Empty;
                string keyTable = string.Empty;
                StringBuilder sb2 = new StringBuilder("SELECT {} on 0, ");
                foreach (var field in fields)
                {
                    if (field.Type == lastType)
                    {
                        return Localize.Me("Warning: you must add a cube as a field or alternate code and description.");  
                    }
                    // lastKeySQL holds the expression of the previous field of any type, so a
                    // description must repeat exactly the expression of the field just before it.
                    if (field.Type == DBManagerDataReaderFieldTypeEnum.Description && field.SqlExpB != lastKeySQL)
                    {
                        return Localize.Me("Warning: the SQL field of a description must match the one of the preceding code."); 
                    }
                    lastKeySQL = field.SqlExpB;
                    lastType = field.Type;
                    if (field.Type == DBManagerDataReaderFieldTypeEnum.Key)
                    {
                        // Only key fields add to the crossjoin; descriptions just pass validation,
                        // and FROM uses the table of the last key.
                        keyTable = BoardDBConnection.RDBMS.CreateStatement(field.SqlLib, field.SqlTable, dbType);
                        sb2.Append(field.SqlExpB.Trim() + ".Members * \r\n");
                    }
                }
                // Each key line ends with "* \r\n", so removing the character four from the end
                // drops the final asterisk; keys K1, K2 give "SELECT {} on 0, K1.Members *
                // \r\nK2.Members  \r\nOn 1 FROM" plus the table.
                sb2.Remove(sb2.Length - 4, 1);
                sb2.Append("On 1 FROM ");
                sb2.Append(keyTable);
                return sb2.ToString();
            }
        }

        /// <summary>
        /// Returns the column reference for one field, wrapped in a conversion when casting is on
        /// or the field falls in class 3. The field is classed by looking up fieldName among the
        /// dictionary's entities and cubes. The class is then combined with field.SqlType and
        /// conRDBMStype into one switch key; RDBMStype only formats the reference itself.
        /// </summary>
        public static string BuildODBCFieldString(IQueryBuilderField field, string fieldName, int fieldWidth, byte sqlCastMode, byte conRDBMStype, RDBMSType RDBMStype, DataDictionary dd)
        {
            int entityIdx = 0;
            int entityWidth = 0;
            int fieldType = 0; //1:numeric, 2=time, 3=Date or null

            // The first entity whose Extended equals fieldName supplies its index and the width,
            // and index 7 forces the width to 0. With no match, both stay 0, which sends Time
            // fields to class 2 and gives the width-based cases a width of 0.
            foreach (Entity obj in dd.Entities_NormalAll)
            {
                if (obj.Extended.Equals(fieldName))
                {
                    entityIdx = obj.Idx;
                    entityWidth = entityIdx == 7 ? 0 : fieldWidth;
                    break;
                }
            }

            // Assigns the class: Time fields get 4, 5 or 3 by entity index and 2 otherwise, and
            // keys and descriptions get 2. Cube fields get 1, 3 or 2 from the matching cube's data
            // type. Any other field type, or a cube with no match, stays 0.
            switch (field.Type)
            {
                case DBManagerDataReaderFieldTypeEnum.Time:
                    switch (entityIdx)
                    {
                        case 1:
                            fieldType = 4;
                            break;
                        case 6:
                            fieldType = 5;
                            break;
                        case 7:
                            fieldType = 3;
                            break;
                        default:
                            fieldType = 2;
                            break;
                    }
                    break;
                case DBManagerDataReaderFieldTypeEnum.Description:
                case DBManagerDataReaderFieldTypeEnum.Key:
                    fieldType = 2;
                    break;
                case DBManagerDataReaderFieldTypeEnum.Cube:
                    foreach (Cube cube in dd.Cubes)
                    {
                        if (cube.Extended.Equals(fieldName))
                        {
                            switch (cube.DataType)
                            {
                                case DataTypeEnum.Numeric:
                                case DataTypeEnum.Volume:
                                case DataTypeEnum.Time:
                                case DataTypeEnum.Amount:
                                case DataTypeEnum.Seconds:
                                    fieldType = 1;
                                    break;
                                case DataTypeEnum.Date:
                                    fieldType = 3;
                                    break;
                                default:
                                    fieldType = 2;
                                    break;
                            }
                            break;
                        }
                    }
                    break;
            }

            string fieldRef = BoardDBConnection.RDBMS.CreateStatement(field.SqlLib, field.SqlTable, field.SqlField, RDBMStype);
            // Class 3 is converted even with casting off; the other classes are converted only
            // when sqlCastMode is positive.
            if (sqlCastMode > 0 || fieldType == 3)
            {
                // The key packs conRDBMStype times 100, SqlType times 10 and the class. For
                // conRDBMStype 1, SqlType 3 and class 4 it is 134, giving Convert(CHAR(6), ref,
                // 112). Keys from 5112 to 5335 come from conRDBMStype 51 to 53. Keys with no case,
                // including every class 0 or 1 key, leave the reference unchanged.
                switch (conRDBMStype * 100 + field.SqlType * 10 + fieldType)
                {
                    case 423:
                        break;
                    // Classes 3, 4 and 5 yield 8, 6 and 4 characters throughout the switch. Keys
                    // with SqlType 3 format the value with a database function, and keys with
                    // SqlType 1 or 2 take the leftmost characters; key 423 is the exception and
                    // stays unchanged.
                    case 133:
                        fieldRef = "Convert(CHAR(8), " + fieldRef + ", 112)";
                        break;
                    case 134:
                        fieldRef = "Convert(CHAR(6), " + fieldRef + ", 112)";
                        break;
                    case 135: 
                        fieldRef = "Convert(CHAR(4), " + fieldRef + ", 112)";
                        break;
                    case 113:
                    case 123:
                        fieldRef = "Left(" + fieldRef + ", 8)";
                        break;
                    case 114:
                    case 124:
                        fieldRef = "Left(" + fieldRef + ", 6)";
                        break;
                    case 115:
                    case 125:
                        fieldRef = "Left(" + fieldRef + ", 4)";
                        break;
                    case 112:
                    case 132:                         
                        // Trims to the entity width only when it is positive and smaller than
                        // SqlSize: width 10 with SqlSize 20 gives Left(Cast(ref as VARCHAR), 10),
                        // while width 0 or 20 gives the plain cast.
                        fieldRef = entityWidth > 0 && entityWidth < field.SqlSize ?
                            "Left(Cast(" + fieldRef + " as VARCHAR), " + entityWidth.ToString() + ")" :
                            "Cast(" + fieldRef + " as VARCHAR)";
                        break;
                    case 5133:
                    case 5233:
                    case 5333:
                        fieldRef = "Format(" + fieldRef + ",'YYYYMMDD')";
                        break;
                    case 5134:
                    case 5234:
                    case 5334:
                        fieldRef = "Format(" + fieldRef + ",'YYYYMM')";
                        break;
                    case 5135:
                    case 5235:
                    case 5335:
                        fieldRef = "Format(" + fieldRef + ",'YYYY')";
                        break;
                    case 5113:
                    case 5123:
                    case 5213:
                    case 5223:
                    case 5313:
                    case 5323:
                        fieldRef = "Left(" + fieldRef + ", 8)";
                        break;
                    case 5114:
                    case 5124:
                    case 5214:
                    case 5224:
                    case 5314:
                    case 5324:
                        fieldRef = "Left(" + fieldRef + ", 6)";
                        break;
                    case 5115:
                    case 5125:
                    case 5215:
                    case 5225:
                    case 5315:
                    case 5325:
                        fieldRef = "Left(" + fieldRef + ", 4)";
                        break;
                    // Unlike 112 and 132, these class 2 cases and the later ones use entityWidth
                    // as it is, with no check against SqlSize.
                    case 5112:
                    case 5132:
                    case 5212:
                    case 5232:
                    case 5312:
                    case 5332:
                        fieldRef = "Left(" + fieldRef + ", " + entityWidth.ToString() + ")";
                        break;
                    case 233:
                    case 633:
                        fieldRef = "Format(" + fieldRef + ",'YYYYMMDD')";
                        break;
                    case 234:
                    case 634:
                        fieldRef = "Format(" + fieldRef + ",'YYYYMM')";
                        break;
                    case 235:
                    case 635:
                        fieldRef = "Format(" + fieldRef + ",'YYYY')";
                        break;
                    case 213:
                    case 223:
                    case 613:
                    case 623:
                        fieldRef = "Left(" + fieldRef + ", 8)";
                        break;
                    case 214:
                    case 224:
                    case 614:
                    case 624:
                        fieldRef = "Left(" + fieldRef + ", 6)";
                        break;
                    case 215:
                    case 225:
                    case 615:
                    case 625:
                        fieldRef = "Left(" + fieldRef + ", 4)";
                        break;
                    case 212:
                    case 232:
                    case 612:
                    case 632:
                        fieldRef = "Left(" + fieldRef + ", " + entityWidth + ")";
                        break;
                    case 333:
                        fieldRef = "Char(" + fieldRef + ", iso)";
                        break;
                    case 334:
                        // Stripping the dashes turns the ISO yyyy-mm-dd text into yyyymmdd, so the
                        // first six characters are year and month.
                        fieldRef = "Left(Replace(Char(" + fieldRef + ", iso), '-', ''), 6)";
                        break;
                    case 335:
                        fieldRef = "Left(Char(" + fieldRef + ", iso), 4)";
                        break;
                    case 313:
                        fieldRef = "Left(Char(" + fieldRef + "), 8)";
                        break;
                    case 314:
                        fieldRef = "Left(Char(" + fieldRef + "), 6)";
                        break;
                    case 315:
                        fieldRef = "Left(Char(" + fieldRef + "), 4)";
                        break;
                    case 323:
                        fieldRef = "Left(" + fieldRef + ", 8)";
                        break;
                    case 324:
                        fieldRef = "Left(" + fieldRef + ", 6)";
                        break;
                    case 325:
                        fieldRef = "Left(" + fieldRef + ", 4)";
                        break;
                    case 312:
                    case 332:
                        fieldRef = "Left(Char(" + fieldRef + "), " + entityWidth.ToString() + ")";
                        break;
                    case 433:
                        fieldRef = "To_Char(" + fieldRef + ", 'YYYYMMDD')";
                        break;
                    case 434:
                        fieldRef = "To_Char(" + fieldRef + ", 'YYYYMM')";
                        break;
                    case 435:
                        fieldRef = "To_Char(" + fieldRef + ", 'YYYY')";
                        break;
                    case 413:
                        // Substr counts from 1, so Substr(ref, 1, 8) takes the first eight
                        // characters, as Left does in the other branches.
                        fieldRef = "Substr(" + fieldRef + ", 1, 8)";
                        break;
                    case 414:
                        fieldRef = "Substr(" + fieldRef + ", 1, 6)";
                        break;
                    case 415:
                        fieldRef = "Substr(" + fieldRef + ", 1, 4)";
                        break;
                    case 412:
                    case 432:
                        fieldRef = "To_Char(" + fieldRef + ")";
                        break;
                    case 733:
                        fieldRef = "Date_Format(" + fieldRef + ", '%Y%m%d')";
                        break;
                    case 734:
                        fieldRef = "Date_Format(" + fieldRef + ", '%Y%m')";
                        break;
                    case 735:
                        fieldRef = "Date_Format(" + fieldRef + ", '%Y')";
                        break;
                    case 713:
                    case 723:
                        fieldRef = "Left(" + fieldRef + ", 8)";
                        break;
                    case 714:
                    case 724:
                        fieldRef = "Left(" + fieldRef + ", 6)";
                        break;
                    case 715:
                    case 725:
                        fieldRef = "Left(" + fieldRef + ", 4)";
                        break;
                    case 712:
                    case 732:
                        // The reference is converted to utf8 text before it is truncated to the
                        // entity width.
                        fieldRef = "Left(CONVERT(" + fieldRef + " USING utf8), " + entityWidth.ToString() + ")";
                        break;
                }
            }
            // When casting is off and the class is not 3, this is the plain reference from
            // CreateStatement.
            return fieldRef;
        }
    }
}
