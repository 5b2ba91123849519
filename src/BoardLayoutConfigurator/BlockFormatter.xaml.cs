/*
 * Edits the single row format of the block held by the enclosing BlockWindow. It keeps that format
 * in RowsFormat under key 0, so the base format window and its grid (fed by the one-element
 * ElementsToDisplay table) work on the same object as TempBlock.BlockFormat. The Loaded handler
 * must run first: it finds the BlockWindow, seeds key 0 and subscribes to TempBlock changes, which
 * Dispose later removes. Enabling, pasting and clearing each replace the format and key 0
 * together, then raise the same three change notifications. A TotalMode change forces a format
 * into existence and sets its summary functions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using BoardSharedStructures;
using BoardClientLibrary;
using BoardSilverlightSharedStructures;
using System.Windows;
using System.Windows.Controls;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using BoardBaseClasses;
using BoardLayoutConfigurator;
using BoardUtilities;
using EvvaRex;
using EvvaRex.DB_Manager;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Infragistics.Windows.Editors;

namespace BoardLayoutConfigurator
{
    /// <summary>
    /// Interaction logic for BlockFormatter.xaml
    /// </summary>
    public partial class BlockFormatterWindow : AbstractFormatWindow, IDisposable
    {
        /// <summary>
        /// Found in the Loaded handler and null until then, so the bound properties return null or
        /// false before the control is loaded.
        /// </summary>
        private BlockWindow m_BlockWindow;
        /// <summary>
        /// Same block as m_BlockWindow.TempBlock, cached when its PropertyChanged handler is
        /// attached; ManageTotalMode reads it.
        /// </summary>
        private Block m_TempBlock;

        public BlockFormatterWindow()
        {
            // Key 0 holds the block's format; the selection handler adds other keys, one per
            // element index.
            RowsFormat = new GenericSerializableHashtable<Int32, RowFormat>();
            InitializeComponent();
            SourceDataGrid.SelectedItemsChanged += SourceDataGrid_SelectedItemsChanged;

            Loaded += BlockFormatter_Loaded;
        }

        private void TempBlock_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A TotalMode change turns formatting on if it was off, which creates a fresh
            // RowFormat through the setter, so ManageTotalMode has a format to write into.
            if (e.PropertyName == "TotalMode")
            {
                if(!IsFormatEnabled) IsFormatEnabled = true;

                ManageTotalMode();

                NotifyPropertyChanged("ElementsToDisplay");
                NotifyPropertyChanged("IsFormatEnabled");
                NotifyPropertyChanged("BlockFormatter");
            }
        }

        /// <summary>
        /// Writes the TotalMode's description as the SummaryFunction of both the total and grand
        /// total formats. For Calculated, CalculatedAndDisplayed and NoTotal it clears both, and it
        /// does nothing while no format exists.
        /// </summary>
        private void ManageTotalMode()
        {
            if (IsFormatEnabled)
            {
                if (m_TempBlock.TotalMode != TotalModeEnum.Calculated && m_TempBlock.TotalMode != TotalModeEnum.CalculatedAndDisplayed && m_TempBlock.TotalMode != TotalModeEnum.NoTotal)
                {
                    m_TempBlock.BlockFormat.GrandTotalFormat.SummaryFunction = m_TempBlock.TotalMode.GetDescription();
                    m_TempBlock.BlockFormat.TotalFormat.SummaryFunction = m_TempBlock.TotalMode.GetDescription();
                }
                else if(m_TempBlock.BlockFormat != null)
                {
                    m_TempBlock.BlockFormat.GrandTotalFormat.SummaryFunction = string.Empty;
                    m_TempBlock.BlockFormat.TotalFormat.SummaryFunction = string.Empty;
                }
            }
        }

        private void CopyClick(object sender, RoutedEventArgs e)
        {
            // Only key 0 is copied; if it is absent nothing is stored and any earlier copy in
            // BoardContext.Current stays in place.
            if (RowsFormat.ContainsKey(0))
                BoardContext.Current.CopiedBlockFormat = RowsFormat[0];
            NotifyPropertyChanged("IsPasteEnabled");
        }

        /// <summary>
        /// Reads the copy kept in BoardContext.Current rather than in this window; CopyClick raises
        /// the change notification after storing one.
        /// </summary>
        public bool IsPasteEnabled
        {
            get
            {
                return BoardContext.Current.CopiedBlockFormat != null;
            }
        }

        private void PasteClick(object sender, RoutedEventArgs e)
        {
            RowFormat copiedRowFormat = BoardContext.Current.CopiedBlockFormat;

            if(copiedRowFormat != null)
            {
                // apply settings to row and UI
                m_BlockWindow.TempBlock.BlockFormat = copiedRowFormat.Clone();
                // Remove then Add keeps key 0 pointing at the new format without handing Add an
                // existing key; the setter and ClearAll use the same pattern.
                if(RowsFormat.ContainsKey(0))
                    RowsFormat.Remove(0);
                RowsFormat.Add(0, m_BlockWindow.TempBlock.BlockFormat);
                NotifyPropertyChanged("ElementsToDisplay");
                NotifyPropertyChanged("IsFormatEnabled");
                NotifyPropertyChanged("BlockFormatter");
            }
        }

        /// <summary>
        /// Returns TempBlock's format directly; after every replace it is the same object as the
        /// RowsFormat entry under key 0.
        /// </summary>
        public RowFormat BlockFormatter
        {
            get 
            {
                if (m_BlockWindow != null && m_BlockWindow.TempBlock != null)
                {
                    return m_BlockWindow.TempBlock.BlockFormat;
                }

                return null;
            }
        }

        public bool IsFormatEnabled
        {
            get
            {
                // Enabled just means the block has a non-null BlockFormat; there is no separate
                // flag.
                return m_BlockWindow != null && m_BlockWindow.TempBlock != null && m_BlockWindow.TempBlock.BlockFormat != null;
            }
            set
            {
                if(m_BlockWindow != null && m_BlockWindow.TempBlock != null)
                {
                    // Turning on discards any existing format for an empty RowFormat. Turning off
                    // nulls it and empties RowsFormat entirely, including the per-element entries
                    // from the selection handler.
                    if (value)
                    {
                        m_BlockWindow.TempBlock.BlockFormat = new RowFormat();
                        if(RowsFormat.ContainsKey(0))
                            RowsFormat.Remove(0);
                        RowsFormat.Add(0, m_BlockWindow.TempBlock.BlockFormat);
                    }
                    else
                    {
                        m_BlockWindow.TempBlock.BlockFormat = null;
                        RowsFormat.Clear();                    
                    }
                }

                // Brings the new format's summary functions in line with the current TotalMode;
                // with no format it does nothing.
                ManageTotalMode();

                NotifyPropertyChanged("ElementsToDisplay");
                NotifyPropertyChanged("IsFormatEnabled");
                NotifyPropertyChanged("BlockFormatter");
            }
        }

        protected void ClearAll(object sender, RoutedEventArgs e)
        {
            // Only an explicit No aborts; Yes replaces the format with an empty RowFormat.
            if (MessageBoxResult.No.Equals(BoardMessageBox.Show("Do you want to clear all?", "Rows formatter", MessageBoxButton.YesNo, MessageBoxImage.Exclamation)))
                return;

            if (m_BlockWindow != null && m_BlockWindow.TempBlock != null)
            {
                m_BlockWindow.TempBlock.BlockFormat = new RowFormat();
                if (RowsFormat.ContainsKey(0))
                    RowsFormat.Remove(0);
                RowsFormat.Add(0, m_BlockWindow.TempBlock.BlockFormat);
                NotifyPropertyChanged("ElementsToDisplay");
                NotifyPropertyChanged("IsFormatEnabled");
                NotifyPropertyChanged("BlockFormatter");
            }
        }

        private void BlockFormatter_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes at once, so a later reload does not add key 0 a second time or attach a
            // second TempBlock handler.
            Loaded -= BlockFormatter_Loaded;

            m_BlockWindow = BoardClientUtils.FindParent(this, typeof(BlockWindow)) as BlockWindow;
            // Key 0 is seeded only when the block already has a format; otherwise formatting
            // starts disabled.
            if (m_BlockWindow != null && m_BlockWindow.TempBlock != null && m_BlockWindow.TempBlock.BlockFormat != null)
            {
                RowsFormat.Add(0, m_BlockWindow.TempBlock.BlockFormat);
                NotifyPropertyChanged("ElementsToDisplay");
                NotifyPropertyChanged("IsFormatEnabled");
                NotifyPropertyChanged("BlockFormatter");
            }

            FontFamilyCB.SelectedValue = FontFamilyComboBox.GetFontFamily("Arial");
            FontSizeCB.SelectedValue = 12;

            // Caches the block and listens for TotalMode changes; Dispose detaches this handler.
            m_TempBlock = m_BlockWindow.TempBlock;
            m_BlockWindow.TempBlock.PropertyChanged += TempBlock_PropertyChanged;
        }

        private void SourceDataGrid_SelectedItemsChanged(object sender, SelectedItemsChangedEventArgs e)
        {
            if (SourceDataGrid != null && SourceDataGrid.SelectedItems.Cells.Count > 0)
            {
                // Only the first selected cell is used; its value carries the element whose index
                // is the key and the type passed to GetBasedOnType.
                RowFormatterValue rowFormatterValue = (RowFormatterValue)SourceDataGrid.SelectedItems.Cells[0].Value;

                // Creates the element's entry on first selection, so GetBasedOnType below has a
                // format to read.
                if (!RowsFormat.ContainsKey((int)rowFormatterValue.Element.Idx))
                    RowsFormat.Add((int)rowFormatterValue.Element.Idx, new RowFormat());

                // All cells should have at least one border - default is the right and bottom ones
                if (RowsFormat[(int)rowFormatterValue.Element.Idx].GetBasedOnType(rowFormatterValue.Type).BorderThickness == null)
                    RowsFormat[(int)rowFormatterValue.Element.Idx].GetBasedOnType(rowFormatterValue.Type).BorderThickness = new System.Windows.Thickness(0, 0, 1, 1);
            }
        }

        public DataTable ElementsToDisplay
        {
            get
            {
                // One element with index 0, matching the key 0 under which the block's format is
                // kept.
                return GetTableFromElements(new List<Element>() { new Element((uint)0, string.Empty, "Column") });
            }
        }

        /// <summary>
        /// Supplies the base format window with the grid it operates on.
        /// </summary>
        protected override XamDataGrid GetDataGrid()
        {
            return SourceDataGrid;
        }

        #region IDisposable Members

        /// <summary>
        /// Detaching the handler leaves the block holding no reference to this window through its
        /// PropertyChanged event.
        /// </summary>
        public void Dispose()
        {
            if (m_BlockWindow != null)
            {
                m_BlockWindow.TempBlock.PropertyChanged -= TempBlock_PropertyChanged;
            }
        }

        #endregion
    }
}
