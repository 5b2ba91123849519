using BoardBaseClasses;
using BoardSharedStructures.Security;

namespace BoardClientLibrary
{
    /// <summary>What the client's licence allows.</summary>
    public static class LicenseUtils
    {
        /// <summary>Whether the client's licence is of exactly this type; with no licence, never.</summary>
        public static bool IsExactly(LicenseType type)
        {
            var license = BoardContext.Current.ClientLicense;
            string value;
            return license != null && license.GetKeyProperties().TryGetValue("LicenseType", out value) && value == type.ToString();
        }
    }
}
