using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using BoardUtilities;
using BoardBaseClasses;
using BoardUtilities.Globalization;
using ViewModelUtils;

namespace TelriVio
{
	/// <summary>
	/// Interaction logic for OpenScreensDialog.xaml
	/// </summary>
	public partial class OpenScreensDialog : BoardBindableUserControl
    {
        /// <summary>
        /// Chooses between the capsule's ScreenList and ScreenTemplateList, both for the names
        /// shown and for the names sent back.
        /// </summary>
        public ScreenType ScreenType { get; set; }

        /// <summary>
        /// Sent in every ScreensListMessage so a receiver can tell which request the answer belongs
        /// to.
        /// </summary>
        private Guid mSenderId;

        public IList SelecteScreens
        {
            get { return ListScreens.SelectedItems; }
        }

        public Dictionary<Guid, string> AllScreens
        {
            get
            {
                if (BoardContext.Current.CurrentCapsule == null)
                    return null;

                // Names are sorted together with their IDs, so two screens with the same name keep
                // their own IDs. Values are localized for display; keys are not.
                string[] values = null;
                GenericSerializableHashtable<Guid, string> tempDict = null;

                if (ScreenType == ScreenType.Screen)
                {
                    values = new string[BoardContext.Current.CurrentCapsule.ScreenList.Count];
                    BoardContext.Current.CurrentCapsule.ScreenList.Values.CopyTo(values, 0);
                    tempDict = BoardContext.Current.CurrentCapsule.ScreenList;
                }
                else
                {
                    values = new string[BoardContext.Current.CurrentCapsule.ScreenTemplateList.Count];
                    BoardContext.Current.CurrentCapsule.ScreenTemplateList.Values.CopyTo(values, 0);
                    tempDict = BoardContext.Current.CurrentCapsule.ScreenTemplateList;
                }
                Guid[] keys = new Guid[values.Length];
                tempDict.Keys.CopyTo(keys, 0);

                // order values:
                Array.Sort(values, keys);

                // Create dictionary of sorted names and ID's from the original dictionary.
                Dictionary<Guid, string> retval = Enumerable.Range(0, values.Length).ToDictionary(i => keys[i], i => Localize.CapsuleWithCheckDesignMode(values[i]));
                return retval;
            }
        }

        public Dictionary<Guid, string> ScreensToDisplay
        {
            get
            {
                // Matching uses the localized text, trimmed and lower-cased, while the typed text
                // is only lower-cased. So "sal" matches "Sales", but " sal" does not.
                if (SearchBoxPanel.Text == null || string.IsNullOrEmpty(SearchBoxPanel.Text))
                    return AllScreens;

                return
                    (from scr in AllScreens
                    where scr.Value != null && scr.Value.Trim().ToLower().Contains(SearchBoxPanel.Text.ToLower())
                    select new { s = scr.Key, v = scr.Value })
                        .ToDictionary(x => x.s, x => x.v);
            }
        }

        public System.Windows.Controls.Button OkButton
        {
            get { return ButtonOk; }
        }

        public System.Windows.Controls.Button CancelButton
        {
            get { return ButtonCancel; }
        }

        public OpenScreensDialog(Guid senderId)
            : this(ScreenType.Screen, senderId)
        {

		}

        public OpenScreensDialog(ScreenType screenType, Guid senderId)
        {
            // Set before InitializeComponent, which sets up the binding that reads
            // ScreensToDisplay.
            ScreenType = screenType;
            this.mSenderId = senderId;
            this.InitializeComponent();
        }

        /// <summary>
        /// React to the user typeing in the search panel.
        /// </summary>
        private void SearchBox_SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            // Makes the ListView re-read ScreensToDisplay. Index 0 then puts the first match in
            // place for OK or Enter.
            NotifyPropertyChanged("ScreensToDisplay");
            ListScreens.SelectedIndex = 0;
        }

        /// <summary>
        /// Double click sets the selection on the double clicked item and closes the dialog. For user convenience.
        /// </summary>
        private void ListScreens_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Raise the click event.
            ButtonOk.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        }

        /// <summary>
        /// When searching for screen names in the list, is this screen name a match with the string on the screen?
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        private bool ScreenMatchesFindBox(string e)
        {
            if (e == null)
                return false;

            if (SearchBoxPanel.Text == null || string.IsNullOrEmpty(SearchBoxPanel.Text.Trim()))
            {
                return true; // An empty search box matches everything.
            }
            else
            {
                return e.ToLower().Contains(SearchBoxPanel.Text.ToLower());
            }
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            GenericSerializableHashtable<Guid, string> tempDict = null;

            if (ScreenType == ScreenType.Screen)
                tempDict = BoardContext.Current.CurrentCapsule.ScreenList;
            else
                tempDict = BoardContext.Current.CurrentCapsule.ScreenTemplateList;

            // Items are KeyValuePairs because the ItemsSource is a dictionary. The message carries
            // the names from the capsule list, not the localized text shown.
            var retval = (from x in SelecteScreens.AsQueryable().OfType<KeyValuePair<Guid, string>>()
                          select x)
                .ToDictionary(x => x.Key, x => tempDict[x.Key]);

            Messenger.Default.Send<ScreensListMessage>(new ScreensListMessage(mSenderId, retval, ScreenType));
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // An empty dictionary with the same sender ID is the cancel answer.
            Messenger.Default.Send<ScreensListMessage>(new ScreensListMessage(mSenderId, new Dictionary<Guid, string>(), ScreenType));
        }

    }
}
