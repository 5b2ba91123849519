using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Action = GalaSoft.MvvmLight.Command.RelayCommand;

namespace TelriVio
{
    /// <summary>
    /// This control displays a textbox with a search-icon which triggers an event if it is clicked.
    /// Use the SearchCommand property to bind both events: Search (text is changing) and when the user presses the button.
    /// </summary>
    public partial class SearchBox
    {
        /// <summary>
        /// _itemsFilterChanged restarts the wait whenever text changes again;
        /// _delaySearchWorkerIsRunning keeps one worker at a time and blocks Enter from searching
        /// while a delayed search is pending.
        /// </summary>
        private bool _itemsFilterChanged, _delaySearchWorkerIsRunning;

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(SearchBox),
            new PropertyMetadata(string.Empty, TextChanged));

        public static readonly DependencyProperty SearchCommandProperty =
            DependencyProperty.Register("SearchCommand", typeof(ICommand), typeof(SearchBox),
            new PropertyMetadata(null));

        public static readonly DependencyProperty DelayProperty =
            DependencyProperty.Register("Delay", typeof(int), typeof(SearchBox), new PropertyMetadata(300));

        public static readonly DependencyProperty MinLengthProperty =
            DependencyProperty.Register("MinLength", typeof(int), typeof(SearchBox), new PropertyMetadata(0));

        public static readonly DependencyProperty DisableDelayedSearchProperty =
            DependencyProperty.Register("DisableDelayedSearch", typeof(bool), typeof(SearchBox), new PropertyMetadata(false));

        public static readonly DependencyProperty UseSearchImageAsButtonProperty =
            DependencyProperty.Register("UseSearchImageAsButton", typeof(bool), typeof(SearchBox), new PropertyMetadata(false));

        /// <summary>
        /// The text that is typed in the search box
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// The command that is executed when the text is changed
        /// </summary>
        public ICommand SearchCommand
        {
            get { return (ICommand)GetValue(SearchCommandProperty); }
            set { SetValue(SearchCommandProperty, value); }
        }

        /// <summary>
        /// Delay in milliseconds between the moment the search text changes and the moment the command is executed
        /// </summary>
        public int Delay
        {
            get { return (int)GetValue(DelayProperty); }
            set { SetValue(DelayProperty, value); }
        }

        /// <summary>
        /// Minimum text length to trigger the search
        /// </summary>
        public int MinLength
        {
            get { return (int)GetValue(MinLengthProperty); }
            set { SetValue(MinLengthProperty, value); }
        }

        
        /// <summary>
        /// Indicates whether to execute the command instantly when the search text is changed or waits for a delay. 
        /// </summary>
        public bool DisableDelayedSearch
        {
            get { return (bool)GetValue(DisableDelayedSearchProperty); }
            set { SetValue(DisableDelayedSearchProperty, value); }
        }

        /// <summary>
        /// Indicates whether to use the search image as button or not.
        /// </summary>
        public bool UseSearchImageAsButton
        {
            get { return (bool) GetValue(UseSearchImageAsButtonProperty); }
            set { SetValue(UseSearchImageAsButtonProperty, value); }
        }

        public SearchBox()
        {
            InitializeComponent();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The XAML binds to this control's own properties, so the inner root, not the control,
            // takes this as DataContext; a DataContext set from outside stays on the control.
            this.LayoutRoot.DataContext = this;
        }

        private bool _enableSearch = true;

        private static void TextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When running as proxy service text changes never start a search.
            if (BoardBaseClasses.BoardContext.Current.IsProxyService)
                return;

            var s = sender as SearchBox;
            if (s != null)
            {
                s.SearchTextChanged();
            }
        }

        private void FilterTextBox_OnKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && !_delaySearchWorkerIsRunning)
            {
                this.RaiseSearchCommand();
            }
        }

        /// <summary>
        /// With DisableDelayedSearch or while clearing, typing starts no search at all; only Enter
        /// or the clear button raise the command then.
        /// </summary>
        private void SearchTextChanged()
        {
            if (_enableSearch && !DisableDelayedSearch)
            {
                // Delay is read here on the UI thread because the worker cannot read dependency
                // properties.
                var delay = Delay;
                _itemsFilterChanged = true;

                if (!_delaySearchWorkerIsRunning)
                {
                    _delaySearchWorkerIsRunning = true;

                    BoardSharedStructures.ServiceLocator.BackgroundWorkerService.Execute(null,
                       args =>
                       {
                           // Waits until a full Delay passes with no change. With Delay 300 and
                           // keys at 0, 200 and 400 ms, the loop ends at least 300 ms after the
                           // last key.
                           do
                           {
                               _itemsFilterChanged = false;
                               BoardSharedStructures.ServiceLocator.BackgroundWorkerService.Sleep(delay);
                           } while (_itemsFilterChanged);
                           return null;
                       },
                       res =>
                       {
                           // the callback is always executed on a thread with MTA apartment state.
                           // So we need to invoke it on the main UI thread.
                           if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
                           {
                               Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Windows.Threading.DispatcherOperationCallback(
                                 delegate
                                 {
                                     this.RaiseSearchCommand();
                                     return true;
                                 }), null);
                           }
                           else
                           {
                               this.RaiseSearchCommand();
                           }
                           
                           // Cleared only after the command runs, so changes made meanwhile set
                           // the flag but start no new worker.
                           _delaySearchWorkerIsRunning = false;
                       },
                       ex =>
                       {
                          
                       });
                }
            }
        }

        private void RaiseSearchCommand()
        {
            // Empty text always searches, so clearing the box resets the results; otherwise text
            // shorter than MinLength is ignored. With MinLength 3, "ab" does nothing and "abc"
            // searches.
            if (string.IsNullOrEmpty(this.Text) || this.Text.Length >= this.MinLength)
            {
                if (this.SearchCommand != null)
                {
                    this.SearchCommand.Execute(null);
                }
            }
        }

        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            // Disabling search stops the text change from starting a delayed search, so the
            // cleared text is searched once, at once.
            this._enableSearch = false;
            this.Text = string.Empty;
            this.RaiseSearchCommand();
            this._enableSearch = true;
        }

        public void FocusTextBox()
        {
            this.filterTextBox.Focus();
        }
    }

    /// <summary>
    /// True gives no left padding, false gives 20 px on the left; value must be a bool or the cast
    /// throws.
    /// </summary>
    public class SearchBoxBooleanToPaddingConverter: BaseConverter<SearchBoxBooleanToPaddingConverter>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool) value ? new Thickness(0) : new Thickness(20, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
