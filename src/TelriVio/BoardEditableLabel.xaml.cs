/*
 * A label that switches between a display text block and an edit text box. Editing starts on a
 * click (one click when IsActive is set, two otherwise) or on F2. It ends on Enter, on Escape
 * (which puts back the text saved when editing began) or when the box loses focus. SetEdit swaps
 * the two elements' visibility and raises IsEditMode change notifications. It also adds the
 * LostFocus handler on entry and removes it on exit, so focus loss only ends an edit that is
 * running. The layout root binds to the control itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using BoardUtilities.Globalization;

namespace TelriVio
{
    /// <summary>
    /// Интерфейс взаимодействия файла: BoardEditableLabel.xaml
    /// </summary>
    public partial class BoardEditableLabel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Chooses how many clicks start editing; defaults to false, which means a double click.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(BoardEditableLabel), new PropertyMetadata(false));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(BoardEditableLabel));
                
        /// <summary>
        /// Text saved when editing starts, so Escape can restore it; null until the first edit.
        /// </summary>
        private string _originalText = null;
        /// <summary>
        /// A plain field with change notification rather than a dependency property; bindings see
        /// it through PropertyChanged.
        /// </summary>
        private bool _isEditMode = false;

        public bool IsEditMode
        {
            set
            {
                this._isEditMode = value;
                this.NotifyPropertyChanged("IsEditMode");
            }
            get
            {
                return this._isEditMode;
            }
        }

        public bool IsActive
        {
            set
            {
                this.SetValue(IsActiveProperty, value);
            }
            get
            {
                return (bool)this.GetValue(IsActiveProperty);
            }
        }

        public string Text
        {
            set
            {
                this.SetValue(TextProperty, value);
            }
            get
            {
                return (string)this.GetValue(TextProperty);
            }
        }        

        public void SetEdit(bool mustSet)
        {
            this.IsEditMode = mustSet;

            if (mustSet)
            {
                // Hidden rather than Collapsed keeps each element's layout space, so the label
                // does not resize when the mode changes.
                this.textDisplayBlock.Visibility = System.Windows.Visibility.Hidden;
                this.textEditBox.Visibility = System.Windows.Visibility.Visible;
                this.textEditBox.Focus();
                // Added on each entry into edit mode and removed on exit, so at most one
                // subscription stays active.
                this.textEditBox.LostFocus += new System.Windows.RoutedEventHandler(this.TextBox_LostFocus);
            }
            else
            {
                this.textDisplayBlock.Visibility = System.Windows.Visibility.Visible;
                this.textEditBox.Visibility = System.Windows.Visibility.Hidden;
                // A new delegate for the same instance method compares equal, so this removes the
                // handler added on entry.
                this.textEditBox.LostFocus -= new System.Windows.RoutedEventHandler(this.TextBox_LostFocus);
            }
        }

        public BoardEditableLabel()
        {
            this.InitializeComponent();            
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // Binding the layout root to the control lets its XAML read IsEditMode, IsActive and
            // Text directly.
            this.layoutRoot.DataContext = this;
        }

        private void TextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // For example, with IsActive true a single click (ClickCount 1) starts editing; with
            // it false the first click is ignored and the second one starts editing.
            int clicks = this.IsActive ? 1 : 2;
            if (e.ClickCount >= clicks && !this.IsEditMode)
            {
                this.SetEdit(true);
                this._originalText = Text;
                // Marking the click handled stops the same press from reaching the text block's
                // other handlers.
                e.Handled = true;
            }
        }

        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            // Если нажата клавиша F2, то включить режим редактирования
            if (e.Key == Key.F2 && !this.IsEditMode)
            {
                this.SetEdit(true);
                this._originalText = Text;
                e.Handled = true;
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Если нажата клавика Enter, то отключить режим редактирования
            if (e.Key == Key.Enter)
            {
                this.SetEdit(false);
            }
            // Если нажата клавика Esc, то восстановить начальное значение и отключить режим редактирования
            if (e.Key == Key.Escape)
            {
                // Restores the text saved when editing began; without an earlier edit this would
                // be null.
                this.Text = this._originalText;
                this.SetEdit(false);
            }
        }

        private void TextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // The check skips SetEdit when editing has already ended by other means.
            if (this.IsEditMode)
            {
                // Если кем-то установлен фокус на другой элемент, то отключить режим редактирования
                this.SetEdit(false);
            }
        }

        #region Работа с изменением свойств
        /// <summary>
        /// Событие, которое извещает об изменении свойств
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Отправляет извещение об изменении свойства name
        /// </summary>
        protected void NotifyPropertyChanged(string name)
        {
            // Checked first, so raising a change with no subscribers does nothing.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
