using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq ;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using BoardBaseClasses;
using BoardSharedStructures;
using BoardUtilities ;
using BoardUtilities.Globalization;
using TelriVio;
using BoardClientLibrary;
using Microsoft.Win32;

namespace EvvaRex
{
  /// <summary>
  /// Interaction logic for BoardConfigurePrintDialog.xaml
  /// </summary>
  public partial class BoardConfigurePrintDialog : BoardBindableUserControl, IDisposable
  {
    #region Instance Fields
    private Screen m_screenToPrint;
    private PrintType m_printTarget;
    private ForcePageLayoutEnum m_forcePageLayoutEnum;
    private ObservableCollection<PagerListItem> m_pagerObjectList;
    private ListViewDragDropManager<PrintElement> m_dragMgr;
    private ListViewDragDropManager<PrintElement> m_dragMgr2;

    private BoardPrintJobSettings m_printSettings;

    private string m_fileName;
    private string m_saveXPSFilePath;
    private string m_savePDFFilePath;
    private string m_saveDocFilePath;
    private string m_saveRTFFilePath;
    private string m_savePPTFilePath;
    private string m_saveTemplateDocFilePath;
    private string m_saveTemplatePPTFilePath;

    private double m_DPIResolution;

    private bool m_printAnnotations;
    private bool m_FitDataViewToPage;

    private bool m_PrintCoverPage;
    private bool m_AutoPrintDocFile;

    private string m_MarginTop;
    private string m_MarginLeft;
    private string m_MarginRight;
    private string m_MarginBottom;
    #endregion


    #region Properties

    /// <summary>
    /// Gets the control that the user clicks when accepting.
    /// </summary>
    /// <value>The OK button.</value>
    public Button OKButton
    {
      get
      {
        return _OKButton;
      }
    }

    /// <summary>
    /// Gets the control that the user clicks when cancelling.
    /// </summary>
    /// <value>The cancel button.</value>
    public Button CancelButton
    {
      get
      {
        return _CancelButton;
      }
    }

    public Screen ScreenToPrint
    {
      get
      {
        return m_screenToPrint;
      }
      set
      {
        m_screenToPrint = value;
        NotifyPropertyChanged("ScreenToPrint");
        NotifyPropertyChanged("AvailablePagers");
      }
    }

    public PrintType PrintTarget
    {
      get
      {
        return m_printTarget;
      }
      set
      {
        m_printTarget = value;
        NotifyPropertyChanged("PrintTarget");
      }
    }

    public ForcePageLayoutEnum ForcePageLayoutValue
    {
      get
      {
        return m_forcePageLayoutEnum;
      }
      set
      {
        m_forcePageLayoutEnum = value;
        NotifyPropertyChanged("ForcePageLayoutValues");
        NotifyPropertyChanged("DefaultMarginLeft");
        NotifyPropertyChanged("DefaultMarginTop");
        NotifyPropertyChanged("DefaultMarginRight");
        NotifyPropertyChanged("DefaultMarginBottom");
      }
    }

    public bool PrintAnnotations
    {
      get
      {
        return m_printAnnotations;
      }
      set
      {
        m_printAnnotations = value;
        NotifyPropertyChanged("PrintAnnotations");
      }
    }

    public bool FitDataViewToPage
    {
      get
      {
        return m_FitDataViewToPage;
      }
      set
      {
        m_FitDataViewToPage = value;
        NotifyPropertyChanged("FitDataViewToPage");
      }
    }

    public bool PrintCoverPage
    {
      get
      {
        return m_PrintCoverPage;
      }
      set
      {
        m_PrintCoverPage = value;
        NotifyPropertyChanged("PrintCoverPage");
      }
    }

    public bool AutoPrintDocFile
    {
      get
      {
        return m_AutoPrintDocFile;
      }
      set
      {
        m_AutoPrintDocFile = value;
        NotifyPropertyChanged("AutoPrintDocFile");
      }
    }

    public string FileName
    {
      get
      {
        return m_fileName;
      }
      set
      {
        m_fileName = value;
        NotifyPropertyChanged("FileName");
      }
    }

    public double DPIResolution
    {
      get
      {
        return m_DPIResolution;
      }
      set
      {
        m_DPIResolution = value;
        NotifyPropertyChanged("DPIResolution");
      }
    }

