/*
 * Shows a set of tiles either all together in an overview panel or one at a time in a label panel,
 * where the selected tile's content sits in a presenter. Maximizing and minimizing cross-fade the
 * two panels over 0.5 s with storyboards and set the visibility in Completed handlers. Changing
 * the label list's selection snapshots the old content into a transition layer and fades it out
 * while the new content fades in. Deleting raises a bubbling CloseTab event instead of removing
 * the tile, and printing support steps through every tile so each can prepare itself.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for TileViewBaseControl.xaml
    /// </summary>
    public partial class TileViewBaseControl : BoardBaseClasses.BoardBindableUserControl, BoardUtilities.IBoardInitializeForPrinting, IDisposable
    {
        /// <summary>
        /// Set only by Dispose and read only by the selection handler, which stops reacting once it
        /// is true.
        /// </summary>
        bool m_disposing = false;

        /// <summary>
        /// Bubbles up from this control when a tile's delete button is clicked, with the
        /// TileViewElement as the event source.
        /// </summary>
        public static readonly RoutedEvent CloseTabEvent = EventManager.RegisterRoutedEvent("CloseTab", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TileViewBaseControl));
        public event RoutedEventHandler CloseTab
        {
            add { AddHandler(CloseTabEvent, value); }
            remove { RemoveHandler(CloseTabEvent, value); }
        }


        /// <summary>
        /// The default brush is parsed from the colour string once, at registration, so every
        /// instance starts with the same brush object.
        /// </summary>
        public static readonly DependencyProperty HeaderBrushProperty =
            DependencyProperty.Register("HeaderBrush", typeof(Brush), typeof(TileViewBaseControl),
            new FrameworkPropertyMetadata((Brush)(new BrushConverter().ConvertFromString("#FFA4C3EB")  )));
        public Brush HeaderBrush
        {
            get { return (Brush)GetValue(HeaderBrushProperty); }
            set { SetValue(HeaderBrushProperty, value); }
        }

        public static readonly DependencyProperty ItemWidthProperty =
         DependencyProperty.Register("ItemWidth", typeof(double), typeof(TileViewBaseControl),
          new FrameworkPropertyMetadata(200.0));
        public double ItemWidth
        {
            get { return (double)GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }

        public static readonly DependencyProperty ItemHeightProperty =
         DependencyProperty.Register("ItemHeight", typeof(double), typeof(TileViewBaseControl),
          new FrameworkPropertyMetadata(150.0));
        public double ItemHeight
        {
            get { return (double)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        /// <summary>
        /// Runs for every new value, including a cleared one. If a single tile is showing, it
        /// returns to the overview, which clears the selection and so empties the presenter through
        /// the selection handler.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TileViewBaseControl control = (TileViewBaseControl)d;
            ObservableCollection<FrameworkElement> oldValue = (ObservableCollection<FrameworkElement>)e.OldValue;
            ObservableCollection<FrameworkElement> newValue = (ObservableCollection<FrameworkElement>)e.NewValue;

            if (control.LabelPanel.Visibility == System.Windows.Visibility.Visible)
            {
                control.Minimize_Click(control, null);
            }

        }


        public static readonly DependencyProperty ItemsSourceProperty =
      DependencyProperty.Register("ItemsSource", typeof(ObservableCollection<FrameworkElement>),
       typeof(TileViewBaseControl), new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnItemsSourceChanged)));
        public ObservableCollection<FrameworkElement> ItemsSource
        {
            get
            {
                return (ObservableCollection<FrameworkElement>)GetValue(ItemsSourceProperty);
            }
            set
            {
                // Assigning null clears the local value instead of storing null, so a style or
                // other lower-precedence source can supply the value. XAML bindings call SetValue
                // directly and skip this setter.
                if (value == null)
                {
                    ClearValue(ItemsSourceProperty);
                    return;
                }

                SetValue(ItemsSourceProperty, value);
            }
        }
        public TileViewBaseControl()
        {
            // Creates the named XAML parts (LabelList, presenter, transition and the panels) that
            // every other member uses.
            InitializeComponent();

        }

        public void Dispose()
        {
            // Only raises the flag. Nothing is released or unsubscribed, and the other methods
            // keep working afterwards.
            m_disposing = true;
        }

        private void LabelList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_disposing)
                return;

            // The snapshot of the old content must be taken before presenter.Content changes. Its
            // pixel size is the presenter's actual size truncated to whole numbers.
            transition.Content = new Image { Source = BoardUtilities.Utils.GetBitmapImageSnapshot((FrameworkElement)presenter.Content, (int)presenter.ActualWidth, (int)presenter.ActualHeight, false) };

            if (LabelList.SelectedItem == null)
            {
                // With nothing selected, the presenter is emptied and no fade runs.
                presenter.Content = null;
                return;
            }


            presenter.Content = ((TileViewElement)LabelList.SelectedItem).Content;


            Storyboard storyboard = new Storyboard();

            transition.Visibility = Visibility.Visible;
            // The old snapshot fades from 1 to 0 while the presenter fades from 0 to 1, both over
            // 0.5 s, so the two cross-fade.
            var animation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.5)));
            storyboard.Children.Add(animation);
            // Targets are found by name, so transition and presenter must be registered in this
            // control's namescope, which Begin(this) searches.
            Storyboard.SetTargetName(animation, transition.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath(ContentPresenter.OpacityProperty));

            animation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.5)));
            storyboard.Children.Add(animation);
            Storyboard.SetTargetName(animation, presenter.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath(ContentPresenter.OpacityProperty));

            // With FillBehavior.Stop, both opacities return to their base values when the
            // storyboard ends, and the Completed handler hides the snapshot layer.
            storyboard.FillBehavior = FillBehavior.Stop;
            storyboard.Completed += delegate(object sender2, EventArgs e2)
            {
                transition.Visibility = Visibility.Hidden;
            };
            storyboard.Begin(this);
        }

        private void LabelList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag carries its tile. The tile stays in the list; removing it is left
            // to CloseTab handlers.
            var item = ((FrameworkElement)sender).Tag as TileViewElement;
            RaiseEvent(new RoutedEventArgs(CloseTabEvent, item));
        }

        private void Maximize_Click(object sender, RoutedEventArgs e)
        {
            // With no tiles, the view stays on the overview.
            if (LabelList.Items.Count == 0)
                return;

            TileViewElement trellisEl = null;
            // A non-null sender is a tile's button whose Tag names the tile. A null sender comes
            // from code such as MoveNext or InitializeContentForPrinting and picks the first tile.
            if (sender != null)
            {
                trellisEl = (TileViewElement)((FrameworkElement)sender).Tag;
                LabelList.Items.Refresh();
                LabelList.SelectedItem = trellisEl;
            }
            else
            {
                LabelList.SelectedIndex = 0;
                trellisEl = (TileViewElement)LabelList.SelectedItem;
            }

            MaximizeElement(trellisEl);
        }

        private void MaximizeElement(TileViewElement trellisEl)
        {
            Storyboard storyboard = new Storyboard();

            // The label panel is made visible before the fade so that its fade-in from 0 shows
            // over the fading overview.
            LabelPanel.Visibility = Visibility.Visible;

            var animation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.5)));
            // CheckAssignName must run before SetTargetName so the panel has a name the storyboard
            // can resolve in this control's namescope.
            CheckAssignName(OverviewPanel, this);
            storyboard.Children.Add(animation);
            Storyboard.SetTargetName(animation, OverviewPanel.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Grid.OpacityProperty));

            animation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.5)));
            CheckAssignName(LabelPanel, this);
            storyboard.Children.Add(animation);
            Storyboard.SetTargetName(animation, LabelPanel.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Grid.OpacityProperty));

            storyboard.FillBehavior = FillBehavior.Stop;
            // When the 0.5 s fade ends, the overview is hidden and the tile is selected again
            // after the list is refreshed.
            storyboard.Completed += delegate(object param0, EventArgs param1)
            {
                LabelPanel.Visibility = Visibility.Visible;
                OverviewPanel.Visibility = Visibility.Hidden;
                LabelList.Items.Refresh();
                LabelList.SelectedItem = trellisEl;

            };
            storyboard.Begin(this);
        }

        public void MoveNext()
        {
            if (LabelList.Items.Count == 0)
                return;

            // From the overview, Maximize_Click selects index 0 and the code below steps on, so
            // with three tiles index 1 is selected at once. MaximizeElement's Completed handler
            // later re-selects the tile taken at index 0.
            if (LabelPanel.Visibility != Visibility.Visible)
                Maximize_Click(null, null);
            // The last index wraps round: with three tiles, index 2 goes to 0.
            if (LabelList.SelectedIndex == LabelList.Items.Count - 1)
                LabelList.SelectedIndex = 0;
            else
                LabelList.SelectedIndex++;
        }

        private void CheckAssignName(FrameworkElement element, FrameworkElement parent)
        {
            // A name is assigned when the element has none, or when its name does not resolve to
            // this element in the parent's namescope.
            if (string.IsNullOrEmpty(element.Name) || parent.FindName(element.Name) != element)
            {
                // A Guid string can begin with a digit and contains dashes, and a WPF name allows
                // neither. The letter prefix and replacing each '-' with 'a' make a valid name.
                string name = "a" + Guid.NewGuid().ToString().Replace('-', 'a');
                element.Name = name;
                parent.RegisterName(element.Name, element);
            }
        }

        public FrameworkElement PrepareGenerateImage()
        {
            // Switches to the overview at once, with no animation, and hides its vertical scroll
            // bar. It then returns the overview list as the element to render.
            LabelList.SelectedItem = null;
            OverviewList.Items.Refresh();
            ScrollViewer.SetVerticalScrollBarVisibility(OverviewList, ScrollBarVisibility.Hidden);
            OverviewPanel.Visibility = Visibility.Visible;
            LabelPanel.Visibility = Visibility.Hidden;
            OverviewPanel.Visibility = Visibility.Visible;

            return OverviewList;
        }

        public void GenerateImageCompleted()
        {
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the selection first empties the presenter through the selection handler
            // while the label panel is still visible.
            LabelList.SelectedItem = null;
            OverviewList.Items.Refresh();

            Storyboard storyboard = new Storyboard();

            // The overview is shown before the fade so it can fade in from 0 while the label panel
            // fades from 1 to 0. The sender and e arguments are not used.
            OverviewPanel.Visibility = Visibility.Visible;

            var animation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.5)));
            CheckAssignName(OverviewPanel, this);
            storyboard.Children.Add(animation);
            Storyboard.SetTargetName(animation, OverviewPanel.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Grid.OpacityProperty));

            animation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.5)));
            CheckAssignName(LabelPanel, this);
            storyboard.Children.Add(animation);
            Storyboard.SetTargetName(animation, LabelPanel.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath(Grid.OpacityProperty));

            storyboard.FillBehavior = FillBehavior.Stop;
            storyboard.Completed += delegate(object sender2, EventArgs e2)
            {
                // The label panel is hidden only after the fade ends.
                LabelPanel.Visibility = Visibility.Hidden;
                OverviewPanel.Visibility = Visibility.Visible;
            };
            storyboard.Begin(this);
        }

        public void ActivateControl(FrameworkElement control)
        {
            // Selects the first tile whose Content is the same object as control; with no match,
            // the selection is unchanged. Every item must be a TileViewElement or the loop's cast
            // throws.
            foreach (TileViewElement element in LabelList.Items)
            {
                if (element.Content == control)
                {
                    LabelList.SelectedItem = element;
                    break;
                }
            }
        }



        public void InitializeContentForPrinting()
        {
            // Tiles are shown one at a time in the label panel, so the overview is left first.
            if (OverviewPanel.Visibility == Visibility.Visible)
                Maximize_Click(null, null);

            foreach (var item in LabelList.Items)
            {
                // Selecting the tile puts its content in the presenter, and UpdateLayout lays it
                // out synchronously before its own InitializeContentForPrinting is called. Only
                // contents that implement that interface are initialized.
                LabelList.SelectedItem = item;
                LabelList.UpdateLayout();
                BoardBaseClasses.BoardContext.DoEvents();
                var control = ((TileViewElement)item).Content;
                if (control is BoardUtilities.IBoardInitializeForPrinting)
                    ((BoardUtilities.IBoardInitializeForPrinting)control).InitializeContentForPrinting();
            }

            // Ends on the first tile; an empty list is left with no selection.
            if (LabelList.Items.Count>0)
                LabelList.SelectedIndex = 0;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TileViewElement SelectedTileViewElement
        {
            get
            {
                // Null when nothing is selected.
                return LabelList.SelectedItem as TileViewElement;
            }
        }

        public void Maximize(TileViewElement tileViewElement)
        {
            // Unlike Maximize_Click, this neither checks for an empty list nor selects anything
            // before the fade. The tile is selected when the fade ends.
            MaximizeElement(tileViewElement);
        }

        public void Minimize()
        {
            // Passes this only as a sender, which Minimize_Click ignores.
            Minimize_Click(this, null);
        }

        public ItemCollection Items
        {
            // Returns LabelList's own collection, not a copy.
            get { return this.LabelList.Items; }
        }

    }
}
