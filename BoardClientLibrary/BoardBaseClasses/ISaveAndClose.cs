namespace BoardBaseClasses
{
    /// <summary>Content of a workspace tab, which the workspace asks before closing it and tells to save.</summary>
    public interface ISaveAndClose
    {
        /// <summary>False when the content must stay open (e.g. the user cancelled saving it).</summary>
        bool CanClose();

        void Close();

        bool Save();
    }
}
