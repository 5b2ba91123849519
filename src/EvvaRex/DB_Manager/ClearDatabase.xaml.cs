/*
 * Collects a year range for clearing the database and validates it when OK is clicked. FromYear
 * and ToYear raise change notifications for binding, and AvYears supplies the selectable years.
 * Result turns true only once the range passes all three checks in ButtonOk_Click.
 */
using BoardBaseClasses;
using BoardUtilities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace EvvaRex.DB_Manager
{
    /// <summary>
    /// Interaction logic for ClearDatabase.xaml
    /// </summary>
    public partial class ClearDatabase : BoardBindableUserControl
    {
        private bool _result;
        public bool Result
        {
            get { return _result; }
            // The setter is private, so only the OK handler changes it, and it starts false.
            private set { _result = value; NotifyPropertyChanged("Result"); }
        }

        public List<short> AvYears
        {
            get
            {
                short from = 1990;
                short to = 2051;
                var list = new List<short>();
                // The loop excludes the upper bound, so the list runs from 1990 to 2050, which is
                // 61 entries, and it is rebuilt on every read.
                for (short i = from; i < to; i++)
                {
                    list.Add(i);
                }

                return list;
            }
        }

        private short _fromYear;
        public short FromYear
        {
            get { return _fromYear; }
            set { _fromYear = value; NotifyPropertyChanged("FromYear"); }
        }

        private short _toYear;
        public short ToYear
        {
            get { return _toYear; }
            set { _toYear = value; NotifyPropertyChanged("ToYear"); }
        }

        /// <summary>
        /// C'tor that initializes the year range
        /// </summary>
        public ClearDatabase(short from, short to)
        {
            FromYear = from;
            ToYear = to;

            InitializeComponent();
        }

        /// <summary>
        /// Defaults both ends to the current year, giving a one-year range that passes validation.
        /// </summary>
        public ClearDatabase()
            : this((short)DateTime.Now.Year, (short)DateTime.Now.Year)
        {
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            const int minYear = 1900;
            const int maxYear = 2100;

            // Both bounds are inclusive, so 1900 and 2100 are accepted and 1899 is rejected. This
            // check is separate from the years AvYears offers.
            if ( FromYear < minYear || FromYear > maxYear)
            {
                BoardMessageBox.Show("Please enter a starting year between 1900 and 2100.", "Invalid Field", MessageBoxButton.OK, MessageBoxImage.Information);
                e.Handled = true;
                return;
            }

            if (ToYear < minYear || ToYear > maxYear)
            {
                BoardMessageBox.Show("Please enter an ending year between 1900 and 2100.", "Invalid Field", MessageBoxButton.OK, MessageBoxImage.Information);
                e.Handled = true;
                return;
            }

            // Equal years are allowed. For example, FromYear 2021 with ToYear 2020 fails here,
            // while 2020 to 2020 passes.
            if (FromYear > ToYear)
            {
                BoardMessageBox.Show("Starting year cannot be more recent than ending year.", "Invalid Field", MessageBoxButton.OK, MessageBoxImage.Information);
                e.Handled = true;
                return;
            }
            // Reached only when no earlier check returned, so a failed attempt leaves Result
            // unchanged.
            Result = true;

        }
    }
}
