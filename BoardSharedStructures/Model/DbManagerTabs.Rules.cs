using System;
using System.Collections.Generic;
using BoardSharedStructures.DBManagement;

namespace BoardSharedStructures
{
    /// <summary>A rule of a database: the formula each member of an entity is computed with.</summary>
    [Serializable]
    public class RecordRule
    {
        public int RuleIdx { get; set; }

        public int Idx
        {
            get { return RuleIdx; }
        }

        public string Title { get; set; }
        public int EntityIdx { get; set; }
        /// <summary>Whether a user with a full-access licence made the rule (the others come with the database).</summary>
        public bool IsUserCreated { get; set; }
        public RuleElementType[] RuleElement { get; set; } = new RuleElementType[0];
    }

    /// <summary>The formula of one member; two are the same when they are of the same member.</summary>
    [Serializable]
    public class RuleElementType
    {
        public int ElementIdx { get; set; }
        public string Formula { get; set; } = string.Empty;

        public override bool Equals(object obj)
        {
            var other = obj as RuleElementType;
            return other != null && other.ElementIdx == ElementIdx;
        }

        public override int GetHashCode()
        {
            return ElementIdx;
        }
    }

    /// <summary>The rules of a database with the groups the DB Manager lists them in.</summary>
    [Serializable]
    public class RulesXmlList
    {
        public List<DB_Group> Groups { get; set; } = new List<DB_Group>();
        public List<RecordRule> Records { get; set; } = new List<RecordRule>();
    }
}
