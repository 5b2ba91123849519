/*
 * Code-behind for a WPF user control that edits a print template: a page background plus header
 * and footer cells, each with text, tokens, an optional image and formatting. On construction it
 * loads the capsule's selected template through PrintTemplateManager, or fills in defaults when
 * none is selected. Clicking a cell puts the control in cell mode and clicking the grid puts it in
 * page mode; the two flags decide what the routed command handlers and FormatCanExecute act on.
 * The OK handler stores the template in the capsule and saves it. The selected cell is never
 * cached: each lookup walks the visual tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections;
using System.Windows.Markup;
using System.IO;
using ActiproSoftware.Windows.Controls.Ribbon;
using ActiproSoftware.Windows.Controls.Ribbon.Input;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardProcedures;
using System.Windows.Controls;
using BoardSharedStructures;
using BoardUtilities;
using TelriVio;
using BoardBaseClasses;
using BoardClientLibrary;
using Utility = BoardUtilities.Utilities;
using Microsoft.Win32;

namespace EvvaRex
{
	public partial class BoardPrintTemplate : BoardBindableUserControl, IDisposable
    {
		#region Variables
		/// <summary>
		/// True while a single template cell is selected. Both mouse-up handlers set it together
		/// with m_isPageSelected, so after any click at most one of the two is true.
		/// </summary>
		private bool m_isOneCellSelected;
		private bool m_isPageSelected;
		/// <summary>
		/// Backing field for TemplatePage. It may stay null until the getter first runs, and the
		/// getter then creates an empty page.
		/// </summary>
		private TemplatePageContent m_templatePage;
		#endregion

        #region Buttons
		/// <summary>
		/// Exposes the XAML-named OK button so a hosting modal window can recognise it, as this
		/// file does when it passes DateTimeConfigWindow's OKButton and CancelButton to
		/// BoardModalWindow.
		/// </summary>
		public System.Windows.Controls.Button OKButton { get { return _OKButton; } }
		public System.Windows.Controls.Button CancelButton { get { return _CancelButton; } }
        #endregion

		#region Properties
		/// <summary>
		/// Every BoardTemplateCell found under PrintTemplateGrid, in visual-tree order. Each read
		/// builds a fresh list, and the list is empty while the grid does not exist.
		/// </summary>
		public IList<BoardTemplateCell> AllBoardTemplateCell
        {
			get
			{
				if (PrintTemplateGrid != null)
					return GetAllBoardTemplateCell(PrintTemplateGrid.Children, null);
				return new List<BoardTemplateCell>();
			}
        }

		/// <summary>
		/// Maps AllBoardTemplateCell to their CellContent objects in the same order. SaveTemplate
		/// passes this list to the template manager, so it reflects the cells present in the grid
		/// at save time.
		/// </summary>
		public List<TemplateCellContent> AllTemplateCellContent
        {
			get
			{
				var contentList = new List<TemplateCellContent>();
				foreach (var element in AllBoardTemplateCell)
					contentList.Add(element.CellContent);
				return contentList;
			}
        }

		public TemplatePageContent TemplatePage
        {
			// Creates the page lazily through the setter, so the first read also raises a
			// TemplatePage change notification for bindings.
			get
			{
				if (m_templatePage == null)
					TemplatePage = new TemplatePageContent();
				return m_templatePage;
			}
			set
			{
				m_templatePage = value;
				NotifyPropertyChanged("TemplatePage");
			}
        }

		public bool IsOneCellSelected
        {
            get { return m_isOneCellSelected; }
            // Besides its own change event, the setter notifies the derived IsCellOrPageSelected
            // and TemplateTextVisibility. It also asks WPF to requery CanExecute, so
            // FormatCanExecute, which reads this flag, enables or disables the formatting commands
            // at once.
            set
            {
				m_isOneCellSelected = value;
				NotifyPropertyChanged("IsOneCellSelected");
				NotifyPropertyChanged("IsCellOrPageSelected");
				NotifyPropertyChanged("TemplateTextVisibility");
				CommandManager.InvalidateRequerySuggested();
            }
        }
        public bool IsPageSelected
        {
			get { return m_isPageSelected; }
			// Also notifies IsCellOrPageSelected, because that property is derived from this flag
			// and has no field of its own.
			set
			{
				m_isPageSelected = value;
				NotifyPropertyChanged("IsPageSelected");
				NotifyPropertyChanged("IsCellOrPageSelected");
			}
        }
		/// <summary>
		/// True when either selection flag is set. It relies on both setters to raise its change
		/// notification.
		/// </summary>
		public bool IsCellOrPageSelected
        {
			get
			{
				if (IsOneCellSelected || IsPageSelected)
					return true;
				return false;
			}
        }
		#endregion

		#region Helpers Properties
		/// <summary>
		/// Returns the content of the first selected cell in tree order, or null when none is
		/// selected. Every read walks the whole grid again, so a handler that reads it several
		/// times repeats the walk each time.
		/// </summary>
		public TemplateCellContent SelectedCellContent
        {
			get
			{
                foreach (var element in AllBoardTemplateCell)
                    if (element.IsSelected)
                        return element.CellContent;
				return null;
			}
        }
		/// <summary>
		/// Same walk as SelectedCellContent, but it returns the cell control itself.
		/// InsertTextInSelectedCell needs the control for the caret and selection of TBContent.
		/// </summary>
		public BoardTemplateCell SelectedCell
        {
			get
			{
				foreach (var element in AllBoardTemplateCell)
					if (element.IsSelected)
						return element;
				return null;
			}
        }
		#endregion

		#region Constructor

		public BoardPrintTemplate()
		{
			// InitializeComponent must run first, because it creates the named cells, combo boxes
			// and BorderPicker used below.
			InitializeComponent();
            BorderPicker.MarginChanged += new PresetBorderPicker.MarginChangedEventHandler(BorderPicker_Changed);

            //When the print template was already created, show it.
			if (BoardContext.Current.CurrentCapsule.SelectedPrintTemplate != Guid.Empty)
				ApplySelectedPrintTemplate();
            else // If the current capsule print template is at GUID.Empty, show default print template
            {
                TemplatePage = new TemplatePageContent();
                SetDefaultsValues(); // Set all default values of the page
            }

            // Runs on both paths, so that every cell raises its property notifications after its
            // CellContent was replaced from the stored template or filled with defaults.
            RefreshAllElementsContent();
		}
        #endregion

        #region Helpers Methods
		/// <summary>
		/// Depth-first walk. Cells are collected directly, and only Panels that have children are
		/// descended into. A cell nested in a non-Panel container such as a Border or
		/// ContentControl is therefore not found, and nothing inside a cell is searched. The list
		/// argument is the shared accumulator; null starts a new one at the top-level call.
		/// </summary>
		private IList<BoardTemplateCell> GetAllBoardTemplateCell(IEnumerable uiElementCollection, List<BoardTemplateCell> list)
        {
			if (list == null)
				list = new List<BoardTemplateCell>();
			
			foreach (var element in uiElementCollection)
            {
				if (element is BoardTemplateCell)
					list.Add((BoardTemplateCell)element);
				else if (element is Panel && ((Panel)element).Children.Count > 0)
					GetAllBoardTemplateCell(((Panel)element).Children, list);
            }
			return list;
        }
		/// <summary>
		/// Resets the font combos to Arial 12 and the page to a white background with no image,
		/// then applies the ReportingUtilities header and footer defaults. The null test always
		/// passes because the TemplatePage getter creates a page when none exists.
		/// </summary>
		private void SetDefaultsValues()
        {
			FontFamilyCB.SelectedValue = FontFamilyComboBox.GetFontFamily("Arial");
			FontSizeCB.SelectedValue = 12;
			if (TemplatePage != null)
            {
				TemplatePage.PageBackgroundString = BoardUtilities.Utils.ConvertBrushToString(Brushes.White);
				TemplatePage.ImageBackgroundGuid = String.Empty;
            }
			SetHeaderDefaultsValues();
			SetFooterDefaultsValues();
        }
		private void SetHeaderDefaultsValues()
		{
            // Passes the left, center and right header contents, in that order, to the shared
            // ReportingUtilities helper.
            BoardClientLibrary.ReportingUtilities.SetHeaderDefaultsValues(HeaderLeft.CellContent, HeaderCenter.CellContent, HeaderRight.CellContent);
		}
		private void SetFooterDefaultsValues()
		{
            // Same as the header version, for the three footer contents.
            BoardClientLibrary.ReportingUtilities.SetFooterDefaultsValues(FooterLeft.CellContent, FooterCenter.CellContent, FooterRight.CellContent);
		}

		private void RefreshAllElementsContent()
        {
			foreach (var cell in AllBoardTemplateCell)
				cell.NotifyPropertiesChanged();
        }

		/// <summary>
		/// Fetches the capsule's selected template by Guid and passes it through Cloner.XamlClone
		/// before use. Each stored cell is matched to a named cell by its TemplateCellPosition.
		/// Positions outside the six cases are ignored, and a repeated position overwrites the
		/// earlier match. A cell with no stored entry keeps its XAML default, and a null result
		/// leaves the page and all cells untouched.
		/// </summary>
		private void ApplySelectedPrintTemplate()
        {
			var printTemplateData = BoardUtilities.Cloner.XamlClone<PrintTemplateData>(BoardCapsuleManager.PrintTemplateManager.GetPrintTemplate(BoardContext.Current.CurrentCapsule, BoardContext.Current.CurrentCapsule.SelectedPrintTemplate));

			if (printTemplateData != null)
			{
				TemplatePage = printTemplateData.TemplatePage;
				foreach (var templateCell in printTemplateData.TemplateCells)
				{
					switch (templateCell.TemplateCellPosition)
					{
						case TemplateCellPositionEnum.HeaderLeft:
							HeaderLeft.CellContent = templateCell;
							break;
						case TemplateCellPositionEnum.HeaderCenter:
							HeaderCenter.CellContent = templateCell;
							break;
						case TemplateCellPositionEnum.HeaderRight:
							HeaderRight.CellContent = templateCell;
							break;
						case TemplateCellPositionEnum.FooterLeft:
							FooterLeft.CellContent = templateCell;
							break;
						case TemplateCellPositionEnum.FooterCenter:
							FooterCenter.CellContent = templateCell;
							break;
						case TemplateCellPositionEnum.FooterRight:
							FooterRight.CellContent = templateCell;
							break;
					}
				}
			}
        }
		private void InsertTextInSelectedCell(string text)
        {
			if (SelectedCell != null)
            {
				var beforeText = SelectedCell.TBContent.Text;
                beforeText = beforeText.Remove(SelectedCell.TBContent.SelectionStart, SelectedCell.TBContent.SelectionLength);
                beforeText = beforeText.Insert(SelectedCell.TBContent.SelectionStart, text);
				SelectedCell.TBContent.Text = beforeText;
            }
        }
        /// <summary>
        /// The cell's ImageBackgroundGuid holds XAML text written by mWin_WindowClosed, and it is
        /// parsed back into an ImageBrush to prefill the dialog. Any failure is swallowed and the
        /// dialog opens with a null brush; this includes having no selected cell or text that is
        /// not an ImageBrush.
        /// </summary>
        private void ShowCustomBGConfigurationWindow()
        {
            ImageBrush bb = null;
            try
            {
                bb = (ImageBrush)XamlReader.Parse(SelectedCellContent.ImageBackgroundGuid);
            }
            catch { }
            CustomBackgroundConfigurationWindow window = new CustomBackgroundConfigurationWindow(bb, BackgroundTabs.Picture, true);

            //Handle the closing event of the window so that if the user clicks on the "OK"
            //button we can take the user defined values and assign them to the selected cell
            var modalParent = new BoardModalWindow(window, window.OkButton, window.CancelButton);
            modalParent.Title = BoardUtilities.Globalization.Localize.Me("Custom Background");
            modalParent.WindowClosed += new DialogClosing(mWin_WindowClosed);
            modalParent.ShowDialog();
        }
        /// <summary>
        /// Acts only when the custom background dialog was closed with its OK button. The brush
        /// from TempProperties is serialized with XamlWriter.Save and stored in the selected cell's
        /// ImageBackgroundGuid. A null brush, or no selected cell, leaves the cell unchanged.
        /// </summary>
        protected virtual void mWin_WindowClosed(object sender, DialogCloseEventArgs args)
        {
            if (args.DialogContent is CustomBackgroundConfigurationWindow && args.ClickedClosingButton == ((CustomBackgroundConfigurationWindow)args.DialogContent).OkButton)
            {
                BrushValueCommandParameter bcp = new BrushValueCommandParameter();
                Brush brush = (Brush)((CustomBackgroundConfigurationWindow)args.DialogContent).TempProperties;
                var selectedCellContent = SelectedCellContent;
                if (brush != null && selectedCellContent != null)
                    selectedCellContent.ImageBackgroundGuid = XamlWriter.Save(brush);
            }
        }
        /// <summary>
        /// Copies the margin chosen in BorderPicker to the selected cell's CellThickness. The
        /// constructor wires this handler, and TemplateCell_MouseLeftButtonUp syncs the picker in
        /// the other direction.
        /// </summary>
        private void BorderPicker_Changed(object sender, PresetBorderPickerEventArgs e)
        {
            SelectedCellContent.CellThickness = e.SelectedMargin;
        }
        #endregion

		#region Events
		/// <summary>
		/// A capsule with a null Path counts as never saved. Answering Yes still goes on to
		/// SaveTemplate; answering No marks the click handled and skips saving.
		/// </summary>
		private void _OKButton_Click(object sender, RoutedEventArgs e)
		{
			// Check if the capsule is saved
            if (BoardContext.Current.CurrentCapsule.Path == null)
            {
                if (BoardMessageBox.Show("The capsule has to be saved in order to perform this operation. Save now?",
                  "Save Required", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Asterisk) == System.Windows.MessageBoxResult.Yes)
                    SaveTemplate();
                else
                    e.Handled = true;
                return;
            }
            else
                SaveTemplate();
		}
        private void SaveTemplate()
        {
            // Save the print template in memory
            var isNewTemplate = BoardContext.Current.CurrentCapsule.SelectedPrintTemplate == Guid.Empty;
            // A new template gets its Guid assigned to the capsule before AddPrintTemplate runs,
            // so the capsule's selection and the stored template share one key. An existing
            // template is updated under its current Guid.
            if (isNewTemplate)
            {
                BoardContext.Current.CurrentCapsule.SelectedPrintTemplate = Guid.NewGuid();
                BoardCapsuleManager.PrintTemplateManager.AddPrintTemplate(BoardContext.Current.CurrentCapsule, TemplatePage, AllTemplateCellContent, BoardContext.Current.CurrentCapsule.SelectedPrintTemplate);
            }
            else
                BoardCapsuleManager.PrintTemplateManager.UpdatePrintTemplate(BoardContext.Current.CurrentCapsule, TemplatePage, AllTemplateCellContent, BoardContext.Current.CurrentCapsule.SelectedPrintTemplate);
            // Save capsule and remove the template if there was an error
            if (!BoardCapsuleManager.CapsuleManager.SaveCapsule(BoardContext.Current.CurrentCapsule))
            {
                // The template was already added or updated in memory before the save was
                // attempted, so a failed save removes a newly added template again and resets the
                // selection to Guid.Empty; the next OK click then goes through the add branch with
                // a fresh Guid. A template that was already stored is kept.
                if (isNewTemplate)
                {
                    BoardCapsuleManager.PrintTemplateManager.DeletePrintTemplate(BoardContext.Current.CurrentCapsule, BoardContext.Current.CurrentCapsule.SelectedPrintTemplate);
                    BoardContext.Current.CurrentCapsule.SelectedPrintTemplate = Guid.Empty;
                }
            }
        }

		private void _CancelButton_Click(object sender, RoutedEventArgs e)
		{
			//no processing needed here
		}
	
		/// <summary>
		/// Clicking the cell that is already selected does nothing. Otherwise every cell loses its
		/// border brush and selection, and the clicked cell gets a 1-pixel black outline. The font
		/// combos then show its family and size, and the flags switch to cell mode.
		/// </summary>
		private void TemplateCell_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			var element = (BoardTemplateCell)sender;
			if (!element.IsSelected)
			{
                // Change the selection of all cells
				foreach (var cell in AllBoardTemplateCell)
				{
					cell.BBrush = Brushes.Transparent;
					cell.IsSelected = false;
				}

                // Highlight the selected cell
                element.IsSelected = true;
                element.BThickness = new Thickness(1);
                element.BBrush = Brushes.Black;

                // Apply settings of the selected cell
                FontFamilyCB.SelectedValue = new FontFamilyConverter().ConvertFromString(element.CellContent.CellFontFamilyName);
                FontSizeCB.SelectedValue = element.CellContent.CellFontSize;

				// Set command flags
				IsOneCellSelected = true;
				IsPageSelected = false;

                // Runs after IsSelected was set, so SelectedCellContent now returns the clicked
                // cell's content and the picker shows its thickness.
                BorderPicker.ReSyntonizePicker(SelectedCellContent.CellThickness);
			}
		}
		/// <summary>
		/// Clicking the grid outside a cell switches to page mode. All cells are deselected, and
		/// page background commands now act on TemplatePage.
		/// </summary>
		private void MainGridLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
            // Deselect all cells
			foreach (var element in AllBoardTemplateCell)
			{
				element.BBrush = Brushes.Transparent;
				element.IsSelected = false;
			}
			// Move the focus away from the PresetBorderPicker
			if (ResetDefaults.Focusable)
				this.ResetDefaults.Focus();
			// Set command flags
			IsOneCellSelected = false;
			IsPageSelected = true;
		}

        /// <summary>
        /// Removes every cell's border by setting its thickness to zero, whatever the selection;
        /// border brushes are left as they are.
        /// </summary>
        private void ClearAllBorders_Click(object sender, RoutedEventArgs e)
        {
            foreach (var element in AllBoardTemplateCell)
                element.CellContent.CellThickness = new Thickness(0);
        }
		#endregion

		#region Commands

        #region Form -> Individual

		/// <summary>
		/// Resets the page, the font combos and all header and footer defaults without asking,
		/// unlike the clear commands below.
		/// </summary>
		public void ResetToDefaultsCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			SetDefaultsValues();
		}
        public void ResetHeaderDefaultsCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
			SetHeaderDefaultsValues();
        }
        public void ResetFooterDefaultsCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
			SetFooterDefaultsValues();
        }
		#endregion

        #region Form -> All
		/// <summary>
		/// After a Yes answer, empties the selected cell's text and image but keeps its formatting.
		/// With no cell selected, the prompt still appears and then nothing changes.
		/// </summary>
		public void ClearSelectedCellContentCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Ask the user for confirmation
			if (BoardMessageBox.Show("You are removing the content of the selected cell.\r\nDo you want to continue?",
				"Clear selection", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				return;
			if (SelectedCell != null)
			{
				SelectedCellContent.ImageBackgroundGuid = String.Empty;
				SelectedCellContent.CellTextContent = String.Empty;
			}
		}
		/// <summary>
		/// Returns the selected cell to default formatting through ResetCellToDefaultFormattings,
		/// leaving its text and image in place.
		/// </summary>
		public void ClearSelectedCellFormattingsCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Ask the user for confirmation
			if (BoardMessageBox.Show("You are removing all the formattings of the selected cell.\r\nDo you want to continue?",
				"Clear formattings", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				return;
			if (SelectedCell != null)
				SelectedCellContent.ResetCellToDefaultFormattings();
		}
		/// <summary>
		/// Empties the text and image of every cell found in the grid, keeping all formatting and
		/// the page background.
		/// </summary>
		public void ClearAllCellsContentCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Ask the user for confirmation
			if (BoardMessageBox.Show("You are removing all the content of the print template.\r\nDo you want to continue?",
				"Clear all", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				return;
			foreach (var element in AllBoardTemplateCell)
			{
				element.CellContent.ImageBackgroundGuid = String.Empty;
				element.CellContent.CellTextContent = String.Empty;
			}
		}
		/// <summary>
		/// Resets formatting on every cell found in the grid; text, images and the page background
		/// are kept.
		/// </summary>
		public void ClearAllCellsFormattingsCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Ask the user for confirmation
			if (BoardMessageBox.Show("You are removing all the formattings of the print template.\r\nDo you want to continue?",
				"Clear formattings", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				return;
			foreach (var element in AllBoardTemplateCell)
			{
				element.CellContent.ResetCellToDefaultFormattings();
			}
		}
		#endregion

		#region Insert -> Header/Footer Elements
		/// <summary>
		/// Inserts the token as plain text at the caret of the selected cell; the other
		/// single-token commands in this group work the same way.
		/// </summary>
		public void InsertPageNumberCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
			InsertTextInSelectedCell("@PageNumber");
        }
		public void InsertCurrentDateCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
            // The dialog gets a callback that receives the formatted result string. The callback
            // inserts it into whichever cell is selected when it runs.
            DateTimeConfigWindow window = new DateTimeConfigWindow(ShowDateOrTimeEnum.Date,
                result =>
                {
                    InsertTextInSelectedCell(result);
                });

            var modalParent = new BoardModalWindow(window, window.OKButton, window.CancelButton);
            modalParent.Title = BoardUtilities.Globalization.Localize.Me("Configure the date format");
            modalParent.ShowDialog();
		}
		/// <summary>
		/// Same flow as InsertCurrentDateCommandExecute, with the time mode and its own title.
		/// </summary>
		public void InsertCurrentTimeCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
            DateTimeConfigWindow window = new DateTimeConfigWindow(ShowDateOrTimeEnum.Time,
                result =>
                {
                    InsertTextInSelectedCell(result);
                });

            var modalParent = new BoardModalWindow(window, window.OKButton, window.CancelButton);
            modalParent.Title = BoardUtilities.Globalization.Localize.Me("Configure the time format");
            modalParent.ShowDialog();
		}
		public void InsertCapsuleNameCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			InsertTextInSelectedCell("@Capsule");
		}
		public void InsertScreenNameCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			InsertTextInSelectedCell("@Screen");
		}
		public void InsertTitleCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			InsertTextInSelectedCell("@Title");
		}
		public void InsertDatabaseNameCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			InsertTextInSelectedCell("@DataBase");
		}
		public void InsertSelectionCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			InsertTextInSelectedCell("@Selection");
		}
		/// <summary>
		/// Images go through the custom background dialog rather than a text token. The result
		/// lands in ImageBackgroundGuid when that dialog is closed with OK.
		/// </summary>
		public void InsertImageCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			ShowCustomBGConfigurationWindow();
		}
		public void InsertUserNameCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			InsertTextInSelectedCell("@UserName");
		}
		#endregion

		#region Format -> Individual
		/// <summary>
		/// Takes the brush from the ribbon's command parameter. A selected cell takes precedence
		/// over the page, ImageBrush values are refused on both paths, and the brush is stored as a
		/// string through ConvertBrushToString. A missing or non-Brush parameter changes nothing.
		/// </summary>
		public void ApplyBackgroundCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			Brush brush = null;
			var parameter = e.Parameter as IValueCommandParameter;
			if (parameter != null)
				brush = parameter.Value as Brush;
			if (IsOneCellSelected && SelectedCellContent != null && brush != null)
            {
				if (brush is ImageBrush)
					return; // Deny ImageBrush since images are handled by the image command.
				SelectedCellContent.CellBackgroundString = BoardUtilities.Utils.ConvertBrushToString(brush);
            }
			else if (IsPageSelected && brush != null)
            {
				if (brush is ImageBrush)
					return; // Deny ImageBrush since images are handled by the image command.
				TemplatePage.PageBackgroundString = BoardUtilities.Utils.ConvertBrushToString(brush);
			}
		}
		/// <summary>
		/// Restores the default background of the current target: transparent for a cell, and white
		/// for the page, matching the page default set in SetDefaultsValues.
		/// </summary>
		public void ApplyDefaultBackgroundCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
            // Check, cell or page is selected
            if (SelectedCellContent == null && !IsPageSelected)
                return;
			if (IsOneCellSelected)
				SelectedCellContent.CellBackgroundString = BoardUtilities.Utils.ConvertBrushToString(Brushes.Transparent);
			else if (IsPageSelected)
				TemplatePage.PageBackgroundString = BoardUtilities.Utils.ConvertBrushToString(Brushes.White);
		}
        /// <summary>
        /// Stores a ribbon-chosen foreground brush as a string on the selected cell. A parameter
        /// that is missing, or that is not a Brush, is ignored.
        /// </summary>
        public void ApplyForegroundCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Check, cell is selected (For some reason, IsCellOrPageSelected doesnt work)
            if (SelectedCellContent == null)
                return;
            var parameter = e.Parameter as IValueCommandParameter;
            if (parameter != null)
            {
                var brush = parameter.Value as Brush;
                if (brush != null)
                    SelectedCellContent.CellForegroundString = BoardUtilities.Utils.ConvertBrushToString(brush);
            }
        }
        /// <summary>
        /// Black is the default foreground restored here.
        /// </summary>
        public void ApplyDefaultForegroundCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Check, cell is selected (For some reason, IsCellOrPageSelected doesnt work)
            if (SelectedCellContent == null)
                return;
            SelectedCellContent.CellForegroundString = BoardUtilities.Utils.ConvertBrushToString(Brushes.Black);
        }
		/// <summary>
		/// Each of the six alignment handlers sets one axis of the selected cell and leaves the
		/// other axis as it was.
		/// </summary>
		public void AlignLeftCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
            // Check, cell is selected (For some reason, IsCellOrPageSelected doesnt work)
            if (SelectedCellContent == null)
                return;
			SelectedCellContent.CellHorizontalAlign = HorizontalAlignment.Left;
		}
        public void AlignRightCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Check, cell is selected (For some reason, IsCellOrPageSelected doesnt work)
            if (SelectedCellContent == null)
                return;
           SelectedCellContent.CellHorizontalAlign = HorizontalAlignment.Right;
        }
        public void AlignCenterCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Check, cell is selected (For some reason, IsCellOrPageSelected doesnt work)
            if (SelectedCellContent == null)
                return;
            SelectedCellContent.CellHorizontalAlign = HorizontalAlignment.Center;
        }
        public void AlignTopCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Check, cell is selected (For some reason, IsCellOrPageSelected doesnt work)
            if (SelectedCellContent == null)
                return;
            SelectedCellContent.CellVerticalAlign = VerticalAlignment.Top;
        }
        public void AlignMiddleCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Check, cell is selected (For some reason, IsCellOrPageSelected doesnt work)
            if (SelectedCellContent == null)
                return;
            SelectedCellContent.CellVerticalAlign = VerticalAlignment.Center;
        }
        public void AlignBottomCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Check, cell is selected (For some reason, IsCellOrPageSelected doesnt work)
            if (SelectedCellContent == null)
                return;
            SelectedCellContent.CellVerticalAlign = VerticalAlignment.Bottom;
        }

        /// <summary>
        /// The border colour goes into CellBorderBrushString; the border width is handled
        /// separately by BorderPicker and ClearAllBorders_Click.
        /// </summary>
        public void ApplyBorderCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Check, cell is selected (For some reason, IsCellOrPageSelected doesnt work)
            if (SelectedCellContent == null)
                return;
            var parameter = e.Parameter as IValueCommandParameter;
            if (parameter != null)
            {
                var brush = parameter.Value as Brush;
                if (brush != null)
                    SelectedCellContent.CellBorderBrushString = BoardUtilities.Utils.ConvertBrushToString(brush);
            }
        }
        /// <summary>
        /// Black is restored as the default border brush.
        /// </summary>
        public void ApplyDefaultBorderCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Check, cell is selected (For some reason, IsCellOrPageSelected doesnt work)
            if (SelectedCellContent == null)
                return;
            SelectedCellContent.CellBorderBrushString = BoardUtilities.Utils.ConvertBrushToString(Brushes.Black);
        }
		/// <summary>
		/// NaN values from the parameter are ignored, so the stored size stays a number.
		/// </summary>
		public void FontSizeCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
            // Check, cell is selected (For some reason, IsCellOrPageSelected doesnt work)
            if (SelectedCellContent == null)
                return;
			var parameter = e.Parameter as DoubleValueCommandParameter;
			if (parameter != null && !Double.IsNaN(parameter.Value))
				SelectedCellContent.CellFontSize = parameter.Value;
		}
		/// <summary>
		/// The family is stored by name through FontFamilyConverter, and
		/// TemplateCell_MouseLeftButtonUp converts it back when the cell is selected.
		/// </summary>
		public void FontFamilyCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Check, cell is selected (For some reason, IsCellOrPageSelected doesnt work)
			if (SelectedCellContent == null)
				return;
			var parameter = e.Parameter as FontFamilyValueCommandParameter;
			if (parameter != null && parameter.Value != null)
				SelectedCellContent.CellFontFamilyName = (new FontFamilyConverter().ConvertToString(parameter.Value));
		}
		/// <summary>
		/// Steps down by one only while the size is above 8. From 12, four clicks reach 8, and
		/// further clicks do nothing.
		/// </summary>
		public void DecreaseFontSizeCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Check, cell is selected (For some reason, IsCellOrPageSelected doesnt work)
			if (SelectedCellContent == null)
				return;
			if (SelectedCellContent.CellFontSize > 8)
				SelectedCellContent.CellFontSize -= 1;
		}
		/// <summary>
		/// Steps up by one only while the size is below 200. A size of 199 becomes 200, and further
		/// clicks do nothing.
		/// </summary>
		public void IncreaseFontSizeCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Check, cell is selected (For some reason, IsCellOrPageSelected doesnt work)
			if (SelectedCellContent == null)
				return;
			if (SelectedCellContent.CellFontSize < 200)
				SelectedCellContent.CellFontSize += 1;
		}
		/// <summary>
		/// Toggles only between Normal and Bold; a weight that is neither, such as SemiBold, is
		/// left unchanged.
		/// </summary>
		public void ToggleBoldCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Check, cell is selected (For some reason, IsCellOrPageSelected doesnt work)
			if (SelectedCellContent == null)
				return;
			if (SelectedCellContent.CellFontWeight == FontWeights.Normal)
				SelectedCellContent.CellFontWeight = FontWeights.Bold;
			else if (SelectedCellContent.CellFontWeight == FontWeights.Bold)
				SelectedCellContent.CellFontWeight = FontWeights.Normal;
		}
		/// <summary>
		/// Toggles only between Normal and Italic; Oblique or any other style is left unchanged.
		/// </summary>
		public void ToggleItalicCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Check, cell is selected (For some reason, IsCellOrPageSelected doesnt work)
			if (SelectedCellContent == null)
				return;
			if (SelectedCellContent.CellFontStyle == FontStyles.Normal)
				SelectedCellContent.CellFontStyle = FontStyles.Italic;
			else if (SelectedCellContent.CellFontStyle == FontStyles.Italic)
				SelectedCellContent.CellFontStyle = FontStyles.Normal;
		}
		#endregion
		
		#region Format -> All

		/// <summary>
		/// CanExecute handler for commands that stay enabled whatever is selected.
		/// </summary>
		public void CanAlwaysExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		/// <summary>
		/// Enables formatting commands only in cell mode, so a page selection alone leaves them
		/// disabled. The IsOneCellSelected setter triggers the requery that updates this result.
		/// </summary>
		public void FormatCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (IsOneCellSelected)
				e.CanExecute = true;
			else
				e.CanExecute = false;
		}
		#endregion

		#endregion

		#region IDisposable
		/// <summary>
		/// Releases nothing of its own; it forces two full garbage collections.
		/// </summary>
		public void Dispose()
		{
			GC.Collect();
			GC.Collect();
		}
		#endregion
	}
}