    public string MarginTop
    {
      get
      {
        return m_MarginTop;
      }
      set
      {
        m_MarginTop = value;
        NotifyPropertyChanged("MarginTop");
      }
    }

    public string MarginBottom
    {
      get
      {
        return m_MarginBottom;
      }
      set
      {
        m_MarginBottom = value;
        NotifyPropertyChanged("MarginBottom");
      }
    }

    public string MarginLeft
    {
      get
      {
        return m_MarginLeft;
      }
      set
      {
        m_MarginLeft = value;
        NotifyPropertyChanged("MarginLeft");
      }
    }

    public string MarginRight
    {
      get
      {
        return m_MarginRight;
      }
      set
      {
        m_MarginRight = value;
        NotifyPropertyChanged("MarginRight");
      }
    }

    public string DefaultMarginLeft
    {
      get
      {
        double Value = (ForcePageLayoutValue == ForcePageLayoutEnum.Landscape) ? BoardUtilities.Utils.DefaultPrintMarginsLandscape.Left : BoardUtilities.Utils.DefaultPrintMarginsPortrait.Left;
        return Localize.Me("Default Left value: ") + Value;
      }
    }

    public string DefaultMarginTop
    {
      get
      {
        double Value = (ForcePageLayoutValue == ForcePageLayoutEnum.Landscape) ? BoardUtilities.Utils.DefaultPrintMarginsLandscape.Top : BoardUtilities.Utils.DefaultPrintMarginsPortrait.Top;
        return Localize.Me("Default Top value: ") + Value;
      }
    }

    public string DefaultMarginRight
    {
      get
      {
        double Value = (ForcePageLayoutValue == ForcePageLayoutEnum.Landscape) ? BoardUtilities.Utils.DefaultPrintMarginsLandscape.Right : BoardUtilities.Utils.DefaultPrintMarginsPortrait.Right;
        return Localize.Me("Default Right value: ") + Value;
      }
    }

    public string DefaultMarginBottom
    {
      get
      {
        double Value = (ForcePageLayoutValue == ForcePageLayoutEnum.Landscape) ? BoardUtilities.Utils.DefaultPrintMarginsLandscape.Bottom : BoardUtilities.Utils.DefaultPrintMarginsPortrait.Bottom;
        return Localize.Me("Default Bottom value: ") + Value;
      }
    }

    public string DefaultDPI
    {
      get
      {
        return Localize.Me("Default DPI value: ") + 600d;
      }
    }

    public string SavePDFFilePath
    {
      get
      {
        return m_savePDFFilePath;
      }
      set
      {
        m_savePDFFilePath = value;
        NotifyPropertyChanged("SavePDFFilePath");
      }
    }

    public string SaveXPSFilePath
    {
      get
      {
        return m_saveXPSFilePath;
      }
      set
      {
        m_saveXPSFilePath = value;
        NotifyPropertyChanged("SaveXPSFilePath");
      }
    }

    public string SaveDocFilePath
    {
      get
      {
        return m_saveDocFilePath;
      }
      set
      {
        m_saveDocFilePath = value;
        NotifyPropertyChanged("SaveDocFilePath");
      }
    }

    public string SaveRTFFilePath
    {
      get
      {
        return m_saveRTFFilePath;
      }
      set
      {
        m_saveRTFFilePath = value;
        NotifyPropertyChanged("SaveRTFFilePath");
      }
    }

    public string SavePPTFilePath
    {
      get
      {
        return m_savePPTFilePath;
      }
      set
      {
        m_savePPTFilePath = value;
        NotifyPropertyChanged("SavePPTFilePath");
      }
    }

    public string SaveTemplateDocFilePath
    {
      get
      {
        return m_saveTemplateDocFilePath;
      }
      set
      {
        m_saveTemplateDocFilePath = value;
        NotifyPropertyChanged("SaveTemplateDocFilePath");
      }
    }

    public string SaveTemplatePPTFilePath
    {
      get
      {
        return m_saveTemplatePPTFilePath;
      }
      set
      {
        m_saveTemplatePPTFilePath = value;
        NotifyPropertyChanged("SaveTemplatePPTFilePath");
      }
    }


