namespace TelriVio
{
    using System.Windows.Controls;

    /// <summary>
    /// Dynamic combobox control.
    /// </summary>
    public partial class BoardDynaCombobox : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BoardDynaCombobox" /> class.
        /// </summary>
        public BoardDynaCombobox()
        {
            this.InitializeComponent();
        }
    }
}
