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
                SetValue(OriginalListVisibilityProperty, value);
            }
        }
        /// <summary>
        /// Owner type is ColorPickerWithoutCommands, not ItemsSearch.
        /// </summary>
        public static readonly DependencyProperty OriginalListVisibilityProperty = DependencyProperty.Register(
          "OriginalListVisibility",
          typeof(Visibility),
          typeof(ColorPickerWithoutCommands),
          new FrameworkPropertyMetadata(Visibility.Visible));

        /// <summary>
        /// The CLR name MoreOptionsButtonVisibility stores into FilteredListVisibilityProperty;
        /// bindings by that CLR name reach the filtered-list value.
        /// </summary>
        [Bindable(true)]
        [Category("Action")]
        public Visibility MoreOptionsButtonVisibility
        {
            get
            {
                return (Visibility)GetValue(FilteredListVisibilityProperty);
            }
            set
            {
                SetValue(FilteredListVisibilityProperty, value);
            }
        }
        /// <summary>
        /// Defaults to Collapsed, while OriginalListVisibility defaults to Visible.
        /// </summary>
        public static readonly DependencyProperty FilteredListVisibilityProperty = DependencyProperty.Register(
          "FilteredListVisibility",
          typeof(Visibility),
          typeof(ColorPickerWithoutCommands),
          new FrameworkPropertyMetadata(Visibility.Collapsed));


        public ItemsSearch()
        {
            InitializeComponent();
        }

     
    

    }
}