    public ObservableCollection<PagerListItem> AvailablePagers
    {
      get
      {
        if (m_pagerObjectList == null)
        {
          m_pagerObjectList = new ObservableCollection<PagerListItem>();
          m_pagerObjectList = getPagersOnScreen();
        }

        return m_pagerObjectList;
      }
    }

    public int SelectedPager
    {
      get
      {
        int retVal = 0;

        if (ScreenToPrint != null)
        {
          foreach (PagerListItem pagerListItem in AvailablePagers)
          {
            if (pagerListItem.ID.Equals(ScreenToPrint.SelectedPager))
            {
              retVal = AvailablePagers.IndexOf(pagerListItem);
              break;
            }
          }
        }

        return retVal;
      }

      set
      {
        if (value == 0)
        {
          ScreenToPrint.SelectedPager = Guid.Empty;
          return;
        }

        foreach (PagerListItem pagerListItem in AvailablePagers)
        {
          if (AvailablePagers.IndexOf(pagerListItem) == value)
          {
            ScreenToPrint.SelectedPager = pagerListItem.ID;
          }
        }
      }
    }

    #endregion

    #region Constructors

    /// <summary>
    ///   Constructs the print configuration dialog
    /// </summary>
    public BoardConfigurePrintDialog(Screen screenToPrint, PrintType printTarget)
    {
      ScreenToPrint = screenToPrint;
      PrintTarget = printTarget;

      if (ScreenToPrint != null)
      {
        FileName = ScreenToPrint.FileName;
        SaveDocFilePath = ScreenToPrint.SaveDocFilePath;
        SaveRTFFilePath = ScreenToPrint.SaveRTFFilePath;
        SaveXPSFilePath = ScreenToPrint.SaveXPSFilePath;
        SavePDFFilePath = ScreenToPrint.SavePDFFilePath;

        DPIResolution = screenToPrint.DPIResolution;
        MarginTop = screenToPrint.MarginTopStr;
        MarginRight = screenToPrint.MarginRightStr;
        MarginLeft = screenToPrint.MarginLeftStr;
        MarginBottom = screenToPrint.MarginBottomStr;

        SavePPTFilePath = ScreenToPrint.SavePPTFilePath;
        SaveTemplateDocFilePath = ScreenToPrint.SaveTemplateDocFilePath;
        SaveTemplatePPTFilePath = ScreenToPrint.SaveTemplatePPTFilePath;

        m_printSettings = screenToPrint.PrintSettings;

        if (!ScreenToPrint.IsLandscapeDocument && !ScreenToPrint.IsPortraitDocument)
        {
          ForcePageLayoutValue = ForcePageLayoutEnum.Default;
        }
        else if (ScreenToPrint.IsLandscapeDocument)
        {
          ForcePageLayoutValue = ForcePageLayoutEnum.Landscape;
        }
        else if (ScreenToPrint.IsPortraitDocument)
        {
          ForcePageLayoutValue = ForcePageLayoutEnum.Portrait;
        }

        PrintAnnotations = ScreenToPrint.PrintAnnotations;
        FitDataViewToPage = ScreenToPrint.FitDataViewToPage;
        PrintCoverPage = ScreenToPrint.PrintCoverPage;
        AutoPrintDocFile = ScreenToPrint.AutoPrintDocFile;
        InitializeComponent();

        if (PrintTarget == PrintType.PrintDialog || PrintTarget == PrintType.XPS)
        {
          TabExport.SelectedIndex = 0;
        }
        else if (PrintTarget == PrintType.DOC)
        {
          TabExport.SelectedIndex = 1;
        }
        else if (PrintTarget == PrintType.RTF)
        {
          TabExport.SelectedIndex = 2;
        }
        else if (PrintTarget == PrintType.PDF)
        {
          TabExport.SelectedIndex = 3;
        }
        else if (PrintTarget == PrintType.PPT)
        {
          TabExport.SelectedIndex = 4;
        }
        else if (PrintTarget == PrintType.TemplatePPT)
        {
          TabExport.SelectedIndex = 5;
        }
      }
    }
    #endregion

