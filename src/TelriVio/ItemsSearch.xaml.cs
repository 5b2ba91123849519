/*
 * Declares visibility dependency properties for a search control with an original list, a filtered
 * list and a more-options button; InitializeComponent builds the layout itself. By default the
 * original list is visible, while the filtered list and the more-options button are collapsed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using BoardSilverlightSharedStructures;

namespace TelriVio
{
    /// <summary>
    /// Interaction logic for ItemsSearch.xaml
    /// </summary>
    public partial class ItemsSearch : UserControl
    {
       
        [Category("Action")]
        [Bindable(true)]
        public Visibility OriginalListVisibility
        {
            get
            {
                return (Visibility)GetValue(OriginalListVisibilityProperty);
            }
            set
            {
                // The setter only stores the value; anything bound to the property picks up the
                // change through the dependency property system.
                SetValue(OriginalListVisibilityProperty, value);
            }
        }
        /// <summary>
        /// Owner type is ItemsSearch.
        /// </summary>
        public static readonly DependencyProperty OriginalListVisibilityProperty = DependencyProperty.Register(
          "OriginalListVisibility",
          typeof(Visibility),
          typeof(ItemsSearch),
          new FrameworkPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// The CLR name MoreOptionsButtonVisibility stores into MoreOptionsButtonVisibilityProperty.
        /// </summary>
        [Bindable(true)]
        [Category("Action")]
        public Visibility MoreOptionsButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(MoreOptionsButtonVisibilityProperty);
            }
            set
            {
                SetValue(MoreOptionsButtonVisibilityProperty, value);
            }
        }
        /// <summary>
        /// Read and written through GetValue, SetValue or bindings on its registered name.
        /// </summary>
        public static readonly DependencyProperty FilteredListVisibilityProperty = DependencyProperty.Register(
          "FilteredListVisibility",
          typeof(Visibility),
          typeof(ItemsSearch),
          new FrameworkPropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty MoreOptionsButtonVisibilityProperty = DependencyProperty.Register(
          "MoreOptionsButtonVisibility",
          typeof(Visibility),
          typeof(ItemsSearch),
          new FrameworkPropertyMetadata(Visibility.Collapsed));


        public ItemsSearch()
        {
            InitializeComponent();
        }

     
    

    }
}
