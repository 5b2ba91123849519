namespace TelriVio
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Drop-down menu whose entries are checkable radio buttons.
    /// </summary>
    public partial class BoardCheckableMenu : UserControl
    {
        /// <summary>
        /// The selected index property.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(BoardCheckableMenu), new PropertyMetadata(0, new PropertyChangedCallback(SelectedIndexChanged)));

        /// <summary>
        /// The items property.
        /// </summary>
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(List<string>), typeof(BoardCheckableMenu), new PropertyMetadata(new List<string>(), new PropertyChangedCallback(ItemsChanged)));

        /// <summary>
        /// The icon property.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(string), typeof(BoardCheckableMenu));

        /// <summary>
        /// Initializes a new instance of the <see cref="BoardCheckableMenu" /> class.
        /// </summary>
        public BoardCheckableMenu()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Occurs when the selected index changes.
        /// </summary>
        public event EventHandler SelectedIndexValueChanged;

        /// <summary>
        /// Gets or sets the selected index.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return (int)this.GetValue(SelectedIndexProperty);
            }

            set
            {
                this.SetValue(SelectedIndexProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the menu entries.
        /// </summary>
        public List<string> Items
        {
            get
            {
                return (List<string>)this.GetValue(ItemsProperty);
            }

            set
            {
                this.SetValue(ItemsProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        public string Icon
        {
            get
            {
                return (string)this.GetValue(IconProperty);
            }

            set
            {
                this.SetValue(IconProperty, value);
            }
        }

        /// <summary>
        /// Checks the radio button at the new index and raises the change event.
        /// </summary>
        /// <param name="dpo">The menu.</param>
        /// <param name="e">The change arguments.</param>
        private static void SelectedIndexChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
        {
            // Runs only when the stored value actually changes, so assigning the current index
            // again neither re-checks a button nor raises the event.
            BoardCheckableMenu menu = (BoardCheckableMenu)dpo;
            ComboBox combo = menu.ComboBoxSelect;
            int index = (int)e.NewValue;
            // Guards against -1 (no selection) and against indices set before or beyond the
            // current entries. The event below is still raised in those cases.
            if (index >= 0 && index < combo.Items.Count)
            {
                ((RadioButton)combo.Items[index]).IsChecked = true;
            }

            menu.RaiseSelectedIndexChanged();
        }

        /// <summary>
        /// Rebuilds the radio buttons from the new entries.
        /// </summary>
        /// <param name="dpo">The menu.</param>
        /// <param name="e">The change arguments.</param>
        private static void ItemsChanged(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
        {
            BoardCheckableMenu menu = (BoardCheckableMenu)dpo;
            ComboBox combo = menu.ComboBoxSelect;
            // Runs only when a new list reference is assigned. Adding to or removing from the
            // current list in place does not rebuild the buttons.
            combo.Items.Clear();
            if (e.NewValue != null)
            {
                List<string> entries = (List<string>)e.NewValue;
                foreach (string entry in entries)
                {
                    RadioButton radio = new RadioButton();
                    radio.Checked += new RoutedEventHandler(menu.RadioChecked);
                    // FindResource throws if this style is not reachable from the menu's
                    // resources.
                    radio.Style = (Style)menu.FindResource("CheckableRadioButtonStyle");
                    radio.Content = entry;
                    combo.Items.Add(radio);
                }

                if (entries.Count > 0)
                {
                    // If the index was already 0, this assignment raises no callback, so the first
                    // button is checked explicitly below.
                    menu.SelectedIndex = 0;
                    ((RadioButton)combo.Items[0]).IsChecked = true;
                }
            }
        }

        /// <summary>
        /// Raises the selected index changed event.
        /// </summary>
        private void RaiseSelectedIndexChanged()
        {
            EventHandler handler = this.SelectedIndexValueChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary>
        /// Closes the drop-down and selects the checked radio button.
        /// </summary>
        /// <param name="sender">The checked radio button.</param>
        /// <param name="e">The event arguments.</param>
        private void RadioChecked(object sender, RoutedEventArgs e)
        {
            this.ComboBoxSelect.IsDropDownOpen = false;
            int index = 0;
            // The position of the sender among the combobox items becomes the selected index.
            foreach (RadioButton radio in this.ComboBoxSelect.Items)
            {
                if (radio == sender)
                {
                    this.SelectedIndex = index;
                    return;
                }

                index++;
            }

            // Reached only when the sender is not one of the current items.
            this.SelectedIndex = -1;
        }

        /// <summary>
        /// Checks the picked radio button and clears the combobox selection.
        /// </summary>
        /// <param name="sender">The combobox.</param>
        /// <param name="e">The selection arguments.</param>
        private void SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Also filters the reentrant call caused by clearing the selection below, which adds
            // no items.
            if (e.AddedItems.Count != 1)
            {
                return;
            }

            if (e.AddedItems[0] is RadioButton)
            {
                ((RadioButton)e.AddedItems[0]).IsChecked = true;
            }

            // Keeps the combobox itself unselected, so choosing the same entry again still raises
            // SelectionChanged. The checked radio button holds the choice.
            this.ComboBoxSelect.SelectedIndex = -1;
        }
    }
}
