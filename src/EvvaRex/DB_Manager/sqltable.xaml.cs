/*
 * Draws one database table as a titled box listing its TableField rows, for a surface where a join
 * is made by dragging a field of one table onto a field of another. The two-argument constructor
 * builds a fixed box with a move button. The positioned constructor places the box through its
 * margin, shows a drag thumb instead, and wires the Telerik drag-drop commands. Column toggles,
 * list scrolling, deletion, thumb drags and completed joins are not acted on here; they are raised
 * as events for the hosting surface. GetListViewItemFromTableField lets that host find the row
 * container for a named field.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Telerik.Windows.Controls.DragDrop;
using Telerik.Windows.Controls;
using BoardSharedStructures;
using GalaSoft.MvvmLight.Command;
using System.Windows.Media;
using ActiproSoftware.Windows.Controls;

namespace EvvaRex.DB_Manager
{
    public partial class SQLTable : UserControl, INotifyPropertyChanged, IDisposable
    {
        private ObservableCollection<TableField> m_Fields;
        private readonly TableHeader m_Title;
        private bool m_IsExpanded;

        public delegate void DeleteButtonHandler();

        public delegate void SizeChangedHandler();

        public delegate void NewJoinEventHandler(TableField left, TableField right);

        public delegate void DragDeltaEventHandler(System.Windows.Controls.Primitives.DragDeltaEventArgs e);

        public RelayCommand<DragDropQueryEventArgs> DragQueryCommand { get; private set; }
        public RelayCommand<DragDropQueryEventArgs> DropFieldQueryCommand { get; private set; }
        public RelayCommand<DragDropEventArgs> DropFieldInfoCommand { get; private set; }
        public string OriginalName { get; private set; }

        public SQLTable(TableHeader title, ObservableCollection<TableField> fields)
        {
            // The Loaded handler removes itself on its first run, so the scroll hook is added only
            // once.
            this.Loaded += FieldsListView_Loaded;
            InitializeComponent();
            DataContext = this;

            TextBlock t = new TextBlock { Text = title.ToString(), FontSize = 10 };
            this.TitleColumn.Content = t;
            this.TitleColumn.ToolTip = title.ToString();
            this.Fields = fields;
            this.m_Title = title;
            _MoveThumb.Visibility = Visibility.Hidden;
            _MoveButton.Visibility = Visibility.Visible;
        }

        public SQLTable(TableHeader title, ObservableCollection<TableField> fields, Point position, string originalName)
            : this(title, fields)
        {
            this.OriginalName = originalName;
            _MoveThumb.Visibility = Visibility.Visible;
            _MoveButton.Visibility = Visibility.Hidden;
            // The position becomes a top-left margin, which only places the box at that point
            // because alignment is set to Left and Top just below.
            this.Margin = new Thickness(position.X, position.Y, 0, 0);
            this.HorizontalAlignment = HorizontalAlignment.Left;
            this.VerticalAlignment = VerticalAlignment.Top;

            // A drag starts from a field row. The element's Tag carries its TableField, which
            // becomes the payload and whose FieldName is shown on a transparent cue. An element
            // without a TableField tag returns early and never sets QueryResult to true.
            DragQueryCommand = new RelayCommand<DragDropQueryEventArgs>(e =>
            {
                var field = (e.Source as FrameworkElement).Tag as TableField;
                if (field == null)
                {
                    return;
                }

                e.Options.Payload = field;

                DragVisualCue cue = new DragVisualCue
                {
                    Content = field.FieldName,
                    Background = Brushes.Transparent
                };
                e.Options.DragCue = cue;
                e.Options.Effects = DragDropEffects.Move;
                e.QueryResult = true;
            });

            // A drop is accepted only when the payload is a TableField that is not already in this
            // table's Fields, so dragging within one table cannot create a join.
            DropFieldQueryCommand = new RelayCommand<DragDropQueryEventArgs>((e) =>
            {
                e.QueryResult = e.Options.Payload is TableField && !this.Fields.Contains((TableField)e.Options.Payload);
                e.Handled = true;
            });

            // When the drop completes, the dragged field is the left side and the field under the
            // pointer, taken from its Tag, is the right side of the new join.
            DropFieldInfoCommand = new RelayCommand<DragDropEventArgs>((e) =>
            {
                var fromField = e.Options.Payload as TableField;
                var toField = (e.Source as FrameworkElement).Tag as TableField;

                if (e.Options.Status == DragStatus.DropComplete && fromField != null && toField != null)
                    this.RaiseNewJoinEvent(fromField, toField);
            });
        }

        private void FieldsSelected(object sender, SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 cancels every selection at once. That raises
            // SelectionChanged again with only removed items, and the AddedItems check ignores
            // that second call.
            if (e.AddedItems.Count > 0)
            {
                // Dessélectionner l'item
                this.FieldsListView.SelectedIndex = -1;
                e.Handled = true;
            }
        }

        private void ColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            // Collapsed hides the value, size and type columns at width 0 and the box is 265 wide.
            // Expanded shows them at 100, 30 and 60 and the box is 410 wide. Either way,
            // TableSizeChanged listeners are notified.
            if (m_IsExpanded)
            {
                ValueColumn.Width = 0;
                SizeColumn.Width = 0;
                TypeColumn.Width = 0;
                mainControl.Width = 265;
                m_IsExpanded = false;
            }
            else
            {
                ValueColumn.Width = 100;
                SizeColumn.Width = 30;
                TypeColumn.Width = 60;
                mainControl.Width = 410;
                m_IsExpanded = true;
            }
            this.OnTableSizeChanged();
        }

        public ListView ListView
        {
            get { return FieldsListView; }
        }

        public ObservableCollection<TableField> Fields
        {
            get
            {
                return m_Fields;
            }
            set
            {
                this.m_Fields = value;
                this.NotifyPropertyChanged("Fields");
            }
        }

        public string Title { get { return m_Title.Name; } }

        public string Lib { get { return m_Title.Lib; } }

        public TableHeader Header { get { return m_Title; } }

        public Button MovingButton { get { return this._MoveButton; } }

        private void DeleteClick(object sender, RoutedEventArgs e)
        {
            OnDeleteButtonPressed();
        }

        public event SizeChangedHandler TableSizeChanged;

        protected void OnTableSizeChanged()
        {
            if (TableSizeChanged != null)
                TableSizeChanged();
        }

        public event DeleteButtonHandler DeleteButtonPressed;

        protected void OnDeleteButtonPressed()
        {
            if (DeleteButtonPressed != null)
                DeleteButtonPressed();
        }

        public void Mouse_Enter(object sender, RoutedEventArgs e)
        {
            this._OptionsPanel.Visibility = Visibility.Visible;
        }

        public void Mouse_Leave(object sender, RoutedEventArgs e)
        {
            this._OptionsPanel.Visibility = Visibility.Hidden;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Clears the collection passed to the constructor itself, so any other holder of that
        /// reference sees it emptied, and Fields is null afterwards.
        /// </summary>
        public void Dispose()
        {
            this.m_Fields.Clear();
            this.m_Fields = null;
        }

        #endregion


        private void FieldsListView_Loaded(object sender, System.EventArgs e)
        {
            this.Loaded -= FieldsListView_Loaded;

            // Takes the ScrollViewer as the first child of the ListView's first visual child, so
            // scrolling the field list is reported like a resize. If the template has a different
            // shape, no hook is added.
            if (VisualTreeHelper.GetChildrenCount(this.FieldsListView) > 0 &&
                VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(this.FieldsListView, 0), 0) is ScrollViewer)
            {
                ScrollViewer listScrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(VisualTreeHelper.GetChild(this.FieldsListView, 0), 0);
                listScrollViewer.ScrollChanged += (snd, arg) =>
                {
                    OnTableSizeChanged();
                };
            }
        }

        public event NewJoinEventHandler NewJoinEvent;

        private void RaiseNewJoinEvent(TableField left, TableField right)
        {
            if (NewJoinEvent != null)
                NewJoinEvent(left, right);
        }

        public event DragDeltaEventHandler DragDeltaEvent;

        private void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            if (DragDeltaEvent != null)
                DragDeltaEvent(e);
        }

        public ListViewItem GetListViewItemFromTableField(string field)
        {
            // UpdateLayout runs pending layout so row containers exist before ContainerFromItem is
            // queried. Rows match on FieldName and on a Lib equal to this table's library. The
            // first match wins, and the result is null when nothing matches.
            this.UpdateLayout();
            return (from tf in ListView.ItemsSource.Cast<TableField>()
                    where tf.FieldName.Equals(field) && tf.Lib.Equals(Lib)
                    select ListView.ItemContainerGenerator.ContainerFromItem(tf) as ListViewItem).FirstOrDefault();
        }
    }
}
