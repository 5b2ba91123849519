/*
 * Edits which of four sliding panel tabs (layout, menu, crawler, cart) the current capsule shows,
 * plus an "all" box derived from them. The constructor copies the capsule's SlidingPanelSettings
 * into the four bound flags, and the click handlers keep the all box and the four flags in step.
 * OK writes the flags back through SaveSettings. A capsule without a path must be saved first, and
 * declining leaves the settings untouched.
 */
using BoardBaseClasses;
using Layout = BoardSharedStructures.Layout;
using BoardUtilities;
using EvvaRex;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for SlidingPanelConfigurator.xaml
    /// </summary>
    public partial class SlidingPanelConfigurator: BoardBindableUserControl
    {
        /// <summary>
        /// Not stored in the settings; it is recomputed as the AND of the four tab flags when they
        /// are loaded or when a single box is clicked.
        /// </summary>
        private bool _isAllChecked;
        public bool IsAllChecked 
        { 
            get
            {
                return _isAllChecked;
            } 
            set
            {
                _isAllChecked = value;
                this.NotifyPropertyChanged("IsAllChecked");
            }
        }

        private bool _isLayoutChecked;
        public bool IsLayoutChecked
        {
            get
            {
                return _isLayoutChecked;
            }
            set
            {
                _isLayoutChecked = value;
                this.NotifyPropertyChanged("IsLayoutChecked");
            }
        }

        private bool _isMenuChecked;
        public bool IsMenuChecked
        {
            get
            {
                return _isMenuChecked;
            }
            set
            {
                _isMenuChecked = value;
                this.NotifyPropertyChanged("IsMenuChecked");
            }
        }


        private bool _isCrawlerChecked;
        public bool IsCrawlerChecked
        {
            get
            {
                return _isCrawlerChecked;
            }
            set
            {
                _isCrawlerChecked = value;
                this.NotifyPropertyChanged("IsCrawlerChecked");
            }
        }

        private bool _isCartCheked;
        public bool IsCartChecked
        {
            get
            {
                return _isCartCheked;
            }
            set
            {
                _isCartCheked = value;
                this.NotifyPropertyChanged("IsCartChecked");
            }
        }

        public Button OKButton
        {
            get
            {
                return this.ButtonOk;
            }
        }

        public Button CancelButton
        {
            get
            {
                return this.ButtonCancel;
            }
        }

        public SlidingPanelConfigurator()
        {
            InitializeComponent();

            // Without a current capsule or its settings, all five flags stay false.
            if (BoardContext.Current.CurrentCapsule != null && BoardContext.Current.CurrentCapsule.SlidingPanelSettings != null)
            {
                IsLayoutChecked = BoardContext.Current.CurrentCapsule.SlidingPanelSettings.IsLayoutTabVisible;
                IsMenuChecked = BoardContext.Current.CurrentCapsule.SlidingPanelSettings.IsMenuTabVisible;
                IsCrawlerChecked = BoardContext.Current.CurrentCapsule.SlidingPanelSettings.IsCrawlerTabVisible;
                IsCartChecked = BoardContext.Current.CurrentCapsule.SlidingPanelSettings.IsCartTabVisible;
                IsAllChecked = IsLayoutChecked && IsMenuChecked && IsCrawlerChecked && IsCartChecked;
            }
        }

        private void cbAll_Click(object sender, RoutedEventArgs e)
        {
            // Copies the all box's new state into every tab flag, so checking it turns on all four
            // and unchecking it turns all four off.
            IsLayoutChecked = IsMenuChecked = IsCrawlerChecked = IsCartChecked = IsAllChecked;
        }

        private void cb_Click(object sender, RoutedEventArgs e)
        {
            // Recomputes the all box after a single box changes: with layout, menu and crawler
            // checked but cart unchecked, the result is false.
            IsAllChecked = IsLayoutChecked && IsMenuChecked && IsCrawlerChecked && IsCartChecked;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            //check to see if the lastCapsule was saved
            if (BoardContext.Current.CurrentCapsule.Path == null)
            {
                // A null Path means the capsule has no saved location; this handler requires a
                // current capsule. Answering Yes saves it through CapsuleManager and then copies
                // the flags into its settings.
                if (BoardMessageBox.Show("The capsule has to be saved in order to perform this operation. Save now?", "Save Required", MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    BoardCapsuleManager.CapsuleManager.SaveCapsule(BoardContext.Current.CurrentCapsule);
                    this.SaveSettings();
                }
                else
                {
                    // Declining marks the Click as handled, so later handlers that skip handled
                    // events, such as a host's attached through OKButton, do not run, and nothing
                    // is written.
                    e.Handled = true;
                    return;
                }
            }
            else
            {
                this.SaveSettings();
            }
            
        }

        private void SaveSettings()
        {
            // Writes only when a current capsule exists and expects its SlidingPanelSettings
            // object to be present; the four flags are copied as they stand, and the all box is
            // not stored.
            if (BoardContext.Current.CurrentCapsule != null)
            {
                BoardContext.Current.CurrentCapsule.SlidingPanelSettings.IsLayoutTabVisible = this.IsLayoutChecked;
                BoardContext.Current.CurrentCapsule.SlidingPanelSettings.IsMenuTabVisible = this.IsMenuChecked;
                BoardContext.Current.CurrentCapsule.SlidingPanelSettings.IsCrawlerTabVisible = this.IsCrawlerChecked;
                BoardContext.Current.CurrentCapsule.SlidingPanelSettings.IsCartTabVisible = this.IsCartChecked;
            }
            
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
