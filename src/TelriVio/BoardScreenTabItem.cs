/*
 * Screen tab that can swap its displayed screen in place and records loaded screen Guids in a
 * history list with a current index. LoadScreen first asks CanClose for the current screen and, if
 * allowed, snapshots it to a bitmap and closes it. It then calls SetEnvironment and builds a
 * layered Grid: background, raster and template canvases, the page designer, translucent
 * back-button and margin bars, a ruler, and a clickable template canvas, most of them bound to the
 * designer's zoom transform. The old snapshot fades out over the new screen and is removed when
 * the animation completes. Two converters map the bound tab to a Visibility value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows;
using BoardClientLibrary;
using BoardSharedStructures;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Collections;
using System.Windows.Shapes;
using Developer;
using BoardUtilities.Developer;
using BoardUtilities.Globalization;
using BoardUtilities;
using System.Windows.Input;
using BoardBaseClasses;

namespace TelriVio
{
	// Screen TabItem's content should be the ScreenDesigner wrapped in a grid, because you can 
	// show the ScreenDesigner's editing stuff inside the grid easily, overlaid, (as apposed to
	// if you had the ScreenTabItem's Content = ScreenDesigner, where it is hard to overlay things.)
	public class BoardScreenTabItem : BoardAbstractScreenTabItem, IDisposable
	{
		/// <summary>
		/// Guids of screens loaded with addToHistory set; HistoryIndex points at the current entry
		/// and stays -1 while the list is empty.
		/// </summary>
		private ArrayList m_history;
		public ArrayList History
		{
			get { return m_history;}
			set { m_history = value;}
		}
		private int m_historyIndex = -1;
		public int HistoryIndex
		{
			get { return m_historyIndex;}
			set { m_historyIndex = value;}
		}

		public BoardScreenTabItem(Screen screen, Capsule cps)
		{
			Capsule = cps;
			m_history = new ArrayList();
			LoadScreen(screen);
		}

		/// <summary>
		/// Loading through this overload always records the screen in history.
		/// </summary>
		public bool LoadScreen(Screen screen)
		{
			return LoadScreen(screen, true);
		}
		/// <summary>
		/// Snapshot of the previous screen, kept so animation_Completed can remove it from the
		/// grid.
		/// </summary>
		private System.Windows.Controls.Image m_imgForAnimation;
		public bool LoadScreen(Screen screen, bool addToHistory)
		{
			try
			{
				MouseManager.SetWait();
				// before you load a new screen, don't exit because user presses cancel
				BitmapSource source = null;
				int height = 0;
				int width = 0;
				if (Screen != null)
				{
					// Returning false leaves the current screen, content and history untouched;
					// the finally block still resets the mouse cursor.
					if (!CanClose())
					{
						return false;
					}
					// do animation here
					height = (int)((FrameworkElement)Screen.PageDesigner).ActualHeight;
					width = (int)((FrameworkElement)Screen.PageDesigner).ActualWidth;
					source = Utils.GetBitmapImageSnapshot((FrameworkElement)Screen.PageDesigner, width, height, false);
					// Close nulls Screen and the context's current screen, and SetEnvironment
					// below sets the new one.
					Close();
				}


				// do the actual drop in new screen
				SetEnvironment(screen);
				Binding b = new Binding();

				var ZoomBinding = GetBindingForZooming(screen);

				// With no ZIndex set, grid children draw in the order added, so the designer sits
				// above the background, raster and template canvases and below the bars, ruler and
				// clickable canvas.
				Grid g = new Grid();
				Canvas backgroundCanvas = new Canvas() { Name = "backgroundCanvas" };
				g.Children.Add(backgroundCanvas);
				// Directional navigation is switched off on each layer so arrow keys do not move
				// focus through these overlay elements.
				KeyboardNavigation.SetDirectionalNavigation(backgroundCanvas, KeyboardNavigationMode.None);

				Canvas rasterCanvas = BoardClientUtils.GetRasterCanvas();
				rasterCanvas.SetBinding(BoardRasterCanvas.LayoutTransformProperty, ZoomBinding);
				// Raster visibility follows BoardContext.Current.IsDesignMode through the
				// converter.
				rasterCanvas.SetBinding(BoardRasterCanvas.VisibilityProperty,
						new Binding("IsDesignMode") {
						Source = BoardContext.Current,
						Converter = new BoolVisibilityCollapsedConverter() });
				KeyboardNavigation.SetDirectionalNavigation(rasterCanvas, KeyboardNavigationMode.None);

				g.Children.Add(rasterCanvas);


				Canvas templateCanvas = new Canvas() { Name = "templateCanvas" };
				KeyboardNavigation.SetDirectionalNavigation(templateCanvas, KeyboardNavigationMode.None);
				templateCanvas.SetBinding(BoardTemplateCanvas.LayoutTransformProperty, ZoomBinding);
				g.Children.Add(templateCanvas);

				g.Children.Add((UIElement)screen.PageDesigner);

				// the back button
				Rectangle rect_back_button = new Rectangle() 
				{ 
			Opacity = 0.3, 
			Fill = Brushes.Black, 
			Width = 48, 
			Height = 48, 
			HorizontalAlignment = HorizontalAlignment.Left, 
			VerticalAlignment = VerticalAlignment.Top, 
			IsHitTestVisible = false 
				};
				// The back-button square is 48 by 48, translucent, and ignores hit testing, so
				// clicks reach the layers beneath it. Its margin is derived from the zoom
				// transform by ScreenLayerButtonMarginConverter.
				KeyboardNavigation.SetDirectionalNavigation(rect_back_button, KeyboardNavigationMode.None);
				rect_back_button.SetBinding(LayoutTransformProperty, ZoomBinding);
				Binding b1 = new Binding()
				{
					Source = screen.PageDesigner,
					Path = new PropertyPath(BoardPageDesigner.LayoutTransformProperty),
					UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
					Converter = new ScreenLayerButtonMarginConverter()
				};
				rect_back_button.SetBinding(MarginProperty, b1);
				rect_back_button.SetBinding(VisibilityProperty, new Binding("Screen.ShowBackButtonInLayer") { Source = this, Converter = new BoolVisibilityCollapsedConverter() });
				g.Children.Add(rect_back_button);
				// the top bar
				Rectangle rect_top_bar = new Rectangle() 
				{ 
			Opacity = 0.3, 
			Fill = Brushes.Black, 
			VerticalAlignment = VerticalAlignment.Stretch, 
			HorizontalAlignment = HorizontalAlignment.Left, 
			IsHitTestVisible = false 
				};
				KeyboardNavigation.SetDirectionalNavigation(rect_top_bar, KeyboardNavigationMode.None);
				rect_top_bar.SetBinding(LayoutTransformProperty, ZoomBinding);
				// The top bar's margin is computed from both the screen's layer height and the
				// zoom transform. Its width follows ScreenWidthLayer, and its visibility comes
				// from ScreenHeightLayer through ZeroDoubleCollapsedConverter.
				MultiBinding mb = new MultiBinding() { Converter = new ScreenLayerTopMarginConverter() };
				mb.Bindings.Add(new Binding("Screen.ScreenHeightLayer") { Source = this });
				// A new zoom binding is created for each MultiBinding here instead of reusing
				// ZoomBinding.
				mb.Bindings.Add(GetBindingForZooming(screen));
				rect_top_bar.SetBinding(MarginProperty, mb);
				rect_top_bar.SetBinding(WidthProperty, new Binding("Screen.ScreenWidthLayer") { Source = this });
				rect_top_bar.SetBinding(VisibilityProperty, new Binding("Screen.ScreenHeightLayer") { Source = this, Converter = new ZeroDoubleCollapsedConverter() });
				g.Children.Add(rect_top_bar);
				// the left bar
				Rectangle rect_left_bar = new Rectangle() 
				{ 
			Opacity = 0.3, 
			Fill = Brushes.Black, 
			VerticalAlignment = VerticalAlignment.Stretch, 
			HorizontalAlignment = HorizontalAlignment.Stretch, 
			IsHitTestVisible = false 
				};
				KeyboardNavigation.SetDirectionalNavigation(rect_left_bar, KeyboardNavigationMode.None);
				rect_left_bar.SetBinding(LayoutTransformProperty, ZoomBinding);
				// The left bar mirrors the top bar using ScreenWidthLayer for both margin and
				// visibility; it has no bound width and stretches instead.
				mb = new MultiBinding() { Converter = new ScreenLayerLeftMarginConverter() };
				mb.Bindings.Add(new Binding("Screen.ScreenWidthLayer") { Source = this });
				mb.Bindings.Add(GetBindingForZooming(screen));
				rect_left_bar.SetBinding(MarginProperty, mb);
				rect_left_bar.SetBinding(VisibilityProperty, new Binding("Screen.ScreenWidthLayer") { Source = this, Converter = new ZeroDoubleCollapsedConverter() });
				g.Children.Add(rect_left_bar);

				Canvas ruler = new Canvas(){Name="rulerCanvas"};
				KeyboardNavigation.SetDirectionalNavigation(ruler, KeyboardNavigationMode.None);
				ruler.SetBinding(LayoutTransformProperty, ZoomBinding);
				g.Children.Add(ruler);

				Canvas clickableTemplateCanvas = new Canvas() { Name = "clickableTemplateCanvas" };
				KeyboardNavigation.SetDirectionalNavigation(clickableTemplateCanvas, KeyboardNavigationMode.None);
				clickableTemplateCanvas.SetBinding(BoardTemplateCanvas.LayoutTransformProperty, ZoomBinding);
				g.Children.Add(clickableTemplateCanvas);

				b.Source = g;
				// Content is set through a binding to the grid; Close and animation_Completed both
				// read Content back as a Grid.
				SetBinding(ContentProperty, b);

				if (source != null) // your animation
				{
					// The snapshot is added last, so it covers every layer while its opacity falls
					// from 1 to 0 over 500 ms.
					m_imgForAnimation = new System.Windows.Controls.Image() { Source = source };
					g.Children.Add(m_imgForAnimation);
					DoubleAnimation da = new DoubleAnimation(1.0, 0.0, new Duration(new TimeSpan(0, 0, 0, 0, 500)));
					da.Completed += animation_Completed;
					m_imgForAnimation.BeginAnimation(OpacityProperty, da);
				}

				if (addToHistory)
				{
					// Entries after the current index are dropped before appending. With history
					// [A,B,C] and index 0, loading D removes B and C, giving [A,D] with index 1.
					// With addToHistory false, both the list and the index stay as they were.
					if (m_history.Count > m_historyIndex + 1)
					{
						m_history.RemoveRange(m_historyIndex + 1, m_history.Count - (m_historyIndex + 1));
					}
					m_history.Add(screen.Guid);
					m_historyIndex = m_history.Count - 1;
				}
				return true;
			}
			finally
			{
				MouseManager.SetToNull();
			}
		}

		/// <summary>
		/// Removes the faded snapshot from the content grid once the fade ends, then clears the
		/// field.
		/// </summary>
		void animation_Completed(object sender, EventArgs e)
		{
			if (m_imgForAnimation != null)
			{
				((Grid)Content).Children.Remove(m_imgForAnimation);
			}
			m_imgForAnimation = null;
		}


	}

	/// <summary>
	/// Returns Visible when the first value is a BoardBlackBoardTabItem or the second value is
	/// true. A null array, fewer than two values, or a non-bool second value with any other first
	/// value gives Collapsed.
	/// </summary>
	public class SaveTabVisibilityConverter : IMultiValueConverter
	{
		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (values != null && values.Length > 1)
			{
				object input1 = values[0];
				var input2 = values[1] as bool?;
				if (input1 is BoardBlackBoardTabItem || (input2.HasValue && (bool)input2))
				{
					return Visibility.Visible;
				}
			}
			return Visibility.Collapsed;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Only a BoardBlackBoardTabItem value gives Visible; any other value, including null, gives
	/// Collapsed.
	/// </summary>
	public class BlackBoardVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is BoardBlackBoardTabItem)
			{
				return Visibility.Visible;
			}
			return Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

}
