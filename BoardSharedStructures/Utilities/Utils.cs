namespace BoardUtilities
{
    public static partial class Utils
    {
        /// <summary>"DOMAIN\user" gives "user".</summary>
        public static string RemoveDomain(string userName)
        {
            int slash = userName.LastIndexOf('\\');
            return slash < 0 ? userName : userName.Substring(slash + 1);
        }
    }
}
