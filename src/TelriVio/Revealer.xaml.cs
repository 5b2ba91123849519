/*
 * Shows a set of board screen objects as a thumbnail strip and lets the user view one of them
 * enlarged. Reveal names each object in the screen's namescope and builds a clickable strip
 * thumbnail per object in DockPanel. It also lays a temporary canvas thumbnail over each object
 * and animates it from the object's spot to its strip slot. It records each object's layout in an
 * ObjectPosition and fades in the strip and main area. Clicking a thumbnail puts a XAML clone of
 * the object in MainAreaGrid, and FreezeAndApplyChanges and Unfreeze swap between that live copy
 * and a snapshot. _screenObjects, _selectedObject, _originalPositions and the thumbnails' Tags all
 * share the same indexes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace TelriVio
{
    public partial class Revealer : UserControl
    {
        private const int THUMB_SIZE = 100;

        /// <summary>
        /// Holds the very list passed to Reveal, not a copy; its indexes key every thumbnail Tag,
        /// _originalPositions and SelectedObject.
        /// </summary>
        private List<FrameworkElement> _screenObjects;
        /// <summary>
        /// True from the start of Reveal until the fade-in storyboard completes; Reveal and
        /// Unreveal both return early while it is set.
        /// </summary>
        private bool _isAnimating = false;
        /// <summary>
        /// Index into _screenObjects of the object shown in MainAreaGrid, or -1 when none is shown.
        /// </summary>
        private int _selectedObject = -1;
        /// <summary>
        /// Sized in InitializeScreenArea and filled by SaveOriginalSizes, one entry per screen
        /// object, so FreezeAndApplyChanges can restore an object's size, margin and alignment.
        /// </summary>
        private ObjectPosition[] _originalPositions;

        /// <summary>
        /// Stays positive because the AnimationSeconds setter and its change callback both keep the
        /// value above zero.
        /// </summary>
        TimeSpan _animationDuration => TimeSpan.FromSeconds(AnimationSeconds);

        int SelectedObject
        {
            get { return _selectedObject; }
            set { _selectedObject = value; }
        }

        /// <summary>
        /// Null when the board has no current screen; Reveal and Unreveal return early in that
        /// case.
        /// </summary>
        BoardUtilities.IBoardPageDesigner ScreenArea => BoardBaseClasses.BoardContext.Current.CurrentScreen?.PageDesigner;

        #region Dependency Properties
        /// <summary>
        /// Defaults to 0.2 seconds; AnimationSeconds_Changed replaces any non-positive value with
        /// 0.1.
        /// </summary>
        public static readonly DependencyProperty AnimationSecondsProperty = DependencyProperty.Register("AnimationSeconds", typeof(double), typeof(Revealer), new PropertyMetadata(0.2, AnimationSeconds_Changed));

        /// <summary>
        /// Read-only to callers; only Reveal and Unreveal change it, through the key.
        /// </summary>
        private static readonly DependencyPropertyKey IsRevealModePropertyKey = DependencyProperty.RegisterReadOnly("IsRevealMode", typeof(bool), typeof(Revealer), new PropertyMetadata(false));
        private static readonly DependencyProperty IsRevealModeProperty = IsRevealModePropertyKey.DependencyProperty;

        /// <summary>
        /// CalculateThumbBarHeight recomputes it from ThumbBorder's height, and half of it is the
        /// side of the square each canvas thumbnail shrinks to.
        /// </summary>
        public static readonly DependencyProperty MaxThumbBarHeightProperty = DependencyProperty.Register("MaxThumbBarHeight", typeof(double), typeof(Revealer), new UIPropertyMetadata(100.0));
        public static readonly DependencyProperty MinThumbBarHeightProperty = DependencyProperty.Register("MinThumbBarHeight", typeof(double), typeof(Revealer), new UIPropertyMetadata(50.0));
        /// <summary>
        /// Side length of the canvas thumbnails made in Reveal, clamped between MinThumbBarHeight
        /// and MaxThumbBarHeight.
        /// </summary>
        public static readonly DependencyProperty ThumbBarHeightProperty = DependencyProperty.Register("ThumbBarHeight", typeof(double), typeof(Revealer), new UIPropertyMetadata(50.0));

        public double AnimationSeconds
        {
            get { return (double)GetValue(AnimationSecondsProperty); }
            set
            {
                // Non-positive values are dropped, leaving the previous duration in place; values
                // set by other routes are handled by AnimationSeconds_Changed instead.
                if (value > 0)
                    SetValue(AnimationSecondsProperty, value);
            }
        }

        public bool IsRevealMode
        {
            get { return (bool)GetValue(IsRevealModeProperty); }
        }

        public double MaxThumbBarHeight
        {
            get { return (double)GetValue(MaxThumbBarHeightProperty); }
            set { SetValue(MaxThumbBarHeightProperty, value); }
        }

        public double MinThumbBarHeight
        {
            get { return (double)GetValue(MinThumbBarHeightProperty); }
            set { SetValue(MinThumbBarHeightProperty, value); }
        }

        public double ThumbBarHeight
        {
            get { return (double)GetValue(ThumbBarHeightProperty); }
            set { SetValue(ThumbBarHeightProperty, value); }
        }

        /// <summary>
        /// The default text goes through the localizer once, when the property is registered.
        /// </summary>
        public static readonly DependencyProperty InfoTextProperty = DependencyProperty.Register("InfoText", typeof(string), typeof(Revealer), new UIPropertyMetadata(BoardUtilities.Globalization.Localize.Me("Select an object to view it in full screen.\r\nPress F12 to exit Thumbnail mode.")));
        public string InfoText
        {
            get { return (string)GetValue(InfoTextProperty); }
            set { SetValue(InfoTextProperty, value); }
        }
        #endregion

        private static void AnimationSeconds_Changed(DependencyObject dpo, DependencyPropertyChangedEventArgs e)
        {
            // Catches values set through SetValue, bindings or styles, which bypass the CLR
            // setter; writing 0.1 re-enters this callback with a positive value, so it stops
            // there.
            if ((double)e.NewValue <= 0)
            {
                dpo.SetValue(e.Property, 0.1);
            }
        }

        /// <summary>
        /// Reveal calls this before SaveOriginalSizes fills the slots it allocates.
        /// </summary>
        void InitializeScreenArea()
        {
            if (ScreenArea == null) return;
            foreach (var item in _screenObjects)
            {
                CheckAssignName(item, (FrameworkElement)(object)ScreenArea);
            }
            _originalPositions = new ObjectPosition[_screenObjects.Count];
        }

        /// <summary>
        /// Registers a fresh name when the element has none, or when its name resolves to a
        /// different element in the parent's scope, so that a lookup by name reaches this element.
        /// </summary>
        void CheckAssignName(FrameworkElement element, FrameworkElement parent)
        {
            if (string.IsNullOrEmpty(element.Name) || parent.FindName(element.Name) != element)
            {
                // A GUID string may start with a digit and contains hyphens, and a XAML name
                // allows neither, so the letter prefix and the replacement keep it valid: 3f2a-...
                // becomes a3f2aa....
                string name = "a" + Guid.NewGuid().ToString().Replace('-', 'a');
                element.Name = name;
                parent.RegisterName(element.Name, element);
            }
        }

        /// <summary>
        /// Unreveal uses this to undo CheckAssignName; the element keeps its Name value and only
        /// its registration in the parent's scope is removed.
        /// </summary>
        void UnAssignName(FrameworkElement element, FrameworkElement parent)
        {
            if (!string.IsNullOrEmpty(element.Name))
            {
                parent.UnregisterName(element.Name);
            }
        }

        public Revealer()
        {
            InitializeComponent();
            // Keeps ThumbBarHeight in step with the control's size.
            SizeChanged += new SizeChangedEventHandler(Revealer_SizeChanged);
        }

        #region Public Methods

        public void Reveal(List<FrameworkElement> itemsToReveal)
        {
            // The list is stored before the guards below, so a call they refuse still replaces
            // _screenObjects.
            if (itemsToReveal != null) _screenObjects = itemsToReveal;
            else return;
            if (!IsEnabled || _isAnimating || IsRevealMode || ScreenArea == null) return;

            // Both flags are set before any layout work, so a repeated call during the build is
            // refused.
            SetValue(IsRevealModePropertyKey, true);
            _isAnimating = true;

            Visibility = Visibility.Visible;
            InitializeScreenArea();
            // Drops the strip thumbnails left from an earlier reveal.
            DockPanel.Children.Clear();
            BoardUtilities.Utils.InitializeScreenForImageGeneration(BoardBaseClasses.BoardContext.Current.CurrentScreen);
            var images = new Image[_screenObjects.Count];
            var thumbnails = new Image[_screenObjects.Count];
            for (int i = 0; i < _screenObjects.Count; i++)
            {
                // Objects whose content is INotPrintable, and controls implementing
                // IControlWithoutSettings, get no thumbnail; their images entry stays null, which
                // makes the animation loop below skip them.
                if (_screenObjects[i] is ContentControl && ((ContentControl)_screenObjects[i]).Content is BoardUtilities.INotPrintable)
                    continue;
                if (_screenObjects[i] is BoardUtilities.IControlWithoutSettings)
                    continue;
                // 55 is used when the ThumbnailsHeight resource is missing, since FindResource
                // throws in that case rather than returning null.
                var thumbSize = 55.0;
                try
                {
                    thumbSize = (double)FindResource("ThumbnailsHeight");
                }
                catch (Exception) { }
                // Data view controls are shown as a fixed icon, and every other object as a 400 by
                // 300 snapshot; the one bitmap feeds both the strip image and the canvas
                // thumbnail.
                System.Windows.Media.Imaging.BitmapSource bitmapImage = _screenObjects[i] is BoardSilverlightSharedStructures.IBoardDataViewControl ? new System.Windows.Media.Imaging.BitmapImage(new Uri("/TelriVio;component/Images/WorkspaceIcons/64/Dataview.png", UriKind.Relative)) : BoardUtilities.Utils.GetBitmapImageSnapshot(_screenObjects[i], 400, 300, false);
                var image = BoardUtilities.Utils.TakeSnapshot(bitmapImage, (int)thumbSize, (int)thumbSize);
                // img_MouseLeftButtonDown reads the object's index from this Tag on the image, not
                // from the border's.
                image.Tag = i;

                var border = new Border();
                border.Tag = i;
                border.Child = image;
                border.Width = thumbSize;
                border.Height = thumbSize;

                border.MouseLeftButtonDown += img_MouseLeftButtonDown;
                DockPanel.Children.Add(border);
                images[i] = image;


                // This second copy sits on the screen canvas at the object's position; it is the
                // one that flies to the strip and is removed when its resize storyboard ends.
                var thumbnail = BoardUtilities.Utils.TakeSnapshot(bitmapImage, (int)ThumbBarHeight, (int)ThumbBarHeight);
                // The 'b' prefix and replacement make a valid name for the same reason as in
                // CheckAssignName, and registering it on the canvas lets ResizeWithAnimation's
                // storyboard find the thumbnail.
                thumbnail.Name = "b" + Guid.NewGuid().ToString().Replace('-', 'b');
                ScreenArea.Children.Add(thumbnail);
                ScreenArea.RegisterCanvasName(thumbnail.Name, thumbnail);

                var currentPos = ScreenArea.GetPosition(_screenObjects[i]);
                ScreenArea.SetPosition(thumbnail, currentPos);
                thumbnails[i] = thumbnail;

                // Lays out the thumbnail so ResizeWithAnimation can start from its ActualWidth and
                // ActualHeight.
                thumbnail.UpdateLayout();

                thumbnail.Tag = i;
            }
            // Forces layout of the strip before CalculateThumbBarHeight reads its size and before
            // the PointToScreen calls below.
            ThumbBorder.UpdateLayout();
            CalculateThumbBarHeight();
            SaveOriginalSizes();
            ShowFlipModeWithAnimation();
            // For each object with a strip image, this hides the original and moves its canvas
            // thumbnail by the screen offset between their top-left corners. For example, an
            // object at (200, 150) with its strip image at (40, 600) gives a move of (-160, 450).
            for (int i = 0; i < _screenObjects.Count; i++)
            {
                if (images[i] == null)
                    continue;
                // An exception for one object is swallowed so the remaining objects still animate.
                try
                {
                    _screenObjects[i].Visibility = Visibility.Hidden;

                    var oldLocation = _screenObjects[i].PointToScreen(new Point(0, 0));
                    var newLocation = images[i].PointToScreen(new Point(0, 0));
                    AnimateScreenObject(thumbnails[i], newLocation.X - oldLocation.X, newLocation.Y - oldLocation.Y, MaxThumbBarHeight / 2, MaxThumbBarHeight / 2);
                }
                catch { }
            }
        }

        public void Unreveal()
        {
            // Does nothing until the fade-in started by Reveal has completed and cleared
            // _isAnimating.
            if (!IsEnabled || _isAnimating || !IsRevealMode || ScreenArea == null) return;

            Visibility = Visibility.Collapsed;
            RestoreObjectIfAny();
            // Clearing MainAreaGrid also removes MainAreaText, so it is added back and made
            // visible again for the next reveal.
            MainAreaGrid.Children.Clear();
            MainAreaBorder.Visibility = Visibility.Hidden;
            ThumbBorder.Visibility = Visibility.Collapsed;
            MainAreaGrid.Children.Add(MainAreaText);

            MainAreaText.Visibility = Visibility.Visible;

            SelectedObject = -1;
            SetValue(IsRevealModePropertyKey, false);

            foreach (var item in _screenObjects)
            {
                UnAssignName(item, (FrameworkElement)(object)ScreenArea);
                item.Visibility = Visibility.Visible;
            }
            // Empties the list given to Reveal, because _screenObjects holds that same reference.
            _screenObjects.Clear();
        }
        #endregion

        #region Animation
        /// <summary>
        /// Fades MainAreaBorder and ThumbBorder from transparent to opaque; its Completed handler
        /// is the only place that clears _isAnimating.
        /// </summary>
        void ShowFlipModeWithAnimation()
        {
            ThumbBorder.Opacity = 0;
            MainAreaBorder.Opacity = 0;

            ThumbBorder.Visibility = Visibility.Visible;
            MainAreaBorder.Visibility = Visibility.Visible;

            // AccelerationRatio 1 makes each fade start slowly and speed up to the end.
            var aninShow = new DoubleAnimation(0, 1, _animationDuration) { AccelerationRatio = 1 };
            var aninShow2 = new DoubleAnimation(0, 1, _animationDuration) { AccelerationRatio = 1 };

            var storyboard = new Storyboard();
            storyboard.Children.Add(aninShow);
            storyboard.Children.Add(aninShow2);

            Storyboard.SetTargetName(aninShow, MainAreaBorder.Name);
            Storyboard.SetTargetProperty(aninShow, new PropertyPath(OpacityProperty));

            Storyboard.SetTargetName(aninShow2, ThumbBorder.Name);
            Storyboard.SetTargetProperty(aninShow2, new PropertyPath(OpacityProperty));

            // With FillBehavior.Stop the animated opacity falls back to the local value 0 when the
            // storyboard ends, so the handler sets 1 directly.
            storyboard.FillBehavior = FillBehavior.Stop;
            storyboard.Completed += delegate
            {
                ThumbBorder.Opacity = 1;
                MainAreaBorder.Opacity = 1;
                _isAnimating = false;
            };
            // Begin(this) resolves MainAreaBorder and ThumbBorder by name in this control's
            // namescope.
            storyboard.Begin(this);
        }

        /// <summary>
        /// Shrinks and moves a canvas thumbnail at the same time; both animations use the same
        /// duration.
        /// </summary>
        void AnimateScreenObject(FrameworkElement child, double newX, double newY, double newWidth, double newHeight)
        {
            ResizeWithAnimation(child, newWidth, newHeight);
            TranslateWithAnimation(child, newX, newY);
        }

        /// <summary>
        /// Dims the thumbnail and animates Width and Height from its laid-out size to the target.
        /// When the storyboard completes, the thumbnail is removed from the canvas.
        /// </summary>
        void ResizeWithAnimation(FrameworkElement child, double newWidth, double newHeight)
        {
            child.Opacity = .3;
            var originalHeight = child.ActualHeight;
            var originalWidth = child.ActualWidth;

            var storyboard = new Storyboard();

            var widthAnimation = new DoubleAnimation(originalWidth, newWidth, _animationDuration);
            storyboard.Children.Add(widthAnimation);
            Storyboard.SetTargetName(widthAnimation, child.Name);
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(WidthProperty));
            var heightAnimation = new DoubleAnimation(originalHeight, newHeight, _animationDuration);
            storyboard.Children.Add(heightAnimation);
            Storyboard.SetTargetName(heightAnimation, child.Name);
            Storyboard.SetTargetProperty(heightAnimation, new PropertyPath(HeightProperty));

            storyboard.FillBehavior = FillBehavior.Stop;
            storyboard.Completed += delegate
            {
                ScreenArea.Children.Remove(child);
            };
            // The storyboard is started on TrueCanvas because the thumbnail's name was registered
            // there through RegisterCanvasName.
            storyboard.Begin(ScreenArea.TrueCanvas);
        }

        /// <summary>
        /// Replaces the element's RenderTransform with a fresh translation animated linearly from 0
        /// to the given offset. Both axes run for the same time, so only the Y animation's end
        /// handler resets RenderTransform to null.
        /// </summary>
        void TranslateWithAnimation(UIElement child, double newX, double newY)
        {
            var transG = new TransformGroup();
            var translateT = new TranslateTransform();
            transG.Children.Add(translateT);
            child.RenderTransform = transG;
            var xAnim = new DoubleAnimation(newX, _animationDuration);
            xAnim.AccelerationRatio = 0;
            xAnim.DecelerationRatio = 0;
            var yAnim = new DoubleAnimation(newY, _animationDuration);
            yAnim.AccelerationRatio = 0;
            yAnim.DecelerationRatio = 0;
            yAnim.Completed += delegate
            {
                child.RenderTransform = null;
            };

            translateT.BeginAnimation(TranslateTransform.XProperty, xAnim);
            translateT.BeginAnimation(TranslateTransform.YProperty, yAnim);
        }
        #endregion

        /// <summary>
        /// The sender is a strip Border, and the object index comes from its child Image's Tag.
        /// </summary>
        protected void img_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (((Border)sender).Child != null && ((Border)sender).Child is Image)
            {
                MainAreaText.Visibility = Visibility.Hidden;
                ShowScreenObject((int)((Image)((Border)sender).Child).Tag);
            }
        }

        #region FlipMode operations
        /// <summary>
        /// Puts the selected original back onto the screen canvas with its saved size, margin and
        /// alignment, and shows a bitmap snapshot of it in MainAreaGrid; returns early if the
        /// object is already on the canvas.
        /// </summary>
        public void FreezeAndApplyChanges()
        {
            if (!IsEnabled || !IsRevealMode || SelectedObject == -1) return;
            if (ScreenArea.Children.Contains(_screenObjects[SelectedObject])) return;
            // The snapshot size is the object's ActualWidth and ActualHeight, truncated to whole
            // pixels.
            var image = BoardUtilities.Utils.TakeSnapshot(_screenObjects[SelectedObject], (int)_screenObjects[SelectedObject].ActualWidth, (int)_screenObjects[SelectedObject].ActualHeight);
            MainAreaGrid.Children.Clear();
            ScreenArea.Children.Add(_screenObjects[SelectedObject]);
            _originalPositions[SelectedObject].ApplyToElement(_screenObjects[SelectedObject]);
            MainAreaGrid.Children.Add(image);
        }

        /// <summary>
        /// Rebuilds the live copy in MainAreaGrid. SelectedObject is reset first because
        /// ShowScreenObject ignores a request for the index already selected.
        /// </summary>
        public void Unfreeze()
        {
            if (!IsEnabled || !IsRevealMode || SelectedObject == -1) return;
            if (MainAreaGrid.Children.Contains(_screenObjects[SelectedObject])) return;
            RestoreObjectIfAny();
            var index = SelectedObject;
            SelectedObject = -1;
            ShowScreenObject(index);
        }

        /// <summary>
        /// Shows a XAML clone of the object, stretched to fill MainAreaGrid, and makes it the
        /// selection. The clone is cast to IBoardToolboxControl without a check, so every object
        /// shown here must implement that interface.
        /// </summary>
        private void ShowScreenObject(int index)
        {
            if (index == SelectedObject) return;
            RestoreObjectIfAny();
            var copy = BoardUtilities.Cloner.XamlClone<FrameworkElement>(_screenObjects[index]);

            // For layout controls, the source's Result is copied onto the clone, which is then
            // laid out again before display.
            if (copy is BoardUtilities.IBoardToolboxControlWithLayout)
            {
                ((BoardUtilities.IBoardToolboxControlWithLayout)copy).Result = ((BoardUtilities.IBoardToolboxControlWithLayout)_screenObjects[index]).Result;
                ((BoardUtilities.IBoardToolboxControlWithLayout)copy).LayoutResult();
            }
            ((BoardUtilities.IBoardToolboxControl)copy).SetControlForMaximization();
            MainAreaGrid.Children.Add(copy);
            copy.Margin = new Thickness(0);
            copy.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            copy.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            // NaN is WPF's Auto size, which lets the stretch alignments size the copy to the grid.
            copy.Width = double.NaN;
            copy.Height = double.NaN;
            copy.Visibility = Visibility.Visible;
            copy.UpdateLayout();

            // Hides the previously selected object's original; this runs before SelectedObject
            // takes the new index.
            if (SelectedObject != -1)
            {
                _screenObjects[SelectedObject].Visibility = Visibility.Hidden;
            }
            SelectedObject = index;
            MainAreaGrid.UpdateLayout();
        }

        private void RestoreObjectIfAny()
        {
            // With nothing selected, MainAreaGrid is left alone so MainAreaText stays in place.
            if (SelectedObject == -1) return;
            MainAreaGrid.Children.Clear();
        }
        #endregion

        /// <summary>
        /// Requires InitializeScreenArea to have sized _originalPositions for the same list.
        /// </summary>
        private void SaveOriginalSizes()
        {
            for (int i = 0; i < _screenObjects.Count; i++)
            {
                _originalPositions[i] = ObjectPosition.CreateFromElement(_screenObjects[i]);
            }
        }

        /// <summary>
        /// Sets Min and Max to 80% and 100% of ThumbBorder's height and clamps twice the width per
        /// object between them. With a 600 by 80 border, 10 objects give 120, clamped to 80, and 30
        /// objects give 40, raised to 64. With no objects, or if a null reference is thrown, the
        /// minimum is used.
        /// </summary>
        private void CalculateThumbBarHeight()
        {
            try
            {
                MinThumbBarHeight = ThumbBorder.ActualHeight * .8;
                MaxThumbBarHeight = ThumbBorder.ActualHeight;
                if (_screenObjects == null || _screenObjects.Count == 0)
                {
                    ThumbBarHeight = MinThumbBarHeight;
                    return;
                }
                var neededSpaceForEachItem = ThumbBorder.ActualWidth / (_screenObjects.Count) * 2;
                if (neededSpaceForEachItem < MinThumbBarHeight)
                {
                    ThumbBarHeight = MinThumbBarHeight;
                }
                else if (neededSpaceForEachItem > MaxThumbBarHeight)
                {
                    ThumbBarHeight = MaxThumbBarHeight;
                }
                else
                {
                    ThumbBarHeight = neededSpaceForEachItem;
                }
            }
            catch (NullReferenceException)
            {
                ThumbBarHeight = MinThumbBarHeight;
            }
        }

        void MakeReflection()
        {
        }

        void DestroyReflection()
        {
        }

        private void Revealer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalculateThumbBarHeight();
        }

    }

    /// <summary>
    /// Holds the layout values that FreezeAndApplyChanges writes back on an object after returning
    /// it to the canvas.
    /// </summary>
    public class ObjectPosition
    {
        public ObjectPosition(
            Size size,
            Thickness margin,
            HorizontalAlignment horizontalAlign,
            VerticalAlignment verticalAlign)
        {
            _size = size;
            _margin = margin;
            _horizontalAlign = horizontalAlign;
            _verticalAlign = verticalAlign;
        }

        public ObjectPosition()
        {

        }

        Size _size;
        Thickness _margin;
        HorizontalAlignment _horizontalAlign;
        VerticalAlignment _verticalAlign;

        /// <summary>
        /// Reads Width and Height, not the actual sizes, so an auto-sized element records NaN and
        /// gets Auto back from ApplyToElement.
        /// </summary>
        public static ObjectPosition CreateFromElement(FrameworkElement frameworkElement)
        {
            return new ObjectPosition()
            {
                _size = new Size(frameworkElement.Width, frameworkElement.Height),
                _margin = frameworkElement.Margin,
                _horizontalAlign = frameworkElement.HorizontalAlignment,
                _verticalAlign = frameworkElement.VerticalAlignment
            };
        }

        public void ApplyToElement(FrameworkElement frameworkElement)
        {
            frameworkElement.Width = _size.Width;
            frameworkElement.Height = _size.Height;
            frameworkElement.Margin = _margin;
            frameworkElement.HorizontalAlignment = _horizontalAlign;
            frameworkElement.VerticalAlignment = _verticalAlign;
        }
    }
}
