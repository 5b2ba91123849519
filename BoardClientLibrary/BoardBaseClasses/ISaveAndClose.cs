namespace BoardBaseClasses
{
    /// <summary>A workspace tab's content that may hold unsaved changes.</summary>
    public interface ISaveAndClose
    {
        /// <summary>False to keep the tab open (the user cancelled, or saving failed).</summary>
        bool CanClose();

        void Close();

        bool Save();
    }
}
