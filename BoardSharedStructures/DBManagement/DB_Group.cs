using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BoardSharedStructures.DBManagement
{
    /// <summary>A named group of database objects (cubes, entities, protocols) as the DB Manager lists them; Items holds their indexes.</summary>
    [Serializable]
    public class DB_Group
    {
        public DB_Group() { }

        public DB_Group(string description)
        {
            Description = description;
        }

        [XmlAttribute] public string Description { get; set; }

        [XmlElement("Item")] public List<int> Items { get; set; } = new List<int>();
    }
}

namespace BoardUtilities
{
    /// <summary>What is to be done on the server for a changed item of a DB Manager list.</summary>
    public enum DBActionEnum
    {
        NoAction,
        Add,
        Edit,
        Save,
        Delete,
        DeleteFromDB
    }
}
