/*
 * Lets the user choose a database and an output folder and two generation flags for a metadata
 * extraction. The folder comes from a folder browser and is published through FilePath with change
 * notification so the view updates. When the modal window asks for validation on OK, a database is
 * required only if the database option is ticked and a folder is always required; other buttons
 * are always accepted. Callers read DbName, FilePath and the two flags afterwards.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using BoardBaseClasses;
using BoardUtilities;
using DialogResult = System.Windows.Forms.DialogResult;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

namespace TelriVio
{
  /// <summary>
  /// Interaction logic for MetaDataExtraction.xaml
  /// </summary>
  public partial class MetaDataExtraction : UserControl, IDialogWithValidation, INotifyPropertyChanged
  {
    private string m_FilePath;

    public MetaDataExtraction()
    {
      InitializeComponent();
    }

    public string FilePath
    {
      get { return m_FilePath; }
      set
      {
        m_FilePath = value;
        NotifyPropertyChanged("FilePath");
      }
    }

    public Button OkButton
    {
      get { return ButtonOk; }
    }

    public Button CancelButton
    {
      get { return ButtonCancel; }
    }

    public string DbName
    {
      get 
      {
        // Null when nothing is selected in the combo.
        return DbCombo.SelectedValue != null ? DbCombo.SelectedValue.ToString() : null;
      }
    }

    public ObservableCollection<string> AvailableDatabases
    {
      // Exposes the shared collection of the current context, so the combo follows its changes.
      get { return BoardContext.Current.AvailableDatabases; }
    }

    /// <summary>
    /// Reads IsChecked.Value, so the checkbox must never be in the indeterminate state.
    /// </summary>
    public bool GemerateDb
    {
      get { return chkDb.IsChecked.Value; }
    }

    public bool GemerateCps
    {
      get { return chkCapsule.IsChecked.Value; }
    }

    private void FileName_Click(object sender, RoutedEventArgs e)
    {
      // The browser starts at the folder already chosen; cancelling keeps it.
      FolderBrowserDialog fd = new FolderBrowserDialog { SelectedPath = FilePath };

      if (fd.ShowDialog() == DialogResult.OK)
        FilePath = fd.SelectedPath;
    }

    #region IDialogWithValidation Members

    public bool IsDialogValid(Button sender, BoardModalWindow win)
    {
      if (sender == ButtonOk)
      {
        // A database is needed only when database generation is ticked.
        if (chkDb.IsChecked.Value && DbCombo.SelectedIndex == -1)
        {
          BoardMessageBox.Show("Please select a database");
          return false;
        }
        if (string.IsNullOrEmpty(FilePath))
        {
          BoardMessageBox.Show("Please select a folder");
          return false;
        }
      }
      return true;
    }

    #endregion

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged so bindings to FilePath refresh; nothing happens when no one is
    /// listening.
    /// </summary>
    protected virtual void NotifyPropertyChanged(String info)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(info));
      }
    }

    #endregion
  }
}
