// Stand-in for the screen renderer's toolbox (see Toolbox.cs): a data view and a chart, which show the
// layout they keep as the server runs it.
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BoardBaseClasses;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardToolbox.Controls
{
    /// <summary>A control of a screen that shows a layout; its XAML keeps the layout as LayoutData.</summary>
    public abstract class LayoutControl : BoardBaseControl, IBoardToolboxControlWithLayout, IDataEntryControl
    {
        private Layout _layout;

        protected LayoutControl()
        {
            Loaded += (s, e) => ShowResult();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Layout Layout
        {
            get { return _layout; }
            set
            {
                if (_layout != null)
                    _layout.CoreLayout.BlocksChanged -= LayoutBlocksChanged;
                _layout = value;
                ControlEventsInitialization();
            }
        }

        /// <summary>The layout as text, the form the screen's XAML keeps it in.</summary>
        public string LayoutData
        {
            get
            {
                if (Layout == null)
                    return null;
                using (var stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, Layout);
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
            set
            {
                using (var stream = new MemoryStream(Convert.FromBase64String(value)))
                    Layout = (Layout)new BinaryFormatter().Deserialize(stream);
            }
        }

        public abstract Layout GetDefaultLayout();

        public void CreateLayout()
        {
            Layout = GetDefaultLayout();
            var screen = BoardContext.Current.CurrentCapsule == null ? null : BoardContext.Current.CurrentCapsule.Screens.Values.FirstOrDefault(s => s.Guid == OwnerScreen);
            Layout.CoreLayout.DatabaseName = screen != null ? screen.DefaultDatabase : BoardContext.Current.AvailableDatabases.FirstOrDefault();
        }

        /// <summary>A block added to the layout shows at once.</summary>
        public void ControlEventsInitialization()
        {
            if (_layout == null)
                return;
            _layout.CoreLayout.BlocksChanged -= LayoutBlocksChanged;
            _layout.CoreLayout.BlocksChanged += LayoutBlocksChanged;
        }

        private void LayoutBlocksChanged(object sender, EventArgs e)
        {
            ShowResult();
        }

        public bool CanExecute()
        {
            return Layout != null && Layout.CoreLayout.Blocks.Count > 0 && !string.IsNullOrEmpty(Layout.CoreLayout.DatabaseName);
        }

        /// <summary>Runs the layout on its screen's selection (the workspace's when it is on none) and shows the result.</summary>
        public void ShowResult()
        {
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new TelriVio.LayoutRefreshingMessage(ID));
            if (!CanExecute() || !BoardContext.Current.IsConnected)
            {
                Content = new TextBlock { Text = Layout == null ? "No layout" : "The layout has no block.", Foreground = Brushes.Gray, Margin = new Thickness(4) };
                return;
            }
            var capsule = BoardContext.Current.CurrentCapsule;
            Screen screen = null;
            if (capsule != null)
                capsule.Screens.TryGetValue(OwnerScreen, out screen);
            try
            {
                var response = ServiceLocator.BoardServerService.ExecuteLayout(Layout.CoreLayout, screen != null ? screen.Filters : BoardContext.Current.ClientFilters, capsule == null ? null : capsule.Path, OwnerScreen, GetType().Name);
                Content = Show(response);
            }
            catch (BoardClientException ex)
            {
                Content = new TextBlock { Text = ex.Message, Foreground = Brushes.Firebrick, Margin = new Thickness(4), TextWrapping = TextWrapping.Wrap };
            }
        }

        protected abstract UIElement Show(LayoutResponse response);

        public void PrepareForPinboard()
        {
            Content = null;
        }

        public void AfterPinboard()
        {
            ShowResult();
        }

        /// <summary>The result as a table: the row headings, then a column for each value column.</summary>
        protected static DataTable Table(LayoutResponse response)
        {
            var table = new DataTable();
            var values = response.Values;
            // Plain column names, which bindings can read; the headings are the captions.
            for (int c = 1; c < values.GetLength(1); c++)
                table.Columns.Add("c" + c).Caption = Convert.ToString(values[0, c]);
            for (int r = 1; r < values.GetLength(0); r++)
                table.Rows.Add(Enumerable.Range(1, values.GetLength(1) - 1).Select(c => (object)Text(values[r, c])).ToArray());
            return table;
        }

        private static string Text(object value)
        {
            return value is double ? ((double)value).ToString("#,##0.##") : Convert.ToString(value);
        }
    }

    /// <summary>A grid of the layout's blocks by the members of its axes.</summary>
    public class DataViewControl : LayoutControl, IBoardDataViewControl, Procedures.IDataViewWithTrigger
    {
        private bool _opened;

        public DataViewControl()
        {
            Width = 420;
            Height = 220;
            Loaded += (s, e) =>
            {
                if (_opened || OnOpenCoreProcedure == null || BoardContext.Current.IsDesignMode)
                    return;
                _opened = true;
                Procedures.ClientProcedureRunner.RunProcedure(OnOpenCoreProcedure, BoardContext.Current.ClientFilters, null, false);
            };
        }

        /// <summary>The procedure the data view runs when it first opens (not in design mode).</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Procedures.OnOpenCoreProcedure OnOpenCoreProcedure { get; set; }

        /// <summary>The open trigger as text, the form the screen's XAML keeps it in.</summary>
        public string TriggerData
        {
            get
            {
                if (OnOpenCoreProcedure == null)
                    return null;
                using (var stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(stream, OnOpenCoreProcedure);
                    return Convert.ToBase64String(stream.ToArray());
                }
            }
            set
            {
                using (var stream = new MemoryStream(Convert.FromBase64String(value)))
                    OnOpenCoreProcedure = (Procedures.OnOpenCoreProcedure)new BinaryFormatter().Deserialize(stream);
            }
        }

        public override Layout GetDefaultLayout()
        {
            return new DataViewLayout();
        }

        protected override UIElement Show(LayoutResponse response)
        {
            var table = Table(response);
            var grid = new DataGrid { IsReadOnly = true, HeadersVisibility = DataGridHeadersVisibility.Column };
            grid.AutoGeneratingColumn += (s, e) => e.Column.Header = table.Columns[e.PropertyName].Caption;
            grid.ItemsSource = table.DefaultView;
            return grid;
        }
    }

    /// <summary>Bars of the chosen blocks (all of them while none is chosen) for each row of the layout.</summary>
    public class ChartControl : LayoutControl, IBoardChartControl
    {
        public ChartControl()
        {
            Width = 420;
            Height = 220;
        }

        public override Layout GetDefaultLayout()
        {
            return new NewChartLayout();
        }

        protected override UIElement Show(LayoutResponse response)
        {
            var chart = (NewChartLayout)Layout;
            var values = response.Values;
            var columns = Enumerable.Range(0, response.Columns.Count).Where(c => chart.ValueBlocksIds.Count == 0 || chart.ValueBlocksIds.Contains(response.Columns[c])).ToList();
            double max = Enumerable.Range(2, values.GetLength(0) - 2).SelectMany(r => columns.Select(c => values[r, c + 2])).OfType<double>().Select(Math.Abs).DefaultIfEmpty(0).Max();
            var panel = new StackPanel { Margin = new Thickness(4) };
            for (int r = 2; r < values.GetLength(0); r++)
            {
                panel.Children.Add(new TextBlock { Text = Convert.ToString(values[r, 1]) });
                foreach (var c in columns)
                {
                    double value = values[r, c + 2] is double ? (double)values[r, c + 2] : 0;
                    panel.Children.Add(new Border { Height = 10, Margin = new Thickness(0, 1, 0, 1), HorizontalAlignment = HorizontalAlignment.Left, Background = c % 2 == 0 ? Brushes.SteelBlue : Brushes.DarkOrange, Width = max == 0 ? 0 : 300 * Math.Abs(value) / max, ToolTip = values[0, c + 2] + ": " + value.ToString("#,##0.##") });
                }
            }
            return new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }
    }
}
