/*
 * Canvas control with a description text and a file counter. It raises Click when its mouse
 * handler fires and keeps a list of file paths.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for ThumbnailStack.xaml
    /// </summary>
    public partial class ThumbnailStack : Canvas, INotifyPropertyChanged
    {
        public event RoutedEventHandler Click;
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Holds the added paths as untyped objects.
        /// </summary>
        private ArrayList m_files;

        public ThumbnailStack()
        {
            InitializeComponent();
            m_files = new ArrayList();
        }

        public string Text
        {
            get
            {
                return this.DescriptionText.Text;
            }
            set
            {
                DescriptionText.Text = value;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Makes the control its own binding source, then writes the counter.
            DataContext = this;
            this.UpdateCount();
        }
        
        public Array FileList
        {
            get
            {
                // ArrayList.ToArray returns a new array, so callers get a copy each time.
                return m_files.ToArray();
            }
        }

        /// <summary>
        /// Notifies FileList listeners; it does not call UpdateCount.
        /// </summary>
        public void AddFile(string Path)
        {
            m_files.Add(Path);
            OnPropertyChanged("FileList");
        }

        private void OnClick(object sender, MouseButtonEventArgs e)
        {
            if (Click != null)
            {
                // Raises Click with fresh RoutedEventArgs; the mouse event data is not passed on.
                Click(this, new RoutedEventArgs());
            }
        }

        private void UpdateCount()
        {
            // For the one-dimensional array, GetLength(0) is the element count, so three added
            // paths show "3".
            counter.Text = FileList.GetLength(0).ToString();
        }
    }
}
