/*
 * Hosts the column property editor: the constructor builds a PropertyDialogViewModel from the
 * column and valet model and makes it the data context before the XAML loads, so bindings resolve
 * against it from the start. It exposes that view model and the Save and Cancel buttons.
 */
using BoardClientLibrary;
using BoardClientLibrary.Properties;
using BoardClientLibrary.Valet;
using BoardUtilities.Forms;
using BoardUtilities.Utilities;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ValetSharedStructures;

namespace ValetUI
{
    /// <summary>
    /// Interaction logic for PropertyDialog.xaml
    /// </summary>
    public partial class PropertyDialog : UserControl, IDisposable, INotifyPropertyChanged
    {
        private PropertyDialogViewModel m_viewModel;
        public PropertyDialogViewModel ViewModel
        {
            get
            {
                return m_viewModel;
            }
        }

        public Button[] ClosingButtons
        {
            get
            {
                // A new array is built on each read, and the buttons exist only after
                // InitializeComponent has run.
                return new Button[] { SaveBtn, CancelBtn };
            }
        }


        public PropertyDialog(ValetColumn model, ValetModel valet)
        {
            m_viewModel = new PropertyDialogViewModel(model, valet);
            DataContext = ViewModel;

            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Puts keyboard focus on the include check box once initialization completes.
            includeCheckBox.Focus();
        }

        public void Dispose()
        {
            return;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
