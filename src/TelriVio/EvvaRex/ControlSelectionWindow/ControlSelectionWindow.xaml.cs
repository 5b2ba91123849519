/*
 * Lists the controls on a screen's page designer in a tree and edits the one the user picks.
 * Changing the tree selection restarts a 300 ms timer. When it fires, it runs on the UI thread: it
 * rearranges the screen's containers, selects the picked element in the designer and rebuilds the
 * settings tabs for it. Bring-to-front and send-to-back reorder the picked control and refresh the
 * tree. Ctrl plus an arrow key nudges it by one step, and Close runs the settings check. Two
 * converters supply the child list and the visibility for tree nodes.
 */
namespace TelriVio.EvvaRex.ControlSelectionWindow
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using BoardSharedStructures;
    using System.ComponentModel;
    using BoardUtilities;
    using System.Collections.Generic;
    using BoardClientLibrary;
    using GalaSoft.MvvmLight.Command;
    using System.Linq;
    using System.Timers;
    using BoardBaseClasses;
    using System.Globalization;
    using global::ViewModelUtils;
    using System.Windows.Input;

    public partial class ControlSelectionWindow : UserControl, INotifyPropertyChanged
    {
        private BoardModalWindow mWin;
        public RelayCommand SendToBackCommand { get; set; }
        public RelayCommand BringToFrontCommand { get; set; }
        public RelayCommand MoveObjectCommand { get; set; }
        /// <summary>
        /// Refilled by CreateSettingWindow each time the timer fires for a new selection; Close
        /// validates whatever set it holds at that moment.
        /// </summary>
        private List<BoardSharedStructures.BoardBaseClasses.IConfigurationControl> m_allTheControls;
        private Screen m_Screen;
        private Dictionary<BoardBaseControl, ControlConfigurationProperties> _configPropDictionary;

        /// <summary>
        /// The element picked in the tree; the ordering commands, the key moves and the reselection
        /// after a reorder all act on it.
        /// </summary>
        private UIElement m_SelectedControl;

        public UIElement SelectedControl
        {
            get
            {
                return m_SelectedControl;
            }
            set
            {
                m_SelectedControl = value;

                NotifyPropertyChange("SelectedControl");
            }
        }

        public Button CloseBtn
        {
            get { return this.btnClose; }
        }

        /// <summary>
        /// Builds a new list on every read from the designer's children in reverse order, so
        /// children A, B, C are listed as C, B, A. Raising a change notice for this name makes the
        /// tree read the current order again.
        /// </summary>
        public List<UIElement> TreeViewControls
        {
            get
            {
                var items = new List<UIElement>(m_Screen.PageDesigner.Children.OfType<UIElement>().ToList());
                if (items.Count > 0)
                {
                    items.Reverse();
                }

                return items;
            }
        }

        public Dictionary<BoardBaseControl, ControlConfigurationProperties> ConfigPropDictionary
        {
            get
            {
                return _configPropDictionary;
            }
            set
            {
                _configPropDictionary = value;
            }
        }

        public BoardModalWindow MWin
        {
            get
            {
                return mWin;
            }
            set
            {
                mWin = value;
            }
        }

        private Timer m_Timer;

        /// <summary>
        /// Created on first use with a 300 ms interval and the Elapsed handler attached, so every
        /// caller shares the one timer.
        /// </summary>
        public Timer DelayedTimer
        {
            get
            {
                if (m_Timer == null)
                {
                    m_Timer = new Timer(300);
                    m_Timer.Elapsed += new ElapsedEventHandler(Timer_Elapsed);

                }

                return m_Timer;
            }
        }

        /// <summary>
        /// Stopping first makes each start fire once. Because selection changes restart the wait,
        /// changes at 0, 100 and 250 ms lead to a single run at about 550 ms. Elapsed runs on a
        /// thread-pool thread, so the UI work is sent through the Dispatcher.
        /// </summary>
        void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DelayedTimer.Stop();
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle,
                                  new System.Windows.Threading.DispatcherOperationCallback(
                                        delegate
                                        {
                                            // Tree items are UIElements from TreeViewControls or
                                            // ControlListConverter; anything else leaves the
                                            // selection null and the designer untouched.
                                            SelectedControl = ElementTreeView.SelectedItem as UIElement;
                                            if (SelectedControl != null)
                                            {
                                                BoardClientUtils.RearrangeAllContainers(m_Screen);
                                                m_Screen.PageDesigner.UnselectAll();
                                                m_Screen.PageDesigner.SelectControl(m_SelectedControl);
                                                // The cast to BoardBaseControl assumes every tree
                                                // item is a board control; the rebuilt tabs replace
                                                // both the contents of tabSettings and
                                                // m_allTheControls.
                                                TabControlUtilities.CreateSettingWindow(tabSettings, new List<BoardBaseControl> { (BoardBaseControl)SelectedControl }, ref m_allTheControls, TabControlUtilities.SpecifictTabToShow.AllTabs);

                                                // After a rebuild no tab may be selected, in which
                                                // case the first tab is shown.
                                                if (tabSettings.SelectedValue == null)
                                                {
                                                    tabSettings.SelectedValue = tabSettings.Items[0];
                                                }
                                            }
                                            return null;
                                        }), null);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ControlSelectionWindow(Screen screen)
        {
            InitializeComponent();

            m_Screen = screen;

            Utils.InitializeScreenForImageGeneration(m_Screen);
            // The commands call the same private methods as the click handlers, so buttons and
            // command bindings behave alike.
            SendToBackCommand = new RelayCommand(() =>
            {
                SendToBack();
            });

            BringToFrontCommand = new RelayCommand(() =>
            {
                BringToFront();
            });

            MoveObjectCommand = new RelayCommand(() =>
            {
                DoSwitchPanel();
            });

            // The XAML binds to this control's own properties, such as TreeViewControls and
            // SelectedControl.
            DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChange(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        private void BtnBringToFront_Click(object sender, RoutedEventArgs e)
        {
            BringToFront();
        }

        void BtnSendToBack_OnClick(object sender, RoutedEventArgs e)
        {
            SendToBack();
        }

        private void BringToFront()
        {
            // Only controls that implement IBoardToolboxControl can be reordered; otherwise
            // nothing happens.
            var control = m_SelectedControl as IBoardToolboxControl;
            if (control != null)
            {
                control.BringToFront(new UIElement[] { m_SelectedControl });
                // The tree is refreshed so it shows the new order, which can drop the old item
                // container; the picked control is then selected again.
                NotifyPropertyChange("TreeViewControls");
                KeepTreeViewItemSelection();
            }
        }

        private void SendToBack()
        {
            var control = m_SelectedControl as IBoardToolboxControl;
            if (control != null)
            {
                control.SendToBack(new UIElement[] { m_SelectedControl });
                NotifyPropertyChange("TreeViewControls");
                KeepTreeViewItemSelection();
            }
        }

        private void KeepTreeViewItemSelection()
        {
            // ContainerFromItem returns null for items whose container has not been generated and
            // only covers root items, in which case the selection is left as it is.
            var tvitem = ElementTreeView.ItemContainerGenerator.ContainerFromItem(m_SelectedControl) as TreeViewItem;
            if (tvitem != null)
            {
                tvitem.IsSelected = true;
                tvitem.Focus();
            }
        }

        void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // The event is passed by ref, so the settings check can mark the close click handled;
            // the containers are rearranged afterwards in either case.
            BoardClientUtils.CheckSettings(ref e, m_allTheControls);
            BoardClientUtils.RearrangeAllContainers(m_Screen);
        }

        void ElementTreeView_OnSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Restarting the timer on every change means only the last selection within a 300 ms
            // pause gets processed.
            DelayedTimer.Stop();
            DelayedTimer.Start();
        }

        void this_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            BoardClientUtils.ResizeContainer(this, false);
        }

        /// <summary>
        /// When the tree loads it selects the first element already selected in the designer, or
        /// the first root item if the designer has no selection.
        /// </summary>
        void ElementTreeView_OnLoaded(object sender, RoutedEventArgs e)
        {
            var selectedItems = m_Screen.PageDesigner.GetSelectedElements();
            if (selectedItems != null && selectedItems.Count > 0)
            {
                var tvitem = ElementTreeView.ItemContainerGenerator.ContainerFromItem(selectedItems[0]) as TreeViewItem;
                if (tvitem != null)
                {
                    tvitem.IsSelected = true;
                    tvitem.Focus();
                }
            }
            else
            {
                var tvitem = ElementTreeView.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                if (tvitem != null)
                {
                    tvitem.IsSelected = true;
                    tvitem.Focus();
                }
            }
        }

        void DoSwitchPanel()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<SwitchToMovePanelMessage>(new SwitchToMovePanelMessage());
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DoSwitchPanel();
        }

        void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any modifier mix that includes Ctrl qualifies, and each arrow moves the picked
            // control one unit in that direction; other keys do nothing.
            if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) > 0)
            {
                switch (e.Key)
                {
                    case Key.Left:
                        ClientLibraryExtensions.MoveElement(m_SelectedControl, Directions.Left, 1);
                        break;

                    case Key.Right:
                        ClientLibraryExtensions.MoveElement(m_SelectedControl, Directions.Right, 1);
                        break;

                    case Key.Up:
                        ClientLibraryExtensions.MoveElement(m_SelectedControl, Directions.Up, 1);
                        break;

                    case Key.Down:
                        ClientLibraryExtensions.MoveElement(m_SelectedControl, Directions.Down, 1);
                        break;

                    default:
                        break;
                }
            }
        }

        void ElementTreeView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels, so the UserControl handler above has already moved the
            // control. Marking Ctrl+Up or Ctrl+Down handled here stops the tree from also changing
            // its selection, which would restart the timer.
            if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) > 0)
            {
                if (e.Key == Key.Up || e.Key == Key.Down)
                {
                    e.Handled = true;
                }
            }
        }
    }

    public class ControlListConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// A container control maps to the dropped objects of its FrameworkElement children, which
        /// become the child nodes in the tree. Null or any other value gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            if (value is IBoardBaseContainerControl)
            {

                var tabItems = new List<UIElement>();

                foreach (var item in ((IBoardBaseContainerControl)value).GetControlList().OfType<FrameworkElement>())
                {
                    tabItems.Add((UIElement)((IBoardBaseContainerControl)value).GetUserDroppedObject(item));
                }

                return tabItems;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    public class TreeViewItemsToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// A null value hides the element but keeps its layout space; any other value, including an
        /// empty list, shows it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value == null) ? Visibility.Hidden : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
