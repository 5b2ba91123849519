/*
 * Shows date or time format choices as radio buttons, each with a live preview, and passes back a
 * token naming the chosen format. The constructor uses the ShowDateOrTimeEnum value to decide
 * which half is visible. The OK handler then scans only that half's grid for the checked button,
 * maps its name to a token and passes the token to the callback stored at construction. The
 * preview properties are recomputed from DateTime.Now on every read and follow the current
 * culture. None of them raises change notification, so a preview shown on screen is not refreshed
 * by it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace EvvaRex
{
    public partial class DateTimeConfigWindow : BoardBaseClasses.BoardBindableUserControl, System.IDisposable
    {
        //members
        private Visibility m_dateVisibility;
        private Visibility m_timeVisibility;
        /// <summary>
        /// Set once in the constructor; it decides both which grid is visible and which grid the OK
        /// handler reads.
        /// </summary>
        private ShowDateOrTimeEnum m_dateOrTime;
        /// <summary>
        /// Invoked on every OK click, even with an empty string when nothing matched.
        /// </summary>
        private ConfigurationCompletedDelegate m_configurationCompletedCallback;

        public Button OKButton { get { return _OKButton; } }

        public Button CancelButton { get { return _CancelButton; } }

        /// <summary>
        /// Receives the chosen token, or an empty string when no recognised button was checked.
        /// </summary>
        public delegate void ConfigurationCompletedDelegate(string result);

        //properties
        public Visibility DateVisibility
        {
            get { return m_dateVisibility; }
            set
            {
                m_dateVisibility = value;
                // Raising notification here lets bindings on the date grid follow the choice made
                // in the constructor.
                NotifyPropertyChanged("DateVisibility");
            }
        }

        public Visibility TimeVisibility
        {
            get { return m_timeVisibility; }
            set
            {
                m_timeVisibility = value;
                NotifyPropertyChanged("TimeVisibility");
            }
        }

        //current date section
        public string CurrentDate
        {
            get
            {
                // Prefixes a localized label; ToLongDateString uses the current culture's long
                // date pattern.
                return Localize.Me("Current date:") + " " + System.DateTime.Now.ToLongDateString();
            }
        }

        public string LongDate
        {
            get
            {
                // The standard "D" specifier is the current culture's long date pattern.
                return System.DateTime.Now.ToString("D");
            }
        }

        public string MiddleDate
        {
            get
            {
                // Custom pattern: abbreviated day name, full month name, two-digit day and
                // four-digit year, with literal commas between them.
                return System.DateTime.Now.ToString("ddd, MMMM dd, yyyy");
            }
        }

        public string MonthDate
        {
            get
            {
                // The standard "m" specifier is the culture's month-and-day pattern, without the
                // year.
                return System.DateTime.Now.ToString("m");
            }
        }

        public string YearDate
        {
            get
            {
                // The standard "y" specifier is the culture's year-and-month pattern, without the
                // day.
                return System.DateTime.Now.ToString("y");
            }
        }

        public string ShortDate
        {
            get
            {
                // The standard "d" specifier is the culture's short numeric date pattern.
                return System.DateTime.Now.ToString("d");
            }
        }

        //current time section
        public string CurrentTime
        {
            get
            {
                return Localize.Me("Current time:") + " " + System.DateTime.Now.ToLongTimeString();
            }
        }

        public string LongTime
        {
            get
            {
                // The standard "T" specifier is the culture's long time pattern, which includes
                // seconds.
                return System.DateTime.Now.ToString("T");
            }
        }

        public string Short24Time
        {
            get
            {
                // HH is the 0-23 hour, so 2:05 in the afternoon shows as 14:05.
                return System.DateTime.Now.ToString("HH:mm");
            }
        }

        public string Short12Time
        {
            get
            {
                // hh is the 01-12 hour and tt the AM/PM designator, so 2:05 in the afternoon shows
                // as 02:05 PM in en-US; in cultures with no designator, tt is empty.
                return System.DateTime.Now.ToString("hh:mm tt");
            }
        }

        //constructor
        public DateTimeConfigWindow(ShowDateOrTimeEnum showDateOrTime, ConfigurationCompletedDelegate configurationCompletedCallback)
        {
            // The mode and callback are stored before InitializeComponent runs.
            m_dateOrTime = showDateOrTime;
            m_configurationCompletedCallback = configurationCompletedCallback;

            InitializeComponent();

            // Only the two known modes set visibility. Any other value leaves both fields at their
            // default, Visibility.Visible, so both grids show.
            switch (m_dateOrTime)
            {
                case ShowDateOrTimeEnum.ShowOnlyDate:
                    {
                        DateVisibility = Visibility.Visible;
                        TimeVisibility = Visibility.Collapsed;
                        break;
                    }
                case ShowDateOrTimeEnum.ShowOnlyTime:
                    {
                        TimeVisibility = Visibility.Visible;
                        DateVisibility = Visibility.Collapsed;
                        break;
                    }
            }
        }

        private void _OKButton_Click(object sender, RoutedEventArgs e)
        {
            // Stays empty if no case below assigns it.
            string result = string.Empty;

            if (m_dateOrTime == ShowDateOrTimeEnum.ShowOnlyDate)
            {
                //get all radiobuttons from the grid
                IEnumerable<RadioButton> radioButtons = DateConfigGrid.Children.OfType<RadioButton>();
                // Every checked button is visited in child order, so if several were checked, the
                // last one wins. With none checked, result stays empty.
                foreach (RadioButton rb in radioButtons)
                {
                    if (rb.IsChecked.Value)
                    {
                        // Matching is by the button's Name, so a renamed button that is not added
                        // to these cases yields no token.
                        switch (rb.Name)
                        {
                            case "LongDateRadioButton":
                                {
                                    result = "@DateLong";
                                    break;
                                }
                            case "MiddleDateRadioButton":
                                {
                                    result = "@DateExtendend";
                                    break;
                                }
                            case "MonthDateRadioButton":
                                {
                                    result = "@DateMonth";
                                    break;
                                }
                            case "YearDateRadioButton":
                                {
                                    result = "@DateYear";
                                    break;
                                }
                            case "ShortDateRadioButton":
                                {
                                    result = "@DateDay";
                                    break;
                                }
                        }
                    }
                }
            }
            else if (m_dateOrTime == ShowDateOrTimeEnum.ShowOnlyTime)
            {
                //get all radiobuttons from the grid
                IEnumerable<RadioButton> radioButtons = TimeConfigGrid.Children.OfType<RadioButton>();
                foreach (RadioButton rb in radioButtons)
                {
                    if (rb.IsChecked.Value)
                    {
                        switch (rb.Name)
                        {
                            case "LongTimeRadioButton":
                                {
                                    result = "@TimeLong";
                                    break;
                                }
                            case "Short24TimeRadioButton":
                                {
                                    result = "@Time24";
                                    break;
                                }
                            case "Short12TimeRadioButton":
                                {
                                    result = "@Time12";
                                    break;
                                }
                        }
                    }
                }
            }
            // Called in every mode, including one that is neither date nor time, where result is
            // empty.
            m_configurationCompletedCallback(result);
        }

        public void Dispose()
        {
            // Forces two full garbage collections; it releases nothing held by this control
            // itself.
            System.GC.Collect();
            System.GC.Collect();
        }
    }
}
