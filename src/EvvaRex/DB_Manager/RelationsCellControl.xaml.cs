/*
 * Displays one cell of an entity-to-entity relation grid as a WPF control that re-raises its
 * button click as the ControlClicked event, and holds the cell's VirtualizedCell and AccessMode as
 * dependency properties. Two multi-value converters pick the cell's brushes from three bound
 * values. Both take a pair of entities first; the background converter then reads an access mode,
 * and the foreground converter reads a list of index pairs. The converters keep no state and work
 * only on the values of each call. In both, a null second entity returns a transparent brush
 * before the third value is checked.
 */
using BoardBaseClasses;
using BoardSharedStructures;
using TelriVio;
using BoardUtilities;
using BoardUtilities.Globalization;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace EvvaRex.DB_Manager
{
    using BoardSharedStructures;
    using TelriVio;

    public partial class RelationsCellControl : BoardBindableControl
    {
        #region properties
        /// <summary>
        /// Returns Visible on every read, so anything bound to it never hides the tooltip.
        /// </summary>
        protected Visibility TooltipVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Backed by AccessModeProperty, which is registered without metadata, so it starts at the
        /// enum's default value and has no change callback.
        /// </summary>
        public RelationsAccessModeEnum AccessMode
        {
            get { return (RelationsAccessModeEnum)GetValue(AccessModeProperty); }
            set { SetValue(AccessModeProperty, value); }
        }

        public VirtualizedCell<Entity, Entity> VirtualizedCell
        {
            get { return (VirtualizedCell<Entity, Entity>)GetValue(VirtualizedCellProperty); }
            set { SetValue(VirtualizedCellProperty, value); }
        }
        /// <summary>
        /// Registered with a null default and with OnVirtualizedCellChanged as the callback that
        /// runs on each new value.
        /// </summary>
        public static readonly DependencyProperty VirtualizedCellProperty =
              DependencyProperty.Register("VirtualizedCell", typeof(VirtualizedCell<Entity, Entity>), typeof(RelationsCellControl),
              new PropertyMetadata(null, new PropertyChangedCallback(OnVirtualizedCellChanged)));

        public static readonly DependencyProperty AccessModeProperty =
            DependencyProperty.Register("AccessMode", typeof(RelationsAccessModeEnum), typeof(RelationsCellControl));

        private static void OnVirtualizedCellChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion properties

        #region events
        public event RoutedEventHandler ControlClicked;

        protected void OnControlClicked(object sender, RoutedEventArgs e)
        {
            // Checks for subscribers before invoking, so a click with no handlers does nothing
            // instead of throwing.
            if (ControlClicked != null)
                ControlClicked(sender, e);
        }
        #endregion events

        #region constructors
        public RelationsCellControl()
        {
            InitializeComponent();
        }
        #endregion constructors

        #region UI events handlers
        /// <summary>
        /// Passes this control as the sender rather than the clicked button, so subscribers receive
        /// the cell control itself.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            OnControlClicked(this, e);
        }
        #endregion UI events handlers
    }

    /// <summary>
    /// Define relation cell background color according parameters
    /// </summary>
    public class RelationCellBackgroundColor : IMultiValueConverter
    {
        /// <summary>
        /// Expects a first entity or null, a second entity, and an access mode, and returns a brush
        /// for the cell background.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any other count throws before the values are inspected; for example, two values
            // throw even if both are entities.
            if (values.Length != 3)
            {
                throw new BoardClientException(Localize.Me("Invalid values number."));
            }
            if (values[0] != null && !(values[0] is Entity))
            {
                throw new BoardClientException(Localize.Me("The first parameter must be of type Entity."));
            }
            // A null second entity returns transparent here, before the third value's type is
            // checked.
            if (values[1] == null)
            {
                return Brushes.Transparent;
            }
            if (values[1] != null && !(values[1] is Entity))
            {
                throw new BoardClientException(Localize.Me("The second parameter must be of type Entity."));
            }
            if (values[2] != null && !(values[2] is RelationsAccessModeEnum))
            {
                throw new BoardClientException(Localize.Me("The third parameter must be of type RelationsAccessModeEnum."));
            }
            // Background checks run in a fixed order and the first match wins: default-temporal
            // pair, then an entity with ItemNumber 0, then a pair where both entities cache, then
            // the access mode. A null first value passes the type check and leaves the cell
            // transparent here, so the casts from here on have both entities present.
            if (values[0] == null)
            {
                return Brushes.Transparent;
            }
            if (((Entity)values[0]).IsDefaultTemporal && ((Entity)values[1]).IsDefaultTemporal)
            {
                return Brushes.LightGray;
            }
            // Example: entities with ItemNumber 5 and 0 give light gray even when both are
            // caching, because this check comes before the caching one.
            if (((Entity)values[0]).CoreEntity.ItemNumber == 0 || ((Entity)values[1]).CoreEntity.ItemNumber == 0)
            {
                return Brushes.LightGray;
            }
            if (((Entity)values[0]).Caching && ((Entity)values[1]).Caching)
            {
                return Brushes.Transparent;
            }
            // Bidirectional, ManyToOne and OneToMany all give LemonChiffon; any other mode falls
            // through to transparent.
            if ((RelationsAccessModeEnum)values[2] == RelationsAccessModeEnum.Bidirectional || (RelationsAccessModeEnum)values[2] == RelationsAccessModeEnum.ManyToOne)
            {
                return Brushes.LemonChiffon;
            }
            else if ((RelationsAccessModeEnum)values[2] == RelationsAccessModeEnum.OneToMany)
            {
                return Brushes.LemonChiffon;
            }
            else if ((RelationsAccessModeEnum)values[2] == RelationsAccessModeEnum.ManyToOne)
            {
                return Brushes.Transparent;
            }
            return Brushes.Transparent;
        }

        /// <summary>
        /// Bindings through this converter can only flow one way, because converting back always
        /// throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception(Localize.Me("The method or operation is not implemented."));
        }
    }

    /// <summary>
    /// Define relation cell forground color according parameters
    /// </summary>
    public class RelationCellForegroundColor : IMultiValueConverter
    {
        /// <summary>
        /// Takes a list of index pairs as the third value and turns the text red when a pair
        /// matches the two entities' Idx values.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values.Length != 3)
            {
                throw new BoardClientException(Localize.Me("Invalid values number."));
            }
            if (values[0] != null && !(values[0] is Entity))
            {
                throw new BoardClientException(Localize.Me("The first parameter must be of type Entity."));
            }
            if (values[1] == null)
            {
                return Brushes.Transparent;
            }
            if (values[1] != null && !(values[1] is Entity))
            {
                throw new BoardClientException(Localize.Me("The second parameter must be of type Entity."));
            }
            if (values[2] != null && !(values[2] is List<TypedPair<int, int>>))
            {
                throw new BoardClientException(Localize.Me("The third parameter must be of type GenericSerializableHashtable<int,int>."));
            }
            // Example: entities with Idx 3 and 7 give red only if the list holds a pair with First
            // 3 and Second 7. A pair (7, 3) does not match, so the order of the pair matters. A
            // null list or a null first entity skips the search.
            if (((List<TypedPair<int, int>>)values[2]) != null && values[0] != null && values[1] != null)
            {
                int _mst_mdl_idx = ((Entity)values[0]).Idx;
                int _scd_mdl_idx = ((Entity)values[1]).Idx;
                foreach (TypedPair<int, int> model in ((List<TypedPair<int, int>>)values[2]))
                    if (model.First == _mst_mdl_idx && model.Second == _scd_mdl_idx)
                        return Brushes.Red;
            }

            // Every case without a match, including a skipped search, returns one fixed brush
            // parsed from a hex color string.
            BrushConverter converter = new BrushConverter();
            return converter.ConvertFromString("#FF15428B");
        }

        /// <summary>
        /// Converting back always throws, so bindings through this converter can only flow one way.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception(Localize.Me("The method or operation is not implemented."));
        }
    }
}
