/*
 * Lays out a hierarchy of entities as templated nodes joined by gray lines. Changing any of its
 * dependency properties rebuilds the children: a recursive scan collects the entities reachable
 * from Root, and each is wrapped in a BoardGraphNode. Layout runs in two steps. MeasureOverride
 * drops the old lines, places the nodes left to right or bottom up, stores each position in the
 * Canvas.Left and Canvas.Top attached properties, and inserts new lines. ArrangeOverride then puts
 * every child at its stored coordinates, with each entity's Level and HPos deciding where it goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Controls;
using BoardSilverlightSharedStructures;
namespace HierarchicalGraph
{
    public class BoardHierarchicalGraphViewer : Panel
    {
        /// <summary>
        /// Every property registers PropertyChanged as its callback, so setting any of them clears
        /// and rebuilds all children.
        /// </summary>
        public static readonly DependencyProperty NodeTemplateProperty
            = DependencyProperty.Register("NodeTemplate", typeof(DataTemplate), typeof(BoardHierarchicalGraphViewer),
            new PropertyMetadata(null, PropertyChanged));

        public static readonly DependencyProperty RootProperty
            = DependencyProperty.Register("Root", typeof(IEntity), typeof(BoardHierarchicalGraphViewer),
            new PropertyMetadata(null, PropertyChanged));

        public static readonly DependencyProperty OwnerProperty
            = DependencyProperty.Register("Owner", typeof(Object), typeof(BoardHierarchicalGraphViewer),
            new PropertyMetadata(null, PropertyChanged));

        public static readonly DependencyProperty DataDictionaryProperty
            = DependencyProperty.Register("DataDictionary", typeof(IDataDictionary), typeof(BoardHierarchicalGraphViewer),
            new PropertyMetadata(null, PropertyChanged));

        public static readonly DependencyProperty HierarchicalGraphDirectionProperty
            = DependencyProperty.Register("HierarchicalGraphDirection", typeof(HierarchicalGraphDirection), typeof(BoardHierarchicalGraphViewer),
            new PropertyMetadata(HierarchicalGraphDirection.LeftToRight, PropertyChanged));

        public static readonly DependencyProperty DrawDisabledEntitiesProperty
            = DependencyProperty.Register("DrawDisabledEntities", typeof(bool), typeof(BoardHierarchicalGraphViewer),
            new PropertyMetadata(false, PropertyChanged));

        /// <summary>
        /// When true, the scan also follows each entity's less-aggregates list, not only its
        /// more-aggregates list.
        /// </summary>
        public static readonly DependencyProperty DrawLessAggregatesProperty
            = DependencyProperty.Register("DrawLessAggregates", typeof(bool), typeof(BoardHierarchicalGraphViewer),
            new PropertyMetadata(true, PropertyChanged));

        /// <summary>
        /// Reads back the positions set during measure. A child with no Canvas.Left or Canvas.Top,
        /// such as a line, gets NaN and is placed at 0, so line coordinates are panel coordinates.
        /// The panel reports the whole final size it was given.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (UIElement child in this.Children)
            {
                double x = Canvas.GetLeft(child);
                if (Double.IsNaN(x)) { x = 0; }

                double y = Canvas.GetTop(child);
                if (Double.IsNaN(y)) { y = 0; }

                child.Arrange(new Rect(new Point(x, y), child.DesiredSize));
            }

            return finalSize;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // remove previously drawn arrows
            for (int i = Children.Count -1; i >= 0; i--)
            {
                // Walks backwards so RemoveAt does not shift entries not yet checked; without this
                // removal, each measure pass would add another copy of every line.
                if (Children[i] is Line)
                {
                    Children.RemoveAt(i);
                }
            }

            // With no nodes, the layout methods would call Max on empty sequences and throw, so
            // the panel reports zero size.
            if (Children.Count == 0) { return new Size(0, 0); }

            switch(HierarchicalGraphDirection)
            {
                case HierarchicalGraphDirection.LeftToRight:
                    return RenderLeftToRightGraph();

                // Any direction other than LeftToRight uses the bottom-up layout.
                default:
                    return RenderBottomUpGraph();
            }
        }

        #region Public entries
        public IDataDictionary DataDictionary
        {
            get { return (IDataDictionary)GetValue(DataDictionaryProperty); }
            set { SetValue(DataDictionaryProperty, value); }
        }

        public DataTemplate NodeTemplate
        {
            get { return (DataTemplate)GetValue(NodeTemplateProperty); }
            set { SetValue(NodeTemplateProperty, value); }
        }



        public IEntity Root
        {
            get { return (IEntity)GetValue(RootProperty); }
            set { SetValue(RootProperty, value); }
        }

        public object Owner
        {
            get { return GetValue(OwnerProperty); }
            set { SetValue(OwnerProperty, value); }
        }

        public HierarchicalGraphDirection HierarchicalGraphDirection
        {
            get { return (HierarchicalGraphDirection)GetValue(HierarchicalGraphDirectionProperty); }
            set { SetValue(HierarchicalGraphDirectionProperty, value); }
        }

        public bool DrawDisabledEntities
        {
            get { return (bool)GetValue(DrawDisabledEntitiesProperty); }
            set { SetValue(DrawDisabledEntitiesProperty, value); }
        }

        public bool DrawLessAggregates
        {
            get { return (bool)GetValue(DrawLessAggregatesProperty); }
            set { SetValue(DrawLessAggregatesProperty, value); }
        }
        #endregion

        private static void PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BoardHierarchicalGraphViewer me = d as BoardHierarchicalGraphViewer;
            if (me == null) { return; }
            me.RefreshGraph();
        }

        /// <summary>
        /// Rebuilds the node children from scratch. Nothing is drawn unless Root, DataDictionary
        /// and NodeTemplate are all set and the dictionary's entity at Root.Idx is the very
        /// instance held in Root; a different object with the same Idx fails the ReferenceEquals
        /// check.
        /// </summary>
        private void RefreshGraph()
        {
            // Clearing first means any failed check below leaves the panel empty, so measure
            // returns zero size.
            this.Children.Clear();
            if (Root == null) { return; };
            if (DataDictionary == null) { return; };
            if (NodeTemplate == null) { return; };
            IEntity e = DataDictionary.GetEntityFromIdx(Root.Idx);
            if (e == null) { return; };
            if (!Object.ReferenceEquals(e, Root)) { return; };

            // recursive algo...
            List<IEntity> list = GetEntities();
            foreach(IEntity en in list)
            {
                // Each node shares the same Owner and template, and the list order becomes the
                // child order used in layout.
                BoardGraphNode presenter = new BoardGraphNode(en, Owner, NodeTemplate);
                Children.Add(presenter);
            }
        }

        /// <summary>
        /// Collects the entities to draw, starting at Root under the current filter settings, with
        /// each entity listed at most once.
        /// </summary>
        public List<IEntity> GetEntities()
        {
            List<IEntity> list = new List<IEntity>();
            RecursiveScanForEntities(DataDictionary, list, Root, DrawDisabledEntities, DrawLessAggregates);
            return list;
        }

        /// <summary>
        /// Depth-first walk. The current entity is added if allowed. Each allowed more-aggregates
        /// neighbour not yet listed is then added and walked, and the same is done for
        /// less-aggregates neighbours when drawLessAggregates is set. Adding before recursing,
        /// together with the Contains check, keeps cycles from looping. A neighbour rejected by
        /// CanAddEntity is not walked, so entities reachable only through it are left out. Contains
        /// is a linear search, so cost grows quadratically with the entity count.
        /// </summary>
        private static void RecursiveScanForEntities(IDataDictionary dataDictionary, List<IEntity> list, IEntity currentEntity, 
            bool drawDisabledEntities, bool drawLessAggregates)
        {
            // The start entity is still walked even when it fails this check.
            if (CanAddEntity(currentEntity, drawDisabledEntities) &&
                !list.Contains(currentEntity))
            {
                list.Add(currentEntity);
            }
            
            foreach(IEntity child in currentEntity.GetMoreAggregates(dataDictionary))
            {
                if (CanAddEntity(child, drawDisabledEntities) &&
                    !list.Contains(child))
                {
                    list.Add(child);
                    RecursiveScanForEntities(dataDictionary, list, child, drawDisabledEntities, drawLessAggregates);
                }
            }
            
            if (drawLessAggregates == true)
            {
                foreach (IEntity child in currentEntity.GetLessAggregates(dataDictionary))
                {
                    if (CanAddEntity(child, drawDisabledEntities) &&
                        !list.Contains(child))
                    {
                        list.Add(child);
                        RecursiveScanForEntities(dataDictionary, list, child, drawDisabledEntities, drawLessAggregates);
                    }
                }
            }
        }

        /// <summary>
        /// With drawDisabledEntities set, a temporal entity needs Enabled, a time entity needs a
        /// Description not starting with an underscore, and any other entity passes; temporal is
        /// tested before time. Without it, an entity needs both Enabled and AllowUserView.
        /// </summary>
        private static bool CanAddEntity(IEntity e, bool drawDisabledEntities)
        {
            if (drawDisabledEntities)
            {
                if (e.IsTemporal)
                {
                    if(e.Enabled) { return true; }
                }
                else if (e.IsTime)
                {
                    if(!e.Description.StartsWith("_")) { return true; }
                }
                else
                {
                    return true;
                }

                return false;
            }
            
            return e.Enabled 
                && e.AllowUserView;
        }

        /// <summary>
        /// Places levels as columns from left to right and spreads nodes down each column by HPos.
        /// The first pass measures every node and records, per Level, the widest node and the node
        /// count. The second pass sets positions, and the last adds the lines.
        /// </summary>
        private Size RenderLeftToRightGraph()
        {
            double maxHeight = 0;
            double maxWidth = 0;

            Dictionary<int, int> levelCounterDictionary = new Dictionary<int, int>();
            Dictionary<int, double> columnsWidthDictionary = new Dictionary<int, double>();
            foreach (BoardGraphNode node in Children.OfType<BoardGraphNode>())
            {
                node.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                IEntity nodeEntity = (IEntity)node.Content;

                // update column width
                if (!columnsWidthDictionary.ContainsKey(nodeEntity.Level))
                {
                    columnsWidthDictionary.Add(nodeEntity.Level, node.DesiredSize.Width);
                }
                else
                {
                    columnsWidthDictionary[nodeEntity.Level] = Math.Max(columnsWidthDictionary[nodeEntity.Level], node.DesiredSize.Width);
                }

                // count compoents in each level
                if (!levelCounterDictionary.ContainsKey(nodeEntity.Level))
                {
                    levelCounterDictionary.Add(nodeEntity.Level, 1);
                }
                else
                {
                    ++levelCounterDictionary[nodeEntity.Level];
                }
            }

            // Get max count
            int maxKeyValue = levelCounterDictionary.Max(x => x.Value);
            // Several levels can tie for the most nodes; all of them are kept, and the tallest
            // stack wins below.
            List<int> list = new List<int>(levelCounterDictionary.Where(x => x.Value == maxKeyValue).Select(x => x.Key));
            
            // The height of the fullest column is its node heights plus a 20-unit gap each; three
            // nodes 40 high give 3 × (40 + 20) = 180.
            double maxHeightAux = 0;
            foreach (int level in list)
            {
                double currentHeight = 0;
                foreach (BoardGraphNode node in Children.OfType<BoardGraphNode>().Where(x => ((IEntity)x.Content).Level == level))
                {
                    node.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    currentHeight += node.DesiredSize.Height + 20; // Vertical distance
                }
                maxHeightAux = Math.Max(maxHeightAux, currentHeight);
            }

            // The HPos range over all drawn nodes, used to scale each node's HPos into 0..1 of the
            // column height.
            float maxHPos = Children.OfType<BoardGraphNode>().Select(x => x.Content as IEntity).Max(x => x.HPos);
            float minHPos = Children.OfType<BoardGraphNode>().Select(x => x.Content as IEntity).Min(x => x.HPos);
            Dictionary<IEntity, BoardGraphNode> multiChecker = new Dictionary<IEntity, BoardGraphNode>();

            foreach (BoardGraphNode node in Children.OfType<BoardGraphNode>())
            {
                IEntity nodeEntity = (IEntity)node.Content;

                // Dictionary.Add throws on a repeated key; GetEntities never lists an entity
                // twice.
                multiChecker.Add(nodeEntity, node);

                // Set left (column)
                if (Root.IsStandAlone == false)
                {
                    // root is in each graph...
                    double left = 0;
                    // Adds the widths of columns 1 to Level - 1, each plus a 50-unit gap, skipping
                    // levels with no drawn node. With widths 100 at level 1 and 80 at level 2, a
                    // level-3 node starts at (100 + 50) + (80 + 50) = 280; levels 1 and below
                    // start at 0.
                    for (int i = 2; i <= nodeEntity.Level; ++i)
                    {
                        if (columnsWidthDictionary.ContainsKey(i - 1))
                        {
                            left += columnsWidthDictionary[i - 1] + 50; // Horizontal distance
                        }
                    }
                    Canvas.SetLeft(node, left);
                }
                else
                {
                    Canvas.SetLeft(node, 0);
                }

                // Set top (row)
                float vPos = maxHPos == minHPos ? minHPos : (nodeEntity.HPos - minHPos) / (maxHPos - minHPos);
                // With distinct HPos values, the half height added here is taken off again below,
                // so the top is vPos × maxHeightAux. For example, HPos 0.2 in a 0..0.4 range gives
                // vPos 0.5, and with 180 that is a top of 90. When all HPos values are equal, vPos
                // is minHPos itself and the top is minHPos × maxHeightAux minus half the node
                // height.
                double top = (vPos * maxHeightAux) + (maxHPos == minHPos ? 0 : (node.DesiredSize.Height / 2));
                // A stand-alone root puts every node at the top-left corner.
                Canvas.SetTop(node, Root.IsStandAlone == true ? 0 : (top - (node.DesiredSize.Height / 2)));

                // Result data
                maxHeight = Math.Max(maxHeight, Canvas.GetTop(node) + node.DesiredSize.Height);
                maxWidth = Math.Max(maxWidth, Canvas.GetLeft(node) + node.DesiredSize.Width);
            }

            // Draw arrows
            foreach (KeyValuePair<IEntity, BoardGraphNode> element in multiChecker)
            {
                IEntity nodeEntity = element.Key;
                BoardGraphNode node = element.Value;

                List<IEntity> inListEntities = nodeEntity.GetMoreAggregates(DataDictionary);
                // A line joins a node only to nodes exactly one level deeper that are in its
                // more-aggregates list; links that skip a level or go back a level get no line.
                foreach (KeyValuePair<IEntity, BoardGraphNode> element2 in multiChecker.Where(x => x.Key.Level == nodeEntity.Level + 1))
                {
                    if (inListEntities.Contains(element2.Key) == false)
                    {
                        continue;
                    }

                    // Runs from the middle of the parent's right edge to the middle of the child's
                    // left edge.
                    Line curArrow = new Line()
                    {
                        Stroke = new SolidColorBrush(Colors.Gray),
                        StrokeThickness = 1,
                        X1 = Canvas.GetLeft(node) + node.DesiredSize.Width,
                        Y1 = Canvas.GetTop(node) + (node.DesiredSize.Height / 2),
                        X2 = Canvas.GetLeft(element2.Value),
                        Y2 = Canvas.GetTop(element2.Value) + (element2.Value.DesiredSize.Height / 2),
                    };

                    // Inserting at index 0 puts lines before the nodes in child order, so they
                    // render beneath them; measuring gives ArrangeOverride a DesiredSize to use.
                    Children.Insert(0, curArrow);
                    curArrow.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                }
            }

            return new Size(maxWidth, Math.Max(maxHeightAux, maxHeight));
        }

        /// <summary>
        /// Places levels as rows with the highest Level at the top and spreads nodes across each
        /// row by HPos; lines run upward from a node to its next-level neighbours.
        /// </summary>
        private Size RenderBottomUpGraph()
        {
            double maxHeight = 0;
            double maxWidth = 0;
            Dictionary<int, int> lvlComponentsCounter = new Dictionary<int, int>();

            foreach (IEntity e in Children.OfType<BoardGraphNode>().Select(x => x.Content).Cast<IEntity>())
            {
                if (!lvlComponentsCounter.ContainsKey(e.Level))
                {
                    lvlComponentsCounter.Add(e.Level, 1);
                }
                else
                {
                    ++lvlComponentsCounter[e.Level];
                }
            }

            int maxKeyValue = lvlComponentsCounter.Max(x => x.Value);
            List<int> list = new List<int>(lvlComponentsCounter.Where(x => x.Value == maxKeyValue).Select(x => x.Key));

            double maxWidthAux = 0;
            foreach (int level in list)
            {
                double currentWidth = 0;
                foreach (BoardGraphNode node in Children.OfType<BoardGraphNode>().Where(x => ((IEntity)x.Content).Level == level))
                {
                    node.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    currentWidth += node.DesiredSize.Width;
                }

                // The fullest row's total width is doubled to give the span that HPos scales; two
                // nodes 100 wide give 400.
                maxWidthAux = Math.Max(maxWidthAux, currentWidth * 2);
            }

            // This is the highest Level value among the drawn nodes.
            int maxLevel = lvlComponentsCounter.Keys.Max();
            Dictionary<IEntity, BoardGraphNode> multiChecker = new Dictionary<IEntity, BoardGraphNode>();

            foreach (BoardGraphNode node in Children.OfType<BoardGraphNode>())
            {
                IEntity nodeEntity = (IEntity)node.Content;

                multiChecker.Add(nodeEntity, node);

                node.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                // HPos scales across that span, and the node is centred on the result: HPos 0.5
                // with a span of 400 centres it at 200, so a 100-wide node starts at 150.
                double left = nodeEntity.HPos * maxWidthAux;
                Canvas.SetLeft(node, Root.IsStandAlone == true ? 0 : (left - (node.DesiredSize.Width / 2)));

                // Each level below maxLevel moves down by the node's height plus 50, and the node
                // is then centred on that line and shifted down 30. For 40-high nodes with
                // maxLevel 3, level 3 gets a top of 10 and level 1 gets 2 × 90 - 20 + 30 = 190.
                Canvas.SetTop(node, Root.IsStandAlone == true ? 0 : (((maxLevel - nodeEntity.Level) * (node.DesiredSize.Height + 50)) - 
                    (node.DesiredSize.Height / 2) + 30));

                maxHeight = Math.Max(maxHeight, Canvas.GetTop(node) + node.DesiredSize.Height);
                maxWidth = Math.Max(maxWidth, Canvas.GetLeft(node) + node.DesiredSize.Width);
            }

            foreach (KeyValuePair<IEntity, BoardGraphNode> element in multiChecker)
            {
                IEntity nodeEntity = element.Key;
                BoardGraphNode node = element.Value;

                List<IEntity> inListEntities = nodeEntity.GetMoreAggregates(DataDictionary);
                foreach (KeyValuePair<IEntity, BoardGraphNode> element2 in multiChecker.Where(x => x.Key.Level == nodeEntity.Level + 1))
                {
                    if (inListEntities.Contains(element2.Key) == false)
                    {
                        continue;
                    }

                    // Runs from the top centre of the node to the bottom centre of its next-level
                    // neighbour, which sits one row higher.
                    Line curArrow = new Line()
                    {
                        Stroke = new SolidColorBrush(Colors.Gray),
                        StrokeThickness = 1,
                        X1 = Canvas.GetLeft(node) + (node.DesiredSize.Width / 2),
                        Y1 = Canvas.GetTop(node),
                        X2 = Canvas.GetLeft(element2.Value) + (element2.Value.DesiredSize.Width / 2),
                        Y2 = Canvas.GetTop(element2.Value) + element2.Value.DesiredSize.Height
                    };

                    Children.Insert(0, curArrow);
                    curArrow.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                }
            }

            // Only the placed node extents count here; the HPos span itself is not part of the
            // result.
            return new Size(maxWidth, maxHeight);
        }
    }
}
