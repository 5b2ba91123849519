namespace BoardUtilities.Globalization
{
    /// <summary>
    /// Gives the client's texts in the user's language. The client ships its texts in English only,
    /// so a text is shown as written.
    /// </summary>
    public static partial class Localize
    {
        public static string Me(this string text)
        {
            return text;
        }

        /// <summary>A text of a capsule (e.g. a screen's name): in design mode as written, otherwise in the user's language, here also as written.</summary>
        public static string CapsuleWithCheckDesignMode(string text)
        {
            return text;
        }

        /// <summary>A text a capsule shows, in the capsule's language (the client has the one).</summary>
        public static string Capsule(string text)
        {
            return Me(text);
        }
    }
}
