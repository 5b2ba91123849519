/*
 * Backs the step where the user names a new connection or extract and picks an adapter type. The
 * operation type is fixed at construction and drives Title. Next sends a
 * NewOperationRequestMessage that repeats the operation type and adds the chosen adapter type and
 * name. The main window sends this same message type carrying only the operation type.
 */
using BoardSharedStructures;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;

namespace TelriVio.Adapters
{
	public class NewElementViewModel : ViewModelBase
	{
		private BoardConnectorOperationType _operationRequest;
		private BoardConnectorExtractionType _selectedAdapter;
		private string _name;

		public RelayCommand NextCommand { private set; get; }
		public RelayCommand DeleteCommand { get; private set; }

		public NewElementViewModel(BoardConnectorOperationType operationRequest)
		{
			this.OperationRequest = operationRequest;
			this.NextCommand = new RelayCommand(() => this.DoNext());
			this.DeleteCommand = new RelayCommand(() => this.DoCancel());
		}

		public BoardConnectorExtractionType SelectedAdapter
		{
			get
			{
				return _selectedAdapter;
			}
			set
			{
				_selectedAdapter = value;
			}
		}
		public BoardConnectorOperationType OperationRequest
		{
			get
			{
				return _operationRequest;
			}
			set
			{
				_operationRequest = value;
			}
		}
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
			}
		}
		public string Title
		{
			get
			{
				// Maps the operation to a heading; for example, NewXtract gives "Create Extract",
				// and any value other than the two cases gives an empty title.
				switch (this.OperationRequest)
				{
					case BoardConnectorOperationType.NewConnection:
						return "Create Connection";
					case BoardConnectorOperationType.NewXtract:
						return "Create Extract";
					default:
						return "";
				}
			}
		}

		private void DoNext()
		{
			this.MessengerInstance.Send(
				new NewOperationRequestMessage()
				{
					OperationType = this.OperationRequest,
					SelectedAdapter = this.SelectedAdapter,
					Name = this.Name
				});
		}
		private void DoCancel()
		{
		}
	}
}
