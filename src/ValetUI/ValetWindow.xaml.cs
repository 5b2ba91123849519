/*
 * A user control hosts the Valet wizard. Its data context is a lazily created MainWindowViewModel,
 * and a CloseValetMessage clicks its close button. Dispose cleans up the view model and drops the
 * message registration.
 */
using BoardSharedStructures.User;
using BoardUtilities;
using GalaSoft.MvvmLight.Messaging;
using LayoutAnalysis;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ValetUI
{
    /// <summary>
    /// Interaction logic for ValetWindow.xaml
    /// </summary>
    public partial class ValetWindow : UserControl, IDisposable
	{
		MainWindowViewModel m_viewModel;
		
		public MainWindowViewModel ViewModel
		{
			get { return m_viewModel ?? (m_viewModel = new MainWindowViewModel()); }
		}

		public Button[] ClosingButtons
		{
			// A new array is built on every read.
			get { return new Button[] { btnCloseButton }; }
		}

		/// <summary>
		/// Initialize a new instance of the <see cref="ValetWindow"/> class.
		/// </summary>
		public ValetWindow()
        {
			// The data context is set before InitializeComponent, so elements created from XAML
			// inherit the view model.
			this.DataContext = ViewModel;
			Messenger.Default.Register<CloseValetMessage>(this, (mess) =>
			{
				CloseValet();
			});
            InitializeComponent();
        }

		private void CloseValet()
		{
			// Raising Click runs whatever handlers are attached to the close button, as if the
			// user had clicked it.
			btnCloseButton.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
		}

		public void Dispose()
		{
			ViewModel.Cleanup();
			Messenger.Default.Unregister<CloseValetMessage>(this);
			// Once the field is null, a later read of ViewModel creates a new view model.
			m_viewModel = null;
		}
	}
}
