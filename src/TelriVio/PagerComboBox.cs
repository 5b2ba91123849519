using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TelriVio
{
    /// <summary>
    /// Combo box which is suitable for pager.
    /// </summary>
    public class PagerComboBox : ComboBox
    {
        #region ============= PUBLIC PROPERTIES ==============

        #region SelectionChangedEvents

        /// <summary>
        /// Occurs when the user changes the selection.
        /// 
        /// Note: Programmatic changes are excluded.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChangedByUser;

        #endregion // SelectionChangedEvents

        #endregion

        #region ============= CONSTRUCTOR ==============

        public PagerComboBox()
        {
            this.SelectionChanged += new SelectionChangedEventHandler(PagerComboBox_SelectionChanged);
        }

        /// <summary>
        /// Event fires when user scrolls
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PagerComboBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
                e.Handled = true;
        }

        #endregion

        #region ============= PROTECTED OVERRIDES ==============

        /// <summary>
        /// Raises the SelectionChangedByUser event when it is valid to do so.
        /// </summary>
        protected void RaiseSelectionChangedByUserEvent()
        {
            if (SelectionChangedByUser != null)
            {
                SelectionChangedEventHandler del = SelectionChangedByUser;
                del(this, new SelectionChangedEventArgs(SelectionChangedEvent, new object[0], new object[1]));
            }
        }

        /// <summary>
        /// Raises the SelectionChangedByUser event when the selection was changed by the user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void PagerComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsInitialized)
            {
                if (this.IsDropDownOpen || m_SelectedPressingEnter)
                {
                    if (SelectionChangedByUser != null)
                    {
                        SelectionChangedByUser(this, e);
                    }
                }
            }

            m_SelectedPressingEnter = false;
        }

        private bool m_SelectedPressingEnter = false;

        /// <summary>
        /// Forwards the F4 key to the main window and opens the dropdown when a letter or digit is typed
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.F4)
            {
                if (this.IsDropDownOpen)
                {
                    this.IsDropDownOpen = false;
                }

                KeyEventArgs e2 = new KeyEventArgs(e.KeyboardDevice, e.InputSource, e.Timestamp, e.Key);
                e2.RoutedEvent = Keyboard.KeyDownEvent;
                e2.Source = this;

                Application.Current.MainWindow.RaiseEvent(e2);
                e.Handled = true;
            }
            else
            {
                if (e.Key == Key.Return && this.IsDropDownOpen)
                {
                    m_SelectedPressingEnter = true;
                }
                else
                {
                    if (!this.IsDropDownOpen
                        && (e.Key >= Key.D0
                            && e.Key <= Key.Z))
                    {
                        this.IsDropDownOpen = true;
                    }
                }

                base.OnPreviewKeyDown(e);
            }
        }

        #endregion
    }
}
