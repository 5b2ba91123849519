/*
 * Shows a choice of capsule templates with a picture preview that can be stepped through when a
 * template has several images. The selected template name is the shared state.
 * GetPreviewForSelectedTemplate maps it to a list of pack URIs, the selection handler shows that
 * list's first image, and the next and previous handlers move _currentPreview around the list with
 * wrap-around. The constructor picks the first template and its first image, and the OK and Cancel
 * buttons are exposed for a host to handle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using BoardSharedStructures.Globalization;
using BoardUtilities.Globalization;
using BoardUtilities;
using BoardBaseClasses;
using BoardCapsuleManager;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using Button = System.Windows.Controls.Button;
using BoardClientLibrary;
using System.Dynamic;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Media.Animation;
using System.Windows.Ink;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for NewCapsuleDialog.xaml
    /// </summary>
    public partial class NewCapsuleDialog : BoardBindableUserControl, IDisposable
    {
        /// <summary>
        /// The default names; setting AvailableTemplates replaces the list and notifies bindings
        /// but leaves SelectedTemplate unchanged.
        /// </summary>
        private List<string> _availableTemplates = new List<string>() { "Blank", "Google", "Mike1" };
        public List<string> AvailableTemplates
        {
            get
            {
                return this._availableTemplates;
            }
            set
            {
                this._availableTemplates = value;
                this.NotifyPropertyChanged("AvailableTemplates");
            }
        }

        private string _selectedTemplate;
        public string SelectedTemplate
        {
            get
            {
                return this._selectedTemplate;
            }
            set
            {
                this._selectedTemplate = value;
                this.NotifyPropertyChanged("SelectedTemplate");
            }
        }

        public Button OkButton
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



        public NewCapsuleDialog()
        {
            InitializeComponent();

            // An empty template list leaves the selection as an empty string, which still maps to
            // the Blank image, so the preview list checked next has at least one entry.
            this.SelectedTemplate = this._availableTemplates.Count > 0 ? AvailableTemplates[0] : string.Empty;
            if(GetPreviewForSelectedTemplate().Count > 0)
                this._currentPreview = GetPreviewForSelectedTemplate()[0];
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
         
        }

        public void Dispose()
        {
            // Holds no resources of its own; disposing only asks the runtime for two full garbage
            // collections.
            GC.Collect();
            GC.Collect();
        }

        private string _currentPreview = null;
        private List<string> GetPreviewForSelectedTemplate()
        {
            List<string> returnValue = new List<string>();
            // Only "Mike1" has several images (three) and "Google" has one; every other name,
            // including "Blank", an empty string or null, gets the Blank image, so the returned
            // list is never empty.
            if (SelectedTemplate == "Mike1")
            {
                returnValue.Add("pack://application:,,,/TelriVio;component/CapsuleDialogs/Imgs/Mike1.png");
                returnValue.Add("pack://application:,,,/TelriVio;component/CapsuleDialogs/Imgs/Scr1.png");
                returnValue.Add("pack://application:,,,/TelriVio;component/CapsuleDialogs/Imgs/Scr2.png");
            }
            else if (SelectedTemplate == "Google")
            {
                returnValue.Add("pack://application:,,,/TelriVio;component/CapsuleDialogs/Imgs/Google.png");
            }
            else
            {
                returnValue.Add("pack://application:,,,/TelriVio;component/CapsuleDialogs/Imgs/Blank.png");
            }
            return returnValue;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shows the first image of the current template and resets _currentPreview to it,
            // matching element 0 of the list GetPreviewForSelectedTemplate returns, so stepping
            // restarts from the start.
            if (SelectedTemplate == "Mike1")
            {
                this._currentPreview = "pack://application:,,,/TelriVio;component/CapsuleDialogs/Imgs/Mike1.png";
                ImagePreview.Source = new BitmapImage(new Uri(_currentPreview));
            }
            else if (SelectedTemplate == "Google")
            {
                this._currentPreview = "pack://application:,,,/TelriVio;component/CapsuleDialogs/Imgs/Google.png";
                ImagePreview.Source = new BitmapImage(new Uri(_currentPreview));
            }
            else
            {
                this._currentPreview = "pack://application:,,,/TelriVio;component/CapsuleDialogs/Imgs/Blank.png";
                ImagePreview.Source = new BitmapImage(new Uri(_currentPreview));
            }
        }

        private void NextPreview_Click(object sender, MouseButtonEventArgs e)
        {
            var availablePreview = GetPreviewForSelectedTemplate();
            int index = availablePreview.IndexOf(this._currentPreview);
            // Wraps forward: with the three "Mike1" images, index 2 goes to 0; if _currentPreview
            // is not in the list, IndexOf gives -1 and the first image is shown.
            int nextIndex = index < availablePreview.Count - 1 ? index + 1 : 0;
            ImagePreview.Source = new BitmapImage(new Uri(availablePreview[nextIndex]));
            this._currentPreview = availablePreview[nextIndex];
        }

        private void PreviousPreview_Click(object sender, MouseButtonEventArgs e)
        {
            var availablePreview = GetPreviewForSelectedTemplate();
            int index = availablePreview.IndexOf(this._currentPreview);
            // Wraps backward: index 0 goes to the last entry, so with three images 0 becomes 2; an
            // unmatched preview (index -1) also lands on the last image.
            int nextIndex = index > 0 ? index - 1 : availablePreview.Count - 1;
            ImagePreview.Source = new BitmapImage(new Uri(availablePreview[nextIndex]));
            this._currentPreview = availablePreview[nextIndex];
        }

        private void Label_MouseEnter(object sender, MouseEventArgs e)
        {
            var label = sender as Label;
            // Hovering raises the label to full opacity and leaving drops it back to 0.3; both
            // handlers expect the sender to be a Label.
            label.Opacity = 1.0;
        }

        private void Label_MouseLeave(object sender, MouseEventArgs e)
        {
            var label = sender as Label;
            label.Opacity = 0.3;
        }
    }
}
