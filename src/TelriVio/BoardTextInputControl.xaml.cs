using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using BoardUtilities.Developer;
using BoardClientLibrary;

namespace TelriVio
{
	/// <summary>
	/// Helps the user perform some simple data input
	/// </summary>
	public partial class BoardTextInputControl : UserControl, INotifyPropertyChanged
	{
		#region Members
		private string m_Response = "";
		#endregion // Member Variables

		#region Properties
		/// <summary>
		/// Stores the answers from the questions raised
		/// </summary>
		public string Response
		{
			get { return m_Response; }
			set
			{
				m_Response = value;
				NotifyPropertyChanged("Response");
			}
		}

		/// <summary>
		/// The caller wires these up to close the prompt; with hideCancel the Cancel button is only
		/// collapsed, not left out of this array.
		/// </summary>
		public Button[] GetClosingButtons()
		{
			return new Button[] { _okButton, _cancelButton };
		}
		public Button OKButton
		{
			get { return _okButton; }
		}
		#endregion // Properties

		/// <summary>
		/// Constructor for a basic input
		/// </summary>
		/// <param name="answer">The message to be displayed</param>
		public BoardTextInputControl(string answer, bool hideCancel)
		{
			// DataContext is set before InitializeComponent, so the XAML binding to Response finds
			// this control as its source.
			this.DataContext = this;
			InitializeComponent();
			_Answer.Text = answer;
			if (hideCancel)
			{
				_cancelButton.Visibility = Visibility.Collapsed;
			}
		}
		/// <summary>
		/// Constructor for a basic input with a default answer.
		/// </summary>
		/// <param name="answer">The message to be displayed</param>
		/// <param name="response">Default response</param>
		public BoardTextInputControl(string answer, string response, bool hideCancel)
		{
			this.DataContext = this;
			InitializeComponent();
			_Answer.Text = answer;
			// The default response goes in before SelectAll, so the user's typing replaces it.
			this.Response = response;
			_ResponseBox.SelectAll();
			if (hideCancel)
			{
				_cancelButton.Visibility = Visibility.Collapsed;
			}
		}

		// Implement INotifyPropertyChanged interface
		public event PropertyChangedEventHandler PropertyChanged;
		protected void NotifyPropertyChanged(String name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}
}
