/*
 * Asks the user to confirm exit and records which button was pressed in Result, which stays at
 * MessageBoxResult.None if neither Yes nor No was clicked. Its checkbox shows the inverse of the
 * AskExitConfirmation setting and writes every change back to the settings, saving them
 * immediately.
 */
using System.Windows;
using System.Windows.Controls;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardUtilities;

namespace TelriVio
{
  /// <summary>
  /// Interaction logic for ExitConfirmationDialog.xaml
  /// </summary>
  public partial class ExitConfirmationDialog : BoardBindableUserControl
  {
    private MessageBoxResult _result;

    public Button YesButton
    {
      get { return ButtonYes; }
    }

    public Button NoButton
    {
      get { return ButtonNo; }
    }

    public MessageBoxResult Result
    {
      get { return _result; }
      private set { _result = value; }
    }

    public ExitConfirmationDialog()
    {
      InitializeComponent();
    }

    protected override void OnInitialized(System.EventArgs e)
    {
      base.OnInitialized(e);
      // The box is ticked when confirmation is currently turned off.
      if (ClientSettings.Default.AskExitConfirmation)
      {
        DontShowAgainCheckbox.IsChecked = false;
      }
      else
      {
        DontShowAgainCheckbox.IsChecked = true;
      }
    }

    private void ButtonYes_Click(object sender, RoutedEventArgs e)
    {
      Result = MessageBoxResult.Yes;
    }

    private void ButtonNo_Click(object sender, RoutedEventArgs e)
    {
      Result = MessageBoxResult.No;
    }

    /// <summary>
    /// Nullable IsChecked is cast to bool, so this expects a two-state checkbox; the setting is
    /// saved on every change, not when the dialog closes.
    /// </summary>
    private void DontShowAgain_Checked(object sender, RoutedEventArgs e)
    {
      if ((bool) DontShowAgainCheckbox.IsChecked)
      {
        ClientSettings.Default.AskExitConfirmation = false;
      }
      else
      {
        ClientSettings.Default.AskExitConfirmation = true;
      }

      ClientSettings.Default.Save(true);
    }
  }
}
