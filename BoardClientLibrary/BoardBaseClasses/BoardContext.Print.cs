namespace BoardBaseClasses
{
    public partial class BoardContext
    {
        /// <summary>Whether the connected user's security profile denies printing and exporting; nothing is denied offline.</summary>
        public bool DenyExportAndPrint
        {
            get { return IsConnected && BoardServerInterface.BoardServerInterface.IsExportAndPrintDenied(); }
        }
    }
}
