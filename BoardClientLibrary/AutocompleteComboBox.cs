using System.Windows.Controls;

namespace BoardClientLibrary
{
    /// <summary>A combo box the user can type in: the first item that starts with the typed text is selected.</summary>
    public class AutocompleteComboBox : ComboBox
    {
        public AutocompleteComboBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = true;
        }
    }
}
