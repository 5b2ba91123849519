using System;
using System.Windows;

namespace TelriVio
{
    public class PresetBorderPickerEventArgs : EventArgs
    {
        #region ======== PROPERTIES =========

        Thickness m_selectedMargin;
        /// <summary>
        /// Gets or sets the selected predefined border thickness
        /// </summary>
        public Thickness SelectedMargin
        {
            get { return m_selectedMargin; }
            set { m_selectedMargin = value; }
        }

        #endregion

        #region ========== CONSTRUCTOR =========

        /// <summary>
        /// Creates a new Event parameter for the selection of a predefined border thickness.
        /// </summary>
        /// <param name="selectedMargin">The selected predefined border thickness.</param>
        public PresetBorderPickerEventArgs(Thickness selectedMargin)
        {
            SelectedMargin = selectedMargin;
        }

        #endregion
    }
}
