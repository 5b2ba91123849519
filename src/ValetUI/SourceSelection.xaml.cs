/*
 * View for choosing a data source: the constructor passes the shared ValetModel to a lazily
 * created SourceSelectionViewModel and binds it before the XAML loads. Dispose cleans up and drops
 * the view model, so a later ViewModel read builds a new one with no model.
 * FileNameToVisibilityConverter turns a file name into a visibility for one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using BoardUtilities;
using System.Windows.Controls.Primitives;
using Microsoft.Win32;
using BoardClientLibrary.Valet;
using BoardSharedStructures;

namespace ValetUI
{
    public partial class SourceSelection : UserControl, IDisposable
    {

        #region Member data

        private SourceSelectionViewModel m_viewModel = null;

        #endregion Member data

        public SourceSelectionViewModel ViewModel
        {
            get
            {
                return this.m_viewModel ?? (this.m_viewModel = new SourceSelectionViewModel());
            }
        }

        #region Constructors

        public SourceSelection(ValetModel model)
        {
            // Setting Model on the view model also clears the model's encoding settings.
            ViewModel.Model = model;
            this.DataContext = ViewModel;
            InitializeComponent();
        }

        public void Dispose()
        {
            this.ViewModel.Cleanup();
            this.m_viewModel = null;
        }

        #endregion Constructors
    }

    public class FileNameToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or empty gives Hidden, which keeps the layout space, unlike Collapsed; a
            // non-string value fails the cast and throws.
            if (String.IsNullOrEmpty((string)value))
                return Visibility.Hidden;
            else
                return Visibility.Visible;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only.
            throw new NotSupportedException();
        }

        #endregion
    }
}
