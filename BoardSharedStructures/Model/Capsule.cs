using System;

namespace BoardSharedStructures
{
    public enum SECURITYTOKENACTION
    {
        OPEN,
        EDIT
    }

    /// <summary>A document of screens.</summary>
    [Serializable]
    public partial class Capsule
    {
        /// <summary>Hash (Utils.ComputeHash) of the password that opens the capsule; empty when it has none.</summary>
        public string OpeningSecurityToken { get; set; }

        /// <summary>Hash of the password that lets the capsule be changed; empty when it has none.</summary>
        public string EditingSecurityToken { get; set; }
    }

    /// <summary>A page of a capsule: its layouts share the screen's database and selection.</summary>
    [Serializable]
    public partial class Screen
    {
        public string DefaultDatabase { get; set; }

        /// <summary>The selection the screen's layouts run with.</summary>
        public ClientFilters Filters { get; set; } = new ClientFilters();
    }
}
