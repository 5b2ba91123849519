/*
 * Turns a data dictionary into the flat lists of field items that a DB manager reader picks from,
 * in an ASCII form and an ODBC form built by the same rules. Each entity becomes a Code or Date
 * item, with or without a Description item depending on its Idx, and cubes follow, listed group by
 * group. A shared base class holds width, the used flag and read mode and raises change
 * notifications. The ASCII branch adds position, divisor and parsed text, while the ODBC branch
 * adds the SQL source column, flags and layout position. Both containers write the group name onto
 * the dictionary's own Cube objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using BoardSharedStructures;
using BoardServerInterface;
using BoardUtilities;
using System.Windows;
using BoardSharedStructures.FastTrack;
using BoardClientLibrary;
using BoardSilverlightSharedStructures;

namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// The item list is built once, in the constructor; List returns the live list, so callers that
    /// add to or reorder it change this container's contents.
    /// </summary>
    public class MDBEntitiesContainer
    {
        List<MDBAbstractItem> list = new List<MDBAbstractItem>();

        public MDBEntitiesContainer(DataDictionary dd)
        {
            foreach (Entity entity in dd.EntitiesDisplayFlatListForDBManager)
            {
                // Entities with Idx above 10 get Code and Description items. At 10 or below, a
                // custom time entity gets Date and Description, and any other entity gets Date
                // plus Description unless its Idx is 7. Example: Idx 12 gives Code and Desc, and a
                // non-custom Idx 7 gives only Date.
                if (entity.Idx > 10)
                {
                    list.Add(new MDBAsciiEntity(entity, DBManagerDataReaderFieldTypeEnum.Code));
                    list.Add(new MDBAsciiEntity(entity, DBManagerDataReaderFieldTypeEnum.Description));
                    continue;
                }

                if (BoardClientUtils.IsCustomTimeEntity(entity.Idx))
                {
                    list.Add(new MDBAsciiEntity(entity, DBManagerDataReaderFieldTypeEnum.Date));
                    list.Add(new MDBAsciiEntity(entity, DBManagerDataReaderFieldTypeEnum.Description));
                    continue;
                }

                list.Add(new MDBAsciiEntity(entity, DBManagerDataReaderFieldTypeEnum.Date));

                if (entity.Idx != 7)
                    list.Add(new MDBAsciiEntity(entity, DBManagerDataReaderFieldTypeEnum.Description));
            }

            // Cubes appear in group order, then in each group's item order. A cube in no group is
            // not listed, and an index with no matching cube is skipped. The group name with a
            // trailing space is written onto the dictionary's Cube itself, so a cube in two groups
            // yields two items that both show the last group's name.
            foreach (BoardSharedStructures.DBManagement.DB_Group group in dd.CubeGroups)
            {
                foreach (int cubeIdx in group.Items)
                {
                    foreach (Cube cube in dd.Cubes)
                    {
                        if (cubeIdx == cube.Idx)
                        {
                            cube.AssignedGroup = group.Description + " ";
                            list.Add(new MDBAsciiCube(cube));
                            break;
                        }
                    }
                }
            }
        }

        public List<MDBAbstractItem> List
        {
            get { return list; }
        }
    }



    /// <summary>
    /// Applies the same entity and cube rules as MDBEntitiesContainer but produces ODBC items, and
    /// it also writes AssignedGroup onto the shared Cube objects.
    /// </summary>
    public class MDBODBCEntitiesContainer
    {

        List<MDBAbstractItem> list = new List<MDBAbstractItem>();

        public MDBODBCEntitiesContainer(DataDictionary dd)
        {
            list = new List<MDBAbstractItem>();

            foreach (Entity entity in dd.EntitiesDisplayFlatListForDBManager)
            {
                if (entity.Idx > 10)
                {
                    list.Add(new MDBODBCEntity(entity, DBManagerDataReaderFieldTypeEnum.Code));
                    list.Add(new MDBODBCEntity(entity, DBManagerDataReaderFieldTypeEnum.Description));
                    continue;
                }

                if (BoardClientUtils.IsCustomTimeEntity(entity.Idx))
                {
                    list.Add(new MDBODBCEntity(entity, DBManagerDataReaderFieldTypeEnum.Date));
                    list.Add(new MDBODBCEntity(entity, DBManagerDataReaderFieldTypeEnum.Description));
                    continue;
                }

                list.Add(new MDBODBCEntity(entity, DBManagerDataReaderFieldTypeEnum.Date));

                if (entity.Idx != 7)
                    list.Add(new MDBODBCEntity(entity, DBManagerDataReaderFieldTypeEnum.Description));
            }

            foreach (BoardSharedStructures.DBManagement.DB_Group group in dd.CubeGroups)
            {
                foreach (int cubeIdx in group.Items)
                {
                    foreach (Cube cube in dd.Cubes)
                    {
                        if (cubeIdx == cube.Idx)
                        {
                            cube.AssignedGroup = group.Description + " ";
                            list.Add(new MDBODBCCube(cube));
                            break;
                        }
                    }
                }
            }
        }

        public List<MDBAbstractItem> List
        {
            get { return list; }
        }
    }


    /// <summary>
    /// Width and IsUsed raise PropertyChanged, while Mode and StringMode change the same mode field
    /// without raising it.
    /// </summary>
    public abstract class MDBAbstractItem : INotifyPropertyChanged
    {
        protected MDBAbstractItem() { }
        public String GroupName { set; get; }
        public abstract String Name { get; }
        public abstract int Idx { get; }
        public abstract String StringType { get; }

        DBManagerReadTypeEnum m_Mode;

        short m_Width;
        public short Width
        {
            get { return m_Width; }
            // Negative widths are stored as 0, so -3 becomes 0.
            set
            {
                m_Width = (short)((value < 0) ? 0 : value);
                this.NotifyPropertyChanged("Width");
            }
        }

        private bool m_isUsed = false;
        public bool IsUsed
        {
            get { return m_isUsed; }
            set
            {
                m_isUsed = value;
                this.NotifyPropertyChanged("IsUsed");
            }
        }

        /// <summary>
        /// NonSerialized on the event's backing field keeps its subscribers out of serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }


        /// <summary>
        /// Reading gives an empty string for None, the Append label for Append, and the Replace
        /// label for any other mode. Writing compares the value with the current localized texts:
        /// empty sets None, the Append label sets Append, and any other string, including unknown
        /// text, sets Replace.
        /// </summary>
        public String StringMode
        {
            get
            {
                switch (m_Mode)
                {
                    case DBManagerReadTypeEnum.None:
                        return String.Empty;
                    case DBManagerReadTypeEnum.Append:
                        return BoardUtilities.Globalization.Localize.Me("Append");
                    default:
                        return BoardUtilities.Globalization.Localize.Me("Replace");
                }
            }
            set
            {
                if (value == String.Empty)
                    m_Mode = DBManagerReadTypeEnum.None;
                else if (value == BoardUtilities.Globalization.Localize.Me("Append"))
                    m_Mode = DBManagerReadTypeEnum.Append;
                else
                    m_Mode = DBManagerReadTypeEnum.Replace;
            }
        }
        public abstract DBManagerDataReaderFieldTypeEnum Type { get; }
        public abstract String AssignedGroup { get; }
        public DBManagerReadTypeEnum Mode
        {
            get { return m_Mode; }
            set
            {
                m_Mode = value;
            }
        }
    }

    /// <summary>
    /// Start clamps negatives to 0 and notifies like Width, ParsedText also notifies, and DivideBy
    /// does not.
    /// </summary>
    public abstract class MDBAsciiAbstractItem : MDBAbstractItem, IMDBItem
    {
        protected MDBAsciiAbstractItem() : base()
        {
        }

        short m_Start = 0;
        public short Start
        {
            get { return m_Start; }
            set
            {
                m_Start = (short)((value < 0) ? 0 : value);
                this.NotifyPropertyChanged("Start");
            }
        }

        public double DivideBy { get; set; }

        string m_ParsedText = string.Empty;
        public string ParsedText
        {
            get
            {
                return m_ParsedText;
            }
            set
            {
                m_ParsedText = value;
                this.NotifyPropertyChanged("ParsedText");
            }
        }
    }

    /// <summary>
    /// Name and Idx come from the entity's CoreEntity, while AssignedGroup comes from the outer
    /// entity.
    /// </summary>
    public class MDBAsciiEntity : MDBAsciiAbstractItem
    {
        Entity m_Entity;
        DBManagerDataReaderFieldTypeEnum m_Type;

        public MDBAsciiEntity(Entity entity, DBManagerDataReaderFieldTypeEnum type) : base()
        {
            m_Entity = entity;
            m_Type = type;

            // Code and Date items take the code width and Description items take the description
            // width; going through the Width setter clamps a negative value to 0.
            if (m_Type == DBManagerDataReaderFieldTypeEnum.Code || m_Type == DBManagerDataReaderFieldTypeEnum.Date)
                this.Width = (short)m_Entity.CoreEntity.CodeWidth;
            else
                this.Width = (short)m_Entity.CoreEntity.DescWidth;
        }

        public override String AssignedGroup
        {
            get { return m_Entity.AssignedGroup; }
        }

        public override DBManagerDataReaderFieldTypeEnum Type
        {
            get { return m_Type; }
        }

        public override String Name
        {
            get { return m_Entity.CoreEntity.Description; }
        }

        public override int Idx
        {
            get { return m_Entity.CoreEntity.Idx; }
        }

        public override String StringType
        {
            get
            {
                // Any type other than Code and Description is labelled Date.
                switch (m_Type)
                {
                    case DBManagerDataReaderFieldTypeEnum.Code:
                        return BoardUtilities.Globalization.Localize.Me("Code");
                    case DBManagerDataReaderFieldTypeEnum.Description:
                        return BoardUtilities.Globalization.Localize.Me("Desc");
                    default:
                        return BoardUtilities.Globalization.Localize.Me("Date");
                }
            }
        }
    }

    /// <summary>
    /// Width is never set here, so a cube item starts at 0; replacing Cube changes Idx, Name and
    /// AssignedGroup together, since all three read the wrapped cube.
    /// </summary>
    public class MDBAsciiCube : MDBAsciiAbstractItem
    {
        Cube m_Cube;
        public MDBAsciiCube(Cube cube)
            : base()
        {
            m_Cube = cube;
        }

        public override int Idx
        {
            get { return m_Cube.Idx; }
        }

        public override DBManagerDataReaderFieldTypeEnum Type
        {
            get { return DBManagerDataReaderFieldTypeEnum.Cube; }
        }

        public override String AssignedGroup
        {
            get { return m_Cube.AssignedGroup; }
        }

        public override String Name
        {
            get { return m_Cube.Extended; }
        }

        public override String StringType
        {
            get { return BoardUtilities.Globalization.Localize.Me("Cube"); }
        }

        public Cube Cube
        {
            get { return m_Cube; }
            set { m_Cube = value; }
        }
    }




    /// <summary>
    /// Holds the SQL side of an ODBC field: library, table, field and expression, column size and
    /// type, the sum and IN flags, an optional extra option and a layout position. Only SqlExpB
    /// raises PropertyChanged.
    /// </summary>
    public abstract class MDBODBCAbstractItem : MDBAbstractItem, IQueryBuilderField
    {
        string m_SqlLib = string.Empty;
        string m_SqlField = string.Empty;
        string m_SqlExpB = string.Empty;
        string m_SqlTable = string.Empty;
        bool m_FlagSum = false;
        bool m_FlagIN = false;

        public int SqlSize { get; set; }
        public bool FlagSum
        {
            get { return m_FlagSum; }
            set
            {
                m_FlagSum = value;
            }
        }

        public bool FlagIN
        {
            get { return m_FlagIN; }
            set
            {
                m_FlagIN = value;
            }
        }

        protected DBManagerRolapMoreOpt moreOpt;
        public DBManagerRolapMoreOpt MoreOpt
        {
            get { return moreOpt; }
            set { moreOpt = value; }
        }
        /// <summary>
        /// Visible only while FlagSum is set; Hidden keeps the element's layout space, unlike
        /// Collapsed. Changing FlagSum raises no notification, so a binding sees the new value only
        /// when it reads again.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                if (m_FlagSum)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }
        /// <summary>
        /// Follows the same rule as Visibility, driven by FlagIN.
        /// </summary>
        public Visibility VisibilityIN
        {
            get
            {
                if (m_FlagIN)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }
        public string SqlLib
        {
            get { return m_SqlLib; }
            set { m_SqlLib = value; }
        }
        public string SqlField
        {
            get { return m_SqlField; }
            set { m_SqlField = value; }
        }
        public string SqlExpB
        {
            get { return m_SqlExpB; }
            set
            {
                m_SqlExpB = value;
                this.NotifyPropertyChanged("SqlExpB");
            }
        }
        public string SqlTable
        {
            get { return m_SqlTable; }
            set { m_SqlTable = value; }
        }
        public int RdbTblLeft { get; set; }
        public int RdbTblTop { get; set; }
        public int SqlType { get; set; }

        /// <summary>
        /// Each read returns a new TableHeader built from SqlLib and SqlTable. Writing copies Name
        /// into the table and Lib into the library, and a null value throws NullReferenceException.
        /// </summary>
        public TableHeader TableHeader
        {
            get
            {
                return new TableHeader(m_SqlLib, m_SqlTable);
            }
            set
            {
                m_SqlTable = value.Name;
                m_SqlLib = value.Lib;
            }
        }
    }

    public class MDBODBCEntity : MDBODBCAbstractItem
    {
        readonly Entity m_Entity;
        readonly DBManagerDataReaderFieldTypeEnum m_Type;

        public MDBODBCEntity(Entity entity, DBManagerDataReaderFieldTypeEnum type)
            : base()
        {
            m_Entity = entity;
            m_Type = type;

            // Only Code items take the code width; Date and Description items both take the
            // description width.
            if (m_Type == DBManagerDataReaderFieldTypeEnum.Code)
                this.Width = (short)m_Entity.CoreEntity.CodeWidth;
            else
                this.Width = (short)m_Entity.CoreEntity.DescWidth;
        }

        public override String AssignedGroup
        {
            get { return m_Entity.AssignedGroup; }
        }

        public override DBManagerDataReaderFieldTypeEnum Type
        {
            get { return m_Type; }
        }

        public override String Name
        {
            get { return m_Entity.CoreEntity.Description; }
        }

        public override int Idx
        {
            get { return m_Entity.CoreEntity.Idx; }
        }

        public override String StringType
        {
            get
            {
                switch (m_Type)
                {
                    case DBManagerDataReaderFieldTypeEnum.Code:
                        return BoardUtilities.Globalization.Localize.Me("Code");
                    case DBManagerDataReaderFieldTypeEnum.Description:
                        return BoardUtilities.Globalization.Localize.Me("Desc");
                    default:
                        return BoardUtilities.Globalization.Localize.Me("Date");
                }
            }
        }
    }

    /// <summary>
    /// Stands for no entity or cube: empty name and group, Idx 0 and type None.
    /// </summary>
    public class MDBODBCNone : MDBODBCAbstractItem
    {
        public override String AssignedGroup
        {
            get { return String.Empty; }
        }

        public override String Name
        {
            get { return String.Empty; }
        }

        public override int Idx
        {
            get { return 0; }
        }

        public override String StringType
        {
            get { return BoardUtilities.Globalization.Localize.Me("None"); }
        }

        public override DBManagerDataReaderFieldTypeEnum Type
        {
            get { return DBManagerDataReaderFieldTypeEnum.None; }
        }
    }

    /// <summary>
    /// Reports MoreOpt, so SortFields places these items after all cubes and a saved reader rebuilds
    /// them when it is opened again. Idx is always 0, so no description is ever placed after one by Idx.
    /// </summary>
    public class MDBODBCMoreOpt : MDBODBCAbstractItem
    {
        public MDBODBCMoreOpt(DBManagerRolapMoreOpt type)
            : base()
        {
            moreOpt = type;
        }

        public override String AssignedGroup
        {
            get { return String.Empty; }
        }

        public override DBManagerDataReaderFieldTypeEnum Type
        {
            get { return DBManagerDataReaderFieldTypeEnum.MoreOpt; }
        }

        public override String Name
        {
            get { return EnumUtils.GetDescription(moreOpt); }
        }

        public override int Idx
        {
            get { return 0; }
        }

        public override String StringType
        {
            get { return BoardUtilities.Globalization.Localize.Me("More"); }
        }
    }

    /// <summary>
    /// Mirrors MDBAsciiCube on the ODBC side: Idx, Name and AssignedGroup read the wrapped cube,
    /// and Width stays 0.
    /// </summary>
    public class MDBODBCCube : MDBODBCAbstractItem
    {
        Cube m_Cube;
        public MDBODBCCube(Cube cube)
            : base()
        {
            m_Cube = cube;
        }

        public override String AssignedGroup
        {
            get { return m_Cube.AssignedGroup; }
        }

        public override int Idx
        {
            get { return m_Cube.Idx; }
        }

        public override DBManagerDataReaderFieldTypeEnum Type
        {
            get { return DBManagerDataReaderFieldTypeEnum.Cube; }
        }

        public override String Name
        {
            get { return m_Cube.Extended; }
        }

        public override String StringType
        {
            get { return BoardUtilities.Globalization.Localize.Me("Cube"); }
        }

        public Cube Cube
        {
            get { return m_Cube; }
            set { m_Cube = value; }
        }
    }
}
