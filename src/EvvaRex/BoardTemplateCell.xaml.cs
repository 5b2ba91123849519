/*
 * A template cell user control whose bindings read one TemplateCellContent object, a selection
 * flag and border settings. Changes inside the content are passed on as property change
 * notifications. The displayed text depends on selection: substitution codes are resolved when the
 * cell is not selected and shown raw while it is selected. A converter turns a media Guid into an
 * ImageBrush when the current capsule knows that id.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using BoardBaseClasses;
using BoardClientLibrary;

using BoardSharedStructures;

namespace EvvaRex {

   /// <summary>
   /// Interaction logic for BoardTemplateCell.xaml
   /// </summary>
   public partial class BoardTemplateCell : BoardBindableUserControl, IDisposable {
      /// <summary>
      /// InitializeComponent loads the XAML part and must run before any element from the markup is
      /// touched.
      /// </summary>
      public BoardTemplateCell(){
         this.InitializeComponent();
      }

      #region Properties
      /// <summary>
      /// When nothing has been assigned, the getter creates a new TemplateCellContent on first
      /// read, so CellContent never returns null.
      /// </summary>
      private TemplateCellContent m_cellContent;
      public TemplateCellContent CellContent {
         get {
            if (m_cellContent != null)
               return m_cellContent;
            else
               return m_cellContent = new TemplateCellContent();
         }
         set {
            // Detaching from the previous content first stops a replaced object from still raising
            // updates on this cell.
            if (m_cellContent != null){
               m_cellContent.ContentChanged -= new RoutedEventHandler(m_cellContent_ContentChanged);
            }
            m_cellContent = value;
            m_cellContent.ContentChanged += new RoutedEventHandler(m_cellContent_ContentChanged);
            NotifyPropertyChanged("CellContent");
            NotifyPropertyChanged("CellTextDisplayed");
         }
      }

      /// <summary>
      /// Passes changes inside the content on as property changes, so bindings to CellContent and
      /// to the text derived from it refresh.
      /// </summary>
      void m_cellContent_ContentChanged(object sender, RoutedEventArgs e) {
         NotifyPropertyChanged("CellContent");
         NotifyPropertyChanged("CellTextDisplayed");
      }

      private Boolean m_isSelected;
      public Boolean IsSelected { 
         get {
            return m_isSelected;
         }
         set {
            m_isSelected = value;
            NotifyPropertyChanged("IsSelected");
            // CellTextDisplayed depends on selection, so it must be raised too.
            NotifyPropertyChanged("CellTextDisplayed");
         }
      }

      /// <summary>
      /// When the cell is not selected, the stored text is resolved through
      /// BoardClientUtils.ParseSubtitutionString against the current screen. When it is selected,
      /// the raw text is returned, so editing works on the unresolved string.
      /// </summary>
      public String CellTextDisplayed {
         get {
            if (IsSelected == false)
               return BoardClientUtils.ParseSubtitutionString(CellContent.CellTextContent, BoardContext.Current.CurrentScreen);
            else
               return CellContent.CellTextContent;
         }
         set {
            // Always stores raw text, whatever the selection state.
            CellContent.CellTextContent = value;
            NotifyPropertyChanged("CellTextDisplayed");
         }
      }

      private Brush m_bBrush;
      public Brush BBrush {
         get {
            return m_bBrush;
         }
         set {
            m_bBrush = value;
            NotifyPropertyChanged("BBrush");
         }
      }

      private Thickness m_bThickness;
      public Thickness BThickness {
         get {
            return m_bThickness;
         }
         set {
            m_bThickness = value;
            NotifyPropertyChanged("BThickness");
         }
      }
      #endregion
      /// <summary>
      /// Raises every bindable property at once to force a full refresh.
      /// </summary>
      public void NotifyPropertiesChanged() {
         NotifyPropertyChanged("CellContent");
         NotifyPropertyChanged("IsSelected");
         NotifyPropertyChanged("CellTextDisplayed");
         NotifyPropertyChanged("BBrush");
         NotifyPropertyChanged("BThickness");
      }

      public void Dispose() {
         // Detaches the handler so the content's event no longer references this cell.
         if (m_cellContent != null)
            m_cellContent.ContentChanged -= new RoutedEventHandler(m_cellContent_ContentChanged);
         GC.Collect();
         GC.Collect();
      }
   }

   public class GuidToImageBrushConverter : System.Windows.Data.IValueConverter {
      public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture) {
         // Guid.Empty means no image and gives no brush. The value must be a boxed Guid, or the
         // cast throws.
         if ((Guid)value == Guid.Empty)
            return null;
         // Only ids listed in the current capsule's MediaMetaData get a brush; any other id also
         // gives null.
         if (BoardContext.Current.CurrentCapsule.MediaMetaData.Contains((Guid)value)) {
            ImageBrush brush = new ImageBrush();
            BoardBitmapImage image = new BoardBitmapImage((Guid)value);
            brush.ImageSource = image;
            return brush;
         }
         return null;
      }

      public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture) {
         throw new NotSupportedException();
      }
   }
}
