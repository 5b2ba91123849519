using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BoardSharedStructures.Security;

namespace BoardClientLibrary.Utilities
{
    public static class SecurityUtils
    {
        /// <summary>The users and groups as tab-separated text, one a line with its profile, licence and administration right.</summary>
        public static string ExportAuthObjects(List<BoardAuthenticationObject> users, List<BoardSecurityProfile> profiles)
        {
            var text = new StringBuilder("Name\tType\tProfile\tLicense\tAdministrator\r\n");
            foreach (var user in users.OrderBy(u => u.Name))
            {
                var profile = profiles.FirstOrDefault(p => p.ProfileName == user.CommonProfile);
                text.AppendFormat("{0}\t{1}\t{2}\t{3}\t{4}\r\n", user.Name, user.TypeDescription, user.CommonProfile,
                    profile == null ? "" : profile.License.ToString(), profile != null && profile.IsAdmin);
            }
            return text.ToString();
        }

        /// <summary>The languages a profile's capsules can take: none (""), the cultures, and the current one if it is none of them.</summary>
        public static List<string> GetAllLanguages(string current)
        {
            var languages = new List<string> { "" };
            languages.AddRange(CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(c => c.Name).OrderBy(n => n));
            if (!string.IsNullOrEmpty(current) && !languages.Contains(current))
                languages.Add(current);
            return languages;
        }
    }
}
