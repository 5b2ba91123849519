/*
 * Lets the user choose which cell edges get a border and how thick it is, and turns that choice
 * into a Thickness. Radio-button clicks set KindOfBorder and the thickness combo sets
 * SelectedStroke; both paths end in BuildSelectedMargin, which rebuilds SelectedMargin and reports
 * it through MarginChanged. ReSyntonizePicker works the other way, setting the radio buttons,
 * KindOfBorder and combo from an existing Thickness. The shared flag m_mustApplySelectedMargin
 * stops that sync from being reported back as a user change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TelriVio
{
    public partial class PresetBorderPicker : BoardBaseClasses.BoardBindableUserControl
    {
        /// <summary>
        /// This default stays in effect until a combo item is chosen, since the combo starts with
        /// no selection.
        /// </summary>
        private double m_selectedStroke = 1.0;
        private BoardUtilities.CellBorderEum m_kindOfBorder = BoardUtilities.CellBorderEum.ALL;
        /// <summary>
        /// When false, the next BuildSelectedMargin updates SelectedMargin without raising
        /// MarginChanged. BuildSelectedMargin sets it back to true every time, so one false
        /// silences exactly one build.
        /// </summary>
        bool m_mustApplySelectedMargin = true;

        public delegate void MarginChangedEventHandler(object sender, PresetBorderPickerEventArgs e);
        /// <summary>
        /// Raised with the newly built margin after the user picks a border kind or thickness, but
        /// not for rebuilds done while ReSyntonizePicker has cleared the flag.
        /// </summary>
        public event MarginChangedEventHandler MarginChanged;
        protected virtual void OnMarginChanged(PresetBorderPickerEventArgs e)
        {
            if (MarginChanged != null)
                MarginChanged(this, e);
        }


        List <StrokeThicknessComboItem> m_comboItems;
        public List<StrokeThicknessComboItem> ComboItems
        {
            get
            {
                // Built once, on first read. The order matters because ReSyntonizePicker maps 1.0,
                // 2.0 and 5.0 to indices 0, 1 and 2 of this list.
                if (m_comboItems == null)
                {
                    m_comboItems = new List<StrokeThicknessComboItem>();
                    m_comboItems.Add(new StrokeThicknessComboItem("1px", 1.0));
                    m_comboItems.Add(new StrokeThicknessComboItem("2px", 2.0));
                    m_comboItems.Add(new StrokeThicknessComboItem("5px", 5.0));
                }
                return m_comboItems;
            }
        }

        public double SelectedStroke
        {
            get 
            { 
                return m_selectedStroke; 
            }
            set 
            { 
                m_selectedStroke = value;
                this.NotifyPropertyChanged("SelectedStroke");
            }
        }
 
        public BoardUtilities.CellBorderEum KindOfBorder
        {
            get 
            { 
                return m_kindOfBorder; 
            }
            set 
            { 
                m_kindOfBorder = value;
                this.NotifyPropertyChanged("KindOfBorder");
            }
        }

        Thickness m_selectedMargin;
        public Thickness SelectedMargin
        {
            get
            {
                return m_selectedMargin;
            }
            set
            {
                m_selectedMargin = value;
                this.NotifyPropertyChanged("SelectedMargin");
            }
        }

        public PresetBorderPicker()
        {
            this.InitializeComponent();
            // Starts with no thickness shown; RadioButton_Click selects the first item on the
            // first border pick.
            this.ThicknessCombo.SelectedIndex = -1;
        }

        private void RadioButton_Click(object sender, RoutedEventArgs e)
        {
            // Load RadioButton.  
            RadioButton rb = sender as RadioButton;

            // The radio button's Name selects the border kind. A name that matches no case leaves
            // KindOfBorder unchanged, but the margin is still rebuilt.
            switch (rb.Name)
            {
                case "NoBorders":
                    KindOfBorder = BoardUtilities.CellBorderEum.NONE;
                    break;
                case "AllBorders":
                    KindOfBorder = BoardUtilities.CellBorderEum.ALL;
                    break;
                case "TopBorder":
                    KindOfBorder = BoardUtilities.CellBorderEum.TOP;
                    break;
                case "LeftBorder":
                    KindOfBorder = BoardUtilities.CellBorderEum.LEFT;
                    break;
                case "BottomBorder":
                    KindOfBorder = BoardUtilities.CellBorderEum.BOTTOM;
                    break;
                case "RightBorder":
                    KindOfBorder = BoardUtilities.CellBorderEum.RIGHT;
                    break;
                case "TopAndBottomBorders":
                    KindOfBorder = BoardUtilities.CellBorderEum.TOPANDBOTTOM;
                    break;
                case "LeftAndRightBorders":
                    KindOfBorder = BoardUtilities.CellBorderEum.LEFTANDRIGHT;
                    break;
            }
            // On the first pick the combo is still empty, so it moves to the 1px item. That change
            // can already run BuildSelectedMargin through ThicknessCombo_SelectionChanged before
            // the explicit call below.
            if (this.ThicknessCombo.SelectedIndex == -1)
            {
                this.ThicknessCombo.SelectedIndex = 0;
            }

            // Makes sure the margin built below is reported even if an earlier step cleared the
            // flag.
            m_mustApplySelectedMargin = true;

            BuildSelectedMargin();
        }

        private void ThicknessCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast expects the Actipro ribbon ComboBox as sender; any other sender throws
            // InvalidCastException.
            ActiproSoftware.Windows.Controls.Ribbon.Controls.ComboBox combo = (ActiproSoftware.Windows.Controls.Ribbon.Controls.ComboBox)sender;
            StrokeThicknessComboItem item = (StrokeThicknessComboItem)combo.SelectedItem;
            // SelectedItem is null when the index is -1, as set by the constructor or by
            // ReSyntonizePicker for a non-preset thickness. In that case the stroke and margin
            // stay as they were.
            if (item != null)
            {
                SelectedStroke = item.StrokeThicknessValue;
                BuildSelectedMargin();
            }            
        }

        private void BuildSelectedMargin()
        {
            // Maps the border kind and the current stroke to Thickness(left, top, right, bottom).
            // For example, LEFTANDRIGHT with a 2px stroke gives Thickness(2, 0, 2, 0). A kind with
            // no case leaves SelectedMargin as it was.
            switch (KindOfBorder)
            {
                case BoardUtilities.CellBorderEum.ALL:
                    SelectedMargin = new Thickness(SelectedStroke);
                    break;
                case BoardUtilities.CellBorderEum.BOTTOM:
                    SelectedMargin = new Thickness(0, 0, 0, SelectedStroke);
                    break;
                case BoardUtilities.CellBorderEum.LEFTANDRIGHT:
                    SelectedMargin = new Thickness(SelectedStroke, 0, SelectedStroke, 0);
                    break;
                case BoardUtilities.CellBorderEum.LEFT:
                    SelectedMargin = new Thickness(SelectedStroke, 0, 0, 0);
                    break;
                case BoardUtilities.CellBorderEum.NONE:
                    SelectedMargin = new Thickness(0);
                    break;
                case BoardUtilities.CellBorderEum.RIGHT:
                    SelectedMargin = new Thickness(0, 0, SelectedStroke, 0);
                    break;
                case BoardUtilities.CellBorderEum.TOPANDBOTTOM:
                    SelectedMargin = new Thickness(0, SelectedStroke, 0, SelectedStroke);
                    break;
                case BoardUtilities.CellBorderEum.TOP:
                    SelectedMargin = new Thickness(0, SelectedStroke, 0, 0);
                    break;
            }

            // Skipped once after ReSyntonizePicker clears the flag, so syncing from an existing
            // border does not echo back as a new change.
            if (m_mustApplySelectedMargin)
            {
                OnMarginChanged(new PresetBorderPickerEventArgs(SelectedMargin));
            }
            m_mustApplySelectedMargin = true;
        }

        /// <summary>
        /// Sets the picker to match an existing Thickness. Any nonzero side counts as bordered, and
        /// the largest side picks the combo item. Setting IsChecked does not raise Click, so
        /// KindOfBorder is assigned next to each radio button.
        /// </summary>
        public void ReSyntonizePicker(Thickness currentThickness)
        {
            // Resinchronize stroke
            bool isTop = (currentThickness.Top == 0f) ? false : true;
            bool isBottom = (currentThickness.Bottom == 0f) ? false : true;
            bool isLeft = (currentThickness.Left == 0f) ? false : true;
            bool isRight = (currentThickness.Right == 0f) ? false : true;
            // For example, Thickness(0, 2, 0, 2) marks top and bottom, which gives TOPANDBOTTOM,
            // and its maximum of 2 selects index 1.
            double maxDimension = Math.Max(Math.Max(currentThickness.Top, currentThickness.Bottom), Math.Max(currentThickness.Left, currentThickness.Right));

            if (isLeft && isTop && isRight && isBottom)
            {
                this.AllBorders.IsChecked = true;
                KindOfBorder = BoardUtilities.CellBorderEum.ALL;
            }
            else if (!isLeft && !isTop && !isRight && isBottom)
            {
                this.BottomBorder.IsChecked = true;
                KindOfBorder = BoardUtilities.CellBorderEum.BOTTOM;
            }
            else if (isLeft && !isTop  && isRight && !isBottom)
            {
                this.LeftAndRightBorders.IsChecked = true;
                KindOfBorder = BoardUtilities.CellBorderEum.LEFTANDRIGHT;
            }
            else if (isLeft && !isTop && !isRight && !isBottom)
            {
                this.LeftBorder.IsChecked = true;
                KindOfBorder = BoardUtilities.CellBorderEum.LEFT;
            }
            else if (!isLeft && !isTop && !isRight && !isBottom)
            {
                this.NoBorders.IsChecked = true;
                KindOfBorder = BoardUtilities.CellBorderEum.NONE;
            }
            else if (!isLeft && !isTop && isRight && !isBottom)
            {
                this.RightBorder.IsChecked = true;
                KindOfBorder = BoardUtilities.CellBorderEum.RIGHT;
            }
            else if (!isLeft && isTop && !isRight && isBottom)
            {
                this.TopAndBottomBorders.IsChecked = true;
                KindOfBorder = BoardUtilities.CellBorderEum.TOPANDBOTTOM;
            }
            else if (!isLeft)
            {
                // TOP requires only the top side to be set. Mixes not listed here, such as left
                // plus top, match no branch, so the radio buttons and KindOfBorder keep their
                // previous state.
                if (isTop && !isRight && !isBottom == true)
                {
                    this.TopBorder.IsChecked = true;
                    KindOfBorder = BoardUtilities.CellBorderEum.TOP;
                }
            }

            // Silences the rebuild that the combo change below may trigger.
            m_mustApplySelectedMargin = false;

            // Exact comparisons pick the matching preset. Any other maximum, such as 3, clears the
            // combo to -1, which leaves SelectedStroke at its old value.
            if (maxDimension == 1.0)
            {
                this.ThicknessCombo.SelectedIndex = 0;
            }
            else
            {
                if (maxDimension == 2.0)
                {
                    this.ThicknessCombo.SelectedIndex = 1;
                }
                else
                {
                    if (maxDimension == 5.0)
                    {
                        this.ThicknessCombo.SelectedIndex = 2;
                    }
                    else
                    {
                        this.ThicknessCombo.SelectedIndex = -1;
                    }
                }
            }
            // Re-armed here so a later user pick is reported even if the selected index did not
            // change above.
            m_mustApplySelectedMargin = true;
        }

    

    }
}
