/*
 * A picker dialog that works on the corporate colour view model it is given. OK adds the chosen
 * colour, opacity and popup text, and validation blocks OK with a message when the view model
 * already holds that colour.
 */
using System.Windows;
using System.Windows.Controls;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for CustomColorPicker.xaml
    /// </summary>
    public partial class CustomColorPicker : UserControl, IDialogWithValidation
    {
        public Button OkButton { get { return ButtonOk; } }
        public Button CancelButton { get { return ButtonCancel; } }

        public CustomColorPicker(CorporateColorViewModel corporateColorViewModel)
        {
            InitializeComponent();
            // The view model comes from the caller, so colours added here appear in the caller's
            // list.
            this.DataContext = corporateColorViewModel;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            ((CorporateColorViewModel) DataContext).AddColor(SpectrumSolidColorPicker.SelectedColor, SpectrumSolidColorPicker.SolidOpacity, PopupText.Text);
        }

        public bool IsDialogValid(Button sender, BoardModalWindow win)
        {
            // Cancel always passes; OK fails when ExistingColor reports a match for the chosen
            // colour, opacity and text.
            if (sender == OkButton && ((CorporateColorViewModel)DataContext).ExistingColor(SpectrumSolidColorPicker.SelectedColor, SpectrumSolidColorPicker.SolidOpacity, PopupText.Text))
            {
                BoardUtilities.BoardMessageBox.Show(BoardUtilities.Globalization.Localize.Me("Color already existing."), BoardUtilities.Globalization.Localize.Me("Info"));
                return false;
            }
            return true;
        }
    }
}
