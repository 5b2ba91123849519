namespace BoardUtilities.Globalization
{
    public static partial class Localize
    {
        /// <summary>A text of a capsule (e.g. a screen's name) in the user's language; here as written.</summary>
        public static string Capsule(string text)
        {
            return text;
        }
    }
}