    #region Event Handlers
    private void SelectAll_Click(object sender, RoutedEventArgs e)
    {
      var MovedList = new ObservableCollection<PrintElement>();

      foreach (PrintElement item in ListView2.Items)
      {
        MovedList.Add(item);
      }

      foreach (PrintElement item in ListView.Items)
      {
        MovedList.Add(item);
      }

      ListView2.ItemsSource = MovedList;
      ListView.ItemsSource = new ObservableCollection<PrintElement>();
    }
    private void DeselectAll_Click(object sender, RoutedEventArgs e)
    {
      var MovedList = new ObservableCollection<PrintElement>();

      foreach (PrintElement item in ListView.Items)
      {
        MovedList.Add(item);
      }

      foreach (PrintElement item in ListView2.Items)
      {
        MovedList.Add(item);
      }

      ListView.ItemsSource = MovedList;
      ListView2.ItemsSource = new ObservableCollection<PrintElement>();
    }
    private void Select_Click(object sender, RoutedEventArgs e)
    {
      PrintElement toMove = (PrintElement)ListView.SelectedItem;
      var NewList = new ObservableCollection<PrintElement>();
      var MovedList = new ObservableCollection<PrintElement>();

      if (toMove != null)
      {
        foreach (PrintElement item in ListView.ItemsSource)
        {
          if (item != toMove)
          {
            NewList.Add(item);
          }
        }

        ListView.ItemsSource = NewList;

        foreach (PrintElement item in ListView2.ItemsSource)
        {
          MovedList.Add(item);
        }

        MovedList.Add(toMove);
        ListView2.ItemsSource = MovedList;
      }
    }
    private void Deselect_Click(object sender, RoutedEventArgs e)
    {
      PrintElement toMove = (PrintElement)ListView2.SelectedItem;
      var NewList = new ObservableCollection<PrintElement>();
      var MovedList = new ObservableCollection<PrintElement>();

      if (toMove != null)
      {
        foreach (PrintElement item in ListView2.ItemsSource)
        {
          if (item != toMove)
          {
            NewList.Add(item);
          }
        }

        ListView2.ItemsSource = NewList;

        foreach (PrintElement item in ListView.ItemsSource)
        {
          MovedList.Add(item);
        }

        MovedList.Add(toMove);
        ListView.ItemsSource = MovedList;
      }
    }

    private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      ListView myListView = sender as ListView;

      if (myListView != null)
      {
        if (myListView.SelectedItem != null)
        {
          PrintElement myItem = myListView.SelectedItem as PrintElement;

          if (myItem != null)
          {
            (myListView.ItemsSource as ObservableCollection<PrintElement>).Remove(myItem);
            (ListView2.ItemsSource as ObservableCollection<PrintElement>).Add(myItem);
          }
        }
      }
    }

    private void ListView2_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      ListView myListView = sender as ListView;

