/*
 * Date-picker editor for a board data entry. The constructor keeps the edited value and tries to
 * preselect the calendar from a date string. Value returns the chosen date as a short-date string,
 * and the OK and Cancel buttons are exposed for the hosting window.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using BoardSharedStructures;
using BoardUtilities;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for BoardCalendar.xaml
    /// </summary>
    public partial class BoardCalendar : UserControl, IDataEntryHelper
    {
        public BoardCalendar(BoardDataViewValue editedValue, string date)
        {
            InitializeComponent();
            m_EditedValue = editedValue;
            try
            {
                // Parsing uses the current culture's short-date pattern. Any failure, a null
                // string included, is swallowed, so the calendar opens with no selection.
                monthCalendar.SelectedDate = DateTime.ParseExact(date, CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture);
            }
           	catch
            {
            }
        }

        public Button OKButton
        {
            get
            {
                return _OKButton;
            }
        }

	    public object Value
	    {
            get
            {
                return this.SelectedDate.ToShortDateString();
            }
	    }

        public Button CancelButton
        {
            get
            {
                return _CancelButton;
            }
        }

        readonly BoardDataViewValue m_EditedValue;
        public BoardDataViewValue EditedValue
        {
            get
            {
                return m_EditedValue;
            }
        }

        public DateTime SelectedDate
        {
            get
            {
                // With no selection this yields DateTime.MinValue, so Value then returns that
                // date's short string.
                return monthCalendar.SelectedDate.GetValueOrDefault();
            }
        }
    }
}
