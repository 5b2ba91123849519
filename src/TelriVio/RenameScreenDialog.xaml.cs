/*
 * A rename dialog for a screen, mask or template in a capsule. The constructor derives a suggested
 * name: it strips a trailing number from names of the form "<type text> <number>", then asks the
 * capsule for a fresh name against the matching list. On OK, the trimmed text must be non-empty,
 * differ from the original name ignoring case, and clash with no screen or mask name in the
 * capsule. Only then does IsOk become true, with the accepted text left in ScreenName.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BoardUtilities;
using BoardUtilities.Globalization;
using System.ComponentModel;
using System.Threading;
using EvvaRex;
using BoardSharedStructures;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for RenameScreenDialog.xaml
    /// </summary>
    public partial class RenameScreenDialog : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the trimmed text from the last OK click, including one that failed validation. It
        /// stays null until OK is pressed.
        /// </summary>
        public static DependencyProperty ScreenNameProperty = DependencyProperty.Register("ScreenName", typeof(string), typeof(RenameScreenDialog));

        protected virtual void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Stored lower-cased so that the OK check can compare the new name with it ignoring case.
        /// </summary>
        private readonly string _screenOriginalName;
        private readonly Capsule _currentCps;
        private bool isOk = false;

        public string ScreenName
        {
            get { return (string)GetValue(ScreenNameProperty); }
            set { SetValue(ScreenNameProperty, value); }
        }

        /// <summary>
        /// This is a plain field-backed property, so it raises PropertyChanged itself. Its default
        /// value is Visible, so the label shows unless the constructor collapses it for masks.
        /// </summary>
        private Visibility m_labelVisibility;
        public Visibility LabelVisibility
        {
            get
            {
                return m_labelVisibility;
            }
            set
            {
                m_labelVisibility = value;
                NotifyPropertyChanged("LabelVisibility");
            }
        }

        public RenameScreenDialog(Capsule cps, string screenOriginalName, ScreenType type)
        {
            // This line calls ToLower on the parameter, so a null original name throws here.
            _screenOriginalName = screenOriginalName.ToLower();
            _currentCps = cps;

            if (type == ScreenType.Masks)
            {
                this.LabelVisibility = Visibility.Collapsed;
            }

            // The localized display text of the screen type, used to spot names that were
            // generated automatically.
            string localizedScreenText = Localize.Me(new EnumValueDescriptionConverter().Convert(type, typeof(string), null, Thread.CurrentThread.CurrentCulture) as string);
            string[] splittedScreenName = screenOriginalName.Split(' ');

            int aux;
            // The check is case-sensitive and uses the name as passed in. If the text is "Screen"
            // and the name is "Screen 3", the split gives ["Screen","3"], so the base handed to
            // GetFreshScreenName becomes "Screen". A name such as "Screen A" keeps its full form.
            if (splittedScreenName.Count() == 2 && int.TryParse(splittedScreenName[1], out aux) && splittedScreenName[0] == localizedScreenText)
            {
                screenOriginalName = localizedScreenText;
            }

            // Screens and masks are checked against ScreenList, and every other type against
            // ScreenTemplateList.
            if (type == ScreenType.Screen || type == ScreenType.Masks)
            {
                screenOriginalName = cps.GetFreshScreenName(cps.ScreenList.Values.Cast<string>().ToList(), screenOriginalName);
            }
            else
            {
                screenOriginalName = cps.GetFreshScreenName(cps.ScreenTemplateList.Values.Cast<string>().ToList(), screenOriginalName);
            }
            

            // ScrNameTextBox is created from the XAML here, so the suggested name can only be
            // assigned after this call.
            InitializeComponent();
            
            ScrNameTextBox.Text = screenOriginalName;
            ScrNameTextBox.Focus();
            // Puts the caret after the suggested name so typing appends to it.
            ScrNameTextBox.CaretIndex = ScrNameTextBox.Text.Length;
        }

        public Button OkButton
        {
            get
            {
                return ButtonOk;
            }
        }

        public Button CancelButton
        {
            get
            {
                return ButtonCancel;
            }
        }

        public bool IsOk
        {
            get { return isOk; }
            private set { isOk = value; }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            ScreenName = ScrNameTextBox.Text.Trim();
            
            if (string.IsNullOrEmpty(ScreenName))
            {
                BoardMessageBox.Show("Please enter a name for the screen.", "Screen new name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                // Each failed check marks the click handled and returns, which leaves IsOk false.
                e.Handled = true;
                return;
            }

            if (ScreenName.ToLower().Equals(_screenOriginalName))
            {
                BoardMessageBox.Show("The new screen has to be different from the original screen name.", "Screen new name", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                e.Handled = true;
                return;
            }

            // Both ScreenList and ScreenTemplateList are scanned ignoring case. The first match
            // shows its message and stops validation.
            foreach (string name in _currentCps.ScreenList.Values)
            {
                if (name.ToLower().Equals(ScreenName.ToLower()))
                {
                    BoardMessageBox.Show("A screen with this name already exists in this capsule.");
                    e.Handled = true;
                    return;
                }
            }

            foreach (string name in _currentCps.ScreenTemplateList.Values)
            {
                if (name.ToLower().Equals(ScreenName.ToLower()))
                {
                    BoardMessageBox.Show("A screen mask with this name already exists in this capsule.");
                    e.Handled = true;
                    return;
                }
            }
            // IsOk is only ever set to true. Nothing in this class resets it.
            IsOk = true;

        }
    }
}
