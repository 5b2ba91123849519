/*
 * Main window commands that only broadcast NewOperationRequestMessage, with NewConnection or
 * NewXtract as the operation type, plus the image paths for their buttons.
 */
using BoardClientLibrary;  
using System.Windows;
using BoardSharedStructures;
using GalaSoft.MvvmLight.Command;

namespace TelriVio.Adapters
{
  public class MainWindowViewModel : AdapterViewModelBase
  {
    public RelayCommand NewConnectionCommand { get; private set; }
    public RelayCommand NewXtractCommand { get; private set; }

    public MainWindowViewModel()
    {
      // The message carries only the operation type. SelectedAdapter and Name stay unset, unlike
      // the same message sent by NewElementViewModel.
      this.NewConnectionCommand = new RelayCommand(() => this.MessengerInstance.Send(
      new NewOperationRequestMessage()
      {
        OperationType = BoardConnectorOperationType.NewConnection
      }));
      this.NewXtractCommand = new RelayCommand(() => this.MessengerInstance.Send(
        new NewOperationRequestMessage()
        {
          OperationType = BoardConnectorOperationType.NewXtract
        }));
    }

    /// <summary>
    /// Pack URIs resolve images compiled into the TelriVio assembly at this path.
    /// </summary>
    public string NewConnImageSource
    {
      get
      {
        return "pack://application:,,,/TelriVio;component/EvvaRex/Adapters/BoardConnectorView/View/Images/NewConn.png";
      }
    }
    /// <summary>
    /// Same pack URI form as NewConnImageSource, pointing at the extract image in the same folder.
    /// </summary>
    public string NewXtractImageSource
    {
      get
      {
        return "pack://application:,,,/TelriVio;component/EvvaRex/Adapters/BoardConnectorView/View/Images/NewXtract.png";
      }
    }
  }
}
