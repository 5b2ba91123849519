/*
 * Content control that widens another element on mouse enter and shrinks it to zero width on mouse
 * leave, each over 0.2 seconds. Each storyboard is built on first use and cached in
 * ContentToAnimate's own Resources under a key generated once per process, so later hovers reuse
 * it. AnimateTo sets the target width of the enter animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace TelriVio
{
    public class MouseOverFromRightAnimation:ContentControl
    {
        public static readonly DependencyProperty ContentToAnimateProperty = DependencyProperty.Register("ContentToAnimate",
            typeof(FrameworkElement), typeof(MouseOverFromRightAnimation), new PropertyMetadata(null));

        public FrameworkElement ContentToAnimate
        {
            get { return (FrameworkElement)this.GetValue(MouseOverFromRightAnimation.ContentToAnimateProperty); }
            set { this.SetValue(MouseOverFromRightAnimation.ContentToAnimateProperty, value); }
        }

        /// <summary>
        /// Both keys are fresh GUID strings shared by all instances, so they are unlikely to clash
        /// with resource keys set elsewhere.
        /// </summary>
        private static readonly string AnimationInID;
        private static readonly string AnimationOutID;

        static MouseOverFromRightAnimation()
        {
			AnimationInID = Guid.NewGuid().ToString();
			AnimationOutID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Read only when the enter storyboard is first built; changing it afterwards does not
        /// alter the cached animation's To value.
        /// </summary>
        public double AnimateTo { get; set; }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Without a target element there is nothing to animate, so hovering does nothing.
            if (ContentToAnimate == null)
                return;

            Storyboard animateInOutStoryboard = null;

            if (!ContentToAnimate.Resources.Contains(AnimationInID))
            {
                var animation = new DoubleAnimation();
                Duration duration = new Duration(TimeSpan.FromSeconds(0.2));
                animation.Duration = duration;

                animateInOutStoryboard = new Storyboard();
                animateInOutStoryboard.Duration = duration;

                animateInOutStoryboard.Children.Add(animation);

                // No From is set, so each run starts from the element's current width. For
                // example, a leave halfway through entering shrinks from the half-grown width.
                Storyboard.SetTarget(animation, this.ContentToAnimate);
                Storyboard.SetTargetProperty(animation, new PropertyPath("Width"));
                    
                animation.To = this.AnimateTo;

                ContentToAnimate.Resources.Add(AnimationInID, animateInOutStoryboard);
            }
            else
            {
                animateInOutStoryboard = ContentToAnimate.Resources[AnimationInID] as Storyboard;
            }

            animateInOutStoryboard.Begin();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (ContentToAnimate == null)
                return;
            Storyboard animateInOutStoryboard = null;

            if (!ContentToAnimate.Resources.Contains(AnimationOutID))
            {
                var animation = new DoubleAnimation();

                Duration duration = new Duration(TimeSpan.FromSeconds(0.2));
                animation.Duration = duration;

                animateInOutStoryboard = new Storyboard();
                animateInOutStoryboard.Duration = duration;

                animateInOutStoryboard.Children.Add(animation);

                Storyboard.SetTarget(animation, this.ContentToAnimate);
                Storyboard.SetTargetProperty(animation, new PropertyPath("Width"));

                // Leaving always collapses the element to zero width, whatever AnimateTo holds.
                animation.To = 0d;

                ContentToAnimate.Resources.Add(AnimationOutID, animateInOutStoryboard);
            }
            else
            {
                animateInOutStoryboard = ContentToAnimate.Resources[AnimationOutID] as Storyboard;
            }

            animateInOutStoryboard.Begin();
        }
    }
}
