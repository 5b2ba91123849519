namespace BoardClientLibrary
{
    public static partial class BoardClientUtils
    {
        /// <summary>The built-in periods take entity indexes 1 to 7; 8 to 10 are the time entities a database defines itself.</summary>
        public static bool IsCustomTimeEntity(int entityIdx)
        {
            return entityIdx >= 8 && entityIdx <= 10;
        }
    }
}

namespace BoardClientLibrary
{
    public enum OfficeApplication
    {
        Excel,
        Word
    }

    public enum OfficeVersion
    {
        NoOffice,
        OpenOffice,
        Office11,
        Office12,
        Office14,
        Office15
    }

    public static partial class BoardClientUtils
    {
        /// <summary>The Office version that opens the application's documents, from the shell's registration of it.</summary>
        public static OfficeVersion FindOfficeVersion(OfficeApplication application)
        {
            using (var key = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(application + ".Application\\CurVer"))
            {
                var current = key == null ? null : key.GetValue(null) as string;
                if (current == null)
                    return Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("soffice.StarCalcDocument.6") != null ? OfficeVersion.OpenOffice : OfficeVersion.NoOffice;
                int number;
                int.TryParse(current.Substring(current.LastIndexOf('.') + 1), out number);
                return number >= 15 ? OfficeVersion.Office15 : number == 14 ? OfficeVersion.Office14 : number == 12 ? OfficeVersion.Office12 : OfficeVersion.Office11;
            }
        }
    }
}
