using System;
using BoardSharedStructures.Licensing;

namespace BoardSharedStructures.Security
{
    /// <summary>The kinds of licence, from the most limited to the fullest.</summary>
    public enum LicenseType
    {
        TRIAL,
        Mobile,
        Valet,
        Board,
        Enterprise,
        FULL_ACCESS,
        Developer
    }

    /// <summary>What the client's licence grants. Without a licence nothing is granted.</summary>
    public static class LicenseUtils
    {
        /// <summary>Reads the client's licence; the client sets it at its start. Null (or unset): no licence.</summary>
        public static Func<ClientLicense> CurrentLicense { get; set; }

        private static LicenseType? Current
        {
            get
            {
                var license = CurrentLicense == null ? null : CurrentLicense();
                string type;
                LicenseType value;
                if (license == null || !license.GetKeyProperties().TryGetValue("LicenseType", out type) || !Enum.TryParse(type, out value))
                    return null;
                return value;
            }
        }

        public static bool IsAtLeast(LicenseType type)
        {
            var current = Current;
            return current.HasValue && current.Value >= type;
        }

        public static bool IsExactly(LicenseType type)
        {
            return Current == type;
        }
    }
}
