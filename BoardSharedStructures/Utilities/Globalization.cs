using System.Globalization;

namespace BoardUtilities.Globalization
{
    /// <summary>The culture the client runs in, chosen in the options from the ones it offers.</summary>
    public static class LocalizationManager
    {
        public static CultureInfo[] AvailableCultures { get; } =
        {
            CultureInfo.GetCultureInfo("en-US"), CultureInfo.GetCultureInfo("en-GB"), CultureInfo.GetCultureInfo("it-IT"),
            CultureInfo.GetCultureInfo("de-DE"), CultureInfo.GetCultureInfo("fr-FR"), CultureInfo.GetCultureInfo("es-ES")
        };

        /// <summary>The culture set at the start; a change of language applies from the next start.</summary>
        public static CultureInfo CurrentCulture { get; set; } = CultureInfo.GetCultureInfo("en-US");
    }
}
