using ActiproSoftware.Windows.Controls.Ribbon.Controls.Primitives;
using ActiproSoftware.Windows.Controls.Ribbon.Controls;
using System;
using System.Linq;
using System.Windows;
using BoardUtilities;
using BoardUtilities.Globalization;

namespace TelriVio
{
	/// <summary>
	/// "Close popup" behavior on MenuGallery click items
	/// </summary>
	public sealed class ColorPickerHelper : DependencyObject
	{
		#region Methods
		/// <summary>
		/// Attaches the item-click handler with handledEventsToo set to true, so clicks the gallery
		/// has already handled still close the popup; setting false removes it.
		/// </summary>
		private static void OnClosePopupOnSelectionChangePropertyValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var popupButton = d as PopupButton;
			if (popupButton != null)
			{
				if ((bool)e.NewValue)
				{
					popupButton.AddHandler(GalleryBase.ItemClickEvent, new EventHandler<ActiproSoftware.Windows.ObjectItemRoutedEventArgs>(OnColorPickerGallerySelectedItemChanged), true);
				}
				else
				{
					popupButton.RemoveHandler(GalleryBase.ItemClickEvent, new EventHandler<ActiproSoftware.Windows.ObjectItemRoutedEventArgs>(OnColorPickerGallerySelectedItemChanged));
				}
			}
		}

		private static void OnColorPickerGallerySelectedItemChanged(object sender, ActiproSoftware.Windows.ObjectItemRoutedEventArgs e)
		{
			var popupButton = sender as PopupButton;
			// Sender is the button the handler was attached to, which is only ever a PopupButton
			// here.
			popupButton.IsPopupOpen = false;
		}

		/// <summary>
		/// Gets whether an owner popup button should close the popup when an item was clicked. This is a dependency property.
		/// </summary>
		/// <param name="obj">The object from which the value is read.</param>
		/// <returns>true to close the popup when an item was clicked.</returns>
		public static bool GetClosePopupOnSelectionChange(DependencyObject obj)
		{
			// Null guard for the attached property getter; the setter applies the same rule.
			if (obj == null)
			{
				throw new ArgumentNullException(Localize.Me("obj"));
			}
			return (bool)obj.GetValue(ClosePopupOnSelectionChangeProperty);
		}

		/// <summary>
		/// Sets whether an owner popup button should close the popup when an item was clicked. This is a dependency property.
		/// </summary>
		/// <param name="obj">The object on which the value is to be set.</param>
		/// <param name="value">true to close the popup when an item was clicked.</param>
		public static void SetClosePopupOnSelectionChange(DependencyObject obj, bool value)
		{
			if (obj == null)
			{
				throw new ArgumentNullException(Localize.Me("obj"));
			}
			obj.SetValue(ClosePopupOnSelectionChangeProperty, value);
		}
		#endregion

		#region Fields
		/// <summary>
		/// Registers an owner popup button should close the popup when an item was clicked. This <see cref="T:System.Windows.DependencyProperty"/> is a user interface (UI) property.
		/// </summary>
		public static readonly DependencyProperty ClosePopupOnSelectionChangeProperty =
			DependencyProperty.RegisterAttached(
			"ClosePopupOnSelectionChange",
			typeof(bool),
			typeof(ColorPickerHelper),
			new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnClosePopupOnSelectionChangePropertyValueChanged)));
		#endregion
	}
}
