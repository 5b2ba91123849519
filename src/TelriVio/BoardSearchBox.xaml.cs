/*
 * Search box control that exposes its text and a chosen search mode as dependency properties and
 * raises plain events when either changes. The option menu is filled from three localized labels,
 * and their positions map to SearchOption values in SearchOptionMenu_SelectedIndexValueChanged, so
 * the list order and the switch must stay in step. On first load the filter text box takes focus,
 * and focusing it selects all of its text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BoardUtilities;
using System.Collections.Generic;
using BoardUtilities.Globalization;
using BoardUtilities.Developer;
using BoardBaseClasses;

namespace TelriVio
{
	public partial class BoardSearchBox : UserControl
	{
		public event EventHandler SearchTextChanged;
		public event EventHandler SearchOptionChanged;
		public static readonly DependencyProperty SearchTextProperty =
			DependencyProperty.Register("SearchText", typeof(string), typeof(BoardSearchBox), new PropertyMetadata(""));
		public string SearchText
		{
			get { return (string)GetValue(SearchTextProperty); }
			set { SetValue(SearchTextProperty, value); }
		}
		public static readonly DependencyProperty SelectedSearchOptionProperty =
			DependencyProperty.Register("SelectedSearchOption", typeof(SearchOption), typeof(BoardSearchBox));
		public SearchOption SelectedSearchOption
		{
			get { return (SearchOption)GetValue(SelectedSearchOptionProperty); }
			set { SetValue(SelectedSearchOptionProperty, value); }
		}
		/// <summary>
		/// A new list is built on every get; index 0 is the combined option, 1 is description and 2
		/// is code, matching the switch below.
		/// </summary>
		public List<string> SearchOptions
		{
			get
			{
				return new List<string>()
				{
					Localize.Me("Description or Code"),
					Localize.Me("Description"),
					Localize.Me("Code")
				};
			}
		}
		public BoardSearchBox()
		{
			InitializeComponent();
			SearchOptionMenu.Items = SearchOptions;
			SearchOptionMenu.SelectedIndexValueChanged += SearchOptionMenu_SelectedIndexValueChanged;
			this.SearchText = "";
			this.Loaded += BoardSearchBox_Loaded;
		}

		/// <summary>
		/// The handler unsubscribes itself, so focus is taken only on the first Loaded and not each
		/// time the control is loaded again.
		/// </summary>
		void BoardSearchBox_Loaded(object sender, RoutedEventArgs e)
		{
			this.Loaded -= BoardSearchBox_Loaded;
			FocusManager.SetFocusedElement(this, TextBox_Filter);
			Keyboard.Focus(TextBox_Filter);
			TextBox_Filter.Focus();
		}

		private void SearchOptionMenu_SelectedIndexValueChanged(object sender, EventArgs e)
		{
			switch (SearchOptionMenu.SelectedIndex)
			{
				case 1:
					SelectedSearchOption = SearchOption.DESCRIPTION_ONLY;
					break;
				case 2:
					SelectedSearchOption = SearchOption.CODE_ONLY;
					break;
				// Index 0 and any other index, for example -1 with nothing selected, fall back to
				// DESCRIPTION_AND_CODE.
				default:
					SelectedSearchOption = SearchOption.DESCRIPTION_AND_CODE;
					break;
			}
			if (SearchOptionChanged != null) SearchOptionChanged(this, new EventArgs());
		}

		private void TextBox_GotFocus(object sender, RoutedEventArgs e)
		{
			TextBox_Filter.Focus();
			TextBox_Filter.SelectAll();
		}

		private void ResetFilter_Click(object sender, RoutedEventArgs e)
		{
			// Resets to the same empty string the constructor sets.
			this.SearchText = "";
		}

		private void TextChanged(object sender, TextChangedEventArgs e)
		{
			if (SearchTextChanged != null) SearchTextChanged(this, new EventArgs());
		}
	}
}