      if (myListView != null)
      {
        if (myListView.SelectedItem != null)
        {
          PrintElement myItem = myListView.SelectedItem as PrintElement;

          if (myItem != null)
          {
            (myListView.ItemsSource as ObservableCollection<PrintElement>).Remove(myItem);
            (ListView.ItemsSource as ObservableCollection<PrintElement>).Add(myItem);
          }
        }
      }
    }

    private void SelectDOCTemplate_Click(object sender, RoutedEventArgs e)
    {
      // Configure open file dialog box
      OpenFileDialog dlg = new OpenFileDialog();

      dlg.Filter = ReportingUtilities.GetWordDialogFilter(true);

      // Show open file dialog box
      Nullable<bool> result = dlg.ShowDialog();

      // Process open file dialog box results
      if (result == true && result.HasValue)
      {
        TemplatePath.Text = dlg.FileName;
        SaveTemplateDocFilePath = dlg.FileName;
      }
    }

    private void SelectPPTTemplate_Click(object sender, RoutedEventArgs e)
    {
      // Configure open file dialog box
      OpenFileDialog dlg = new OpenFileDialog();

      dlg.Filter = ReportingUtilities.GetPowerPointDialogFilter(true);

      // Show open file dialog box
      Nullable<bool> result = dlg.ShowDialog();

      // Process open file dialog box results
      if (result == true && result.HasValue)
      {
        TemplatePPTPath.Text = dlg.FileName;
        SaveTemplatePPTFilePath = dlg.FileName;
      }
    }

    private void SaveDOCPath_Click(object sender, RoutedEventArgs e)
    {
      // Configure save file dialog box
      SaveFileDialog dlg = new SaveFileDialog();
      dlg.FileName = FileName;

      dlg.Filter = ReportingUtilities.GetWordDialogFilter(false);

      // Show save file dialog box
      Nullable<bool> result = dlg.ShowDialog();

      // Process save file dialog box results
      if (result == true && result.HasValue)
      {
        DocFilePath.Text = dlg.FileName;
        SaveDocFilePath = dlg.FileName;
      }
    }

    private void SavePDFPath_Click(object sender, RoutedEventArgs e)
    {
      // Configure save file dialog box
      SaveFileDialog dlg = new SaveFileDialog();
      dlg.FileName = FileName;

      dlg.Filter = ReportingUtilities.GetPDFDialogFilter();

      // Show save file dialog box
      Nullable<bool> result = dlg.ShowDialog();

      // Process save file dialog box results
      if (result == true && result.HasValue)
      {
        PDFFilePath.Text = dlg.FileName;
        SavePDFFilePath = dlg.FileName;
      }
    }

    private void SaveXPSPath_Click(object sender, RoutedEventArgs e)
    {
      // Configure save file dialog box
      SaveFileDialog dlg = new SaveFileDialog();
      dlg.FileName = FileName;

      dlg.Filter = ReportingUtilities.GetXPSDialogFilter();

      // Show save file dialog box
      Nullable<bool> result = dlg.ShowDialog();

      // Process save file dialog box results
      if (result == true && result.HasValue)
      {
        XPSFilePath.Text = dlg.FileName;
        SaveXPSFilePath = dlg.FileName;
      }
    }

    private void SaveRTFPath_Click(object sender, RoutedEventArgs e)
    {
      // Configure save file dialog box
      SaveFileDialog dlg = new SaveFileDialog();
      dlg.FileName = FileName;

      dlg.Filter = ReportingUtilities.GetRTFDialogFilter();

      // Show save file dialog box
      Nullable<bool> result = dlg.ShowDialog();

      // Process save file dialog box results
      if (result == true && result.HasValue)
      {
        RTFFilePath.Text = dlg.FileName;
        SaveRTFFilePath = dlg.FileName;
      }
    }

    private void SavePPTPath_Click(object sender, RoutedEventArgs e)
    {
      // Configure save file dialog box
      SaveFileDialog dlg = new SaveFileDialog();
      dlg.FileName = FileName;

      dlg.Filter = ReportingUtilities.GetPowerPointDialogFilter(false);

      // Show save file dialog box
      Nullable<bool> result = dlg.ShowDialog();

      // Process save file dialog box results
      if (result == true && result.HasValue)
      {
        PPTFilePath.Text = dlg.FileName;
        SavePPTFilePath = dlg.FileName;
      }
    }

    private void ShowPrinterDialog_Click(object sender, RoutedEventArgs e)
    {
      PrintDialog myDialog = new PrintDialog();

      if (m_printSettings != null)
      {
        if (!string.IsNullOrEmpty(m_printSettings.PrinterSettings.XMLPrintTicket))
        {
          try
          {
            MemoryStream ticketMemStream = new MemoryStream(Convert.FromBase64String(m_printSettings.PrinterSettings.XMLPrintTicket));
            PrintQueue myQueue = new PrintQueue(new PrintServer(m_printSettings.PrinterSettings.PrintServerName), m_printSettings.PrinterSettings.PrinterName);
            myDialog.PrintTicket = new PrintTicket(ticketMemStream);
            myDialog.PrintQueue = myQueue;
          }
          catch
          {
          }
        }
      }

      if (myDialog.ShowDialog() == true)
      {
        try
        {
          PrintQueue myPrintQueue = myDialog.PrintQueue;
          PrintTicket myPrintTicket = myDialog.PrintTicket;

          myPrintQueue.UserPrintTicket = myPrintTicket;

          MemoryStream ticketMemStream = new MemoryStream();
          myDialog.PrintTicket.SaveTo(ticketMemStream);
          ticketMemStream.Flush();
          ticketMemStream.Position = 0;

          if (m_printSettings == null)
          {
            m_printSettings = new BoardPrintJobSettings();
          }

          m_printSettings.PrinterSettings.XMLPrintTicket = Convert.ToBase64String(ticketMemStream.ToArray());
          ticketMemStream.Close();
          m_printSettings.PrinterSettings.PrinterName = myPrintQueue.Name;
          m_printSettings.PrinterSettings.PrintServerName = myPrintQueue.HostingPrintServer.Name;
        }
        catch
        {
        }
      }

      if (ScreenToPrint != null)
      {
        ScreenToPrint.PrintSettings = m_printSettings;
      }
    }

    private void RestoreDefaults_Click(object sender, RoutedEventArgs e)
    {
      if (BoardMessageBox.Show("Do you want to restore the defaults settings?", "Restore Default Settings", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
      {
        ScreenToPrint.PrintSettings = m_printSettings = null;
      }
    }

    private void _OKButton_Click(object sender, RoutedEventArgs e)
    {
      if (ScreenToPrint == null)
        return;

      System.Collections.ArrayList printElementsID = new System.Collections.ArrayList();
      System.Collections.ArrayList notPrintElementsID = new System.Collections.ArrayList();

      foreach (PrintElement element in ListView2.Items)
      {
        printElementsID.Add(element.ID);
      }

      foreach (PrintElement element in ListView.Items)
      {
        notPrintElementsID.Add(element.ID);
      }

      ScreenToPrint.NotToPrintList = notPrintElementsID;
      ScreenToPrint.PrintList = printElementsID;

      ScreenToPrint.FileName = FileName;

      ScreenToPrint.SaveXPSFilePath = SaveXPSFilePath;
      ScreenToPrint.SavePDFFilePath = SavePDFFilePath;

      ScreenToPrint.DPIResolution = DPIResolution;
      ScreenToPrint.SetScreenPrintingMargin(MarginLeft, MarginTop, MarginRight, MarginBottom);

      ScreenToPrint.SaveDocFilePath = SaveDocFilePath;
      ScreenToPrint.SaveRTFFilePath = SaveRTFFilePath;
      ScreenToPrint.SavePPTFilePath = SavePPTFilePath;
      ScreenToPrint.SaveTemplateDocFilePath = SaveTemplateDocFilePath;
      ScreenToPrint.SaveTemplatePPTFilePath = SaveTemplatePPTFilePath;

      ScreenToPrint.PrintAnnotations = PrintAnnotations;
      ScreenToPrint.FitDataViewToPage = FitDataViewToPage;
      ScreenToPrint.PrintCoverPage = PrintCoverPage;
      ScreenToPrint.AutoPrintDocFile = AutoPrintDocFile;
      ApplyForceOrientationToScreen();
    }

    #endregion

    #region Other Methods

    /// <summary>
    /// Returns all the Pagers on the selected screen
    /// </summary>
    /// <returns>A Collection of Pagers</returns>
    private ObservableCollection<PagerListItem> getPagersOnScreen()
    {
      ObservableCollection<PagerListItem> PagersOnScreen = new ObservableCollection<PagerListItem>();

      PagerListItem NonePagerListItem = new PagerListItem("none", Guid.Empty);
      PagersOnScreen.Add(NonePagerListItem);

      if (ScreenToPrint != null)
      {
        foreach (BoardBaseControl control in ScreenToPrint.PageDesigner.AllChildren.OfType<BoardBaseControl>())
        {
          if (control is IPagerControl)
          {
            PagerListItem PagerListItem = new PagerListItem(control.ToString(), control.ID);
            PagersOnScreen.Add(PagerListItem);
          }
        }
      }

      return PagersOnScreen;
    }

    private void InitElementsList()
    {
      var printList = new ObservableCollection<PrintElement>();
      var notPrintList = new ObservableCollection<PrintElement>();
      ListView.ItemsSource = new ObservableCollection<PrintElement>();
      ListView2.ItemsSource = new ObservableCollection<PrintElement>();

      if (ScreenToPrint != null)
      {
        foreach (Guid id in ScreenToPrint.NotToPrintList)
        {
          BoardBaseControl printThis = (BoardBaseControl)ScreenToPrint.GetElementFromID(id, true);

          if (printThis != null)
          {
            if (!(printThis is INotPrintable))
            {
              var temp = new PrintElement();
              temp.Description = printThis.ToString();
              temp.Element = printThis;
              temp.ID = printThis.ID;
              printList.Add(temp);
            }
          }
        }

        foreach (Guid id in ScreenToPrint.PrintList)
        {
          BoardBaseControl printThis = (BoardBaseControl)ScreenToPrint.GetElementFromID(id, true);

          if (printThis != null)
          {
            if (!(printThis is INotPrintable))
            {
              var temp = new PrintElement();
              temp.Description = printThis.ToString();
              temp.Element = printThis;
              temp.ID = printThis.ID;
              notPrintList.Add(temp);
            }
          }
        }

        ListView.ItemsSource = printList;
        ListView2.ItemsSource = notPrintList;
      }
    }

    private void ApplyForceOrientationToScreen()
    {
      if (ScreenToPrint == null)
      {
        return;
      }

      if (ForcePageLayoutValue == ForcePageLayoutEnum.Default)
      {
        ScreenToPrint.IsPortraitDocument = false;
        ScreenToPrint.IsLandscapeDocument = false;
      }
      else if (ForcePageLayoutValue == ForcePageLayoutEnum.Landscape)
      {
        ScreenToPrint.IsPortraitDocument = false;
        ScreenToPrint.IsLandscapeDocument = true;
      }
      else if (ForcePageLayoutValue == ForcePageLayoutEnum.Portrait)
      {
        ScreenToPrint.IsPortraitDocument = true;
        ScreenToPrint.IsLandscapeDocument = false;
      }
    }

    #endregion

    #region Initialization
    /// <summary>
    /// We handle attaching event handlers to the code-behind in this method
    /// because we know that our dynamically added xaml is complete.
    /// </summary>
    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);

      InitElementsList();

      m_dragMgr = new ListViewDragDropManager<PrintElement>(ListView);
      m_dragMgr2 = new ListViewDragDropManager<PrintElement>(ListView2);

      m_dragMgr.ListView = this.ListView;
      m_dragMgr.ShowDragAdorner = true;
      m_dragMgr.DragAdornerOpacity = 0.7;
      m_dragMgr.ProcessDrop += new EventHandler<ProcessDropEventArgs<PrintElement>>(dragMgr_ProcessDrop);

      this.ListView2.Visibility = Visibility.Visible;
      this.ListView.DragEnter += new DragEventHandler(OnListViewDragEnter);
      this.ListView2.DragEnter += new DragEventHandler(OnListViewDragEnter);
      this.ListView.Drop += new DragEventHandler(OnListViewDrop);
      this.ListView2.Drop += new DragEventHandler(OnListViewDrop);

      this.ListView.SelectionMode = System.Windows.Controls.SelectionMode.Single;
      this.ListView2.SelectionMode = System.Windows.Controls.SelectionMode.Single;
    }

    #endregion // Initialization

    #region Drag and Drop

    // Handles a drop from the DragDropManager.
    void dragMgr_ProcessDrop(object sender, ProcessDropEventArgs<PrintElement> e)
    {
      int maxIdx = Math.Max(e.OldIndex, e.NewIndex);
      int minIdx = Math.Min(e.OldIndex, e.NewIndex);

      if (minIdx < 0)
      {
        e.ItemsSource.Insert(maxIdx, e.DataItem);
      }
      else
      {
        if (e.ItemsSource[minIdx] == null || e.ItemsSource[maxIdx] == null)
        { return; }
        e.ItemsSource.Move(minIdx, maxIdx);
        e.ItemsSource.Move(maxIdx - 1, minIdx);
      }

      e.Effects = DragDropEffects.Move;
    }

    private void OnListViewDragEnter(object sender, DragEventArgs e)
    {
      e.Effects = DragDropEffects.Move;
    }

    private void OnListViewDrop(object sender, DragEventArgs e)
    {
      if (e.Effects == DragDropEffects.None)
      {
        return;
      }

      PrintElement toAdd = e.Data.GetData(typeof(PrintElement)) as PrintElement;


      if (sender == ListView)
      {
        if (m_dragMgr.IsDragInProgress)
        {
          return;
        }

        (ListView2.ItemsSource as ObservableCollection<PrintElement>).Remove(toAdd);
      }
      else
      {
        if (m_dragMgr2.IsDragInProgress)
        {
          return;
        }

        (ListView.ItemsSource as ObservableCollection<PrintElement>).Remove(toAdd);
      }
    }
    #endregion // Drag and Drop

    #region IDisposable Members
    /// <summary>
    /// Disposes of this object.
    /// </summary>
    public void Dispose()
    {
      GC.Collect();
      GC.Collect();
    }
    #endregion // IDisposable Members


  }
}
