/*
 * Gives every visited menu item that satisfies a predicate the same image brush as its icon.
 * SetDependency must run before any Visit, because Visit calls the stored predicate directly.
 */
namespace TelriVio
{
    using System;
    using System.Windows.Media;

    public class SetContainersIconTreeAccordionItemVisitor : ITreeAccordionItemVisitor
    {
        private ImageBrush _icon;
        private Func<TreeAccordionMenuItemViewModel, bool> _predicate;

        public void SetDependency(ImageBrush icon, Func<TreeAccordionMenuItemViewModel, bool> predicate)
        {
            this._icon = icon;
            // The brush must be non-null here. The same instance is later assigned to every
            // matching item.
            this._icon.Stretch = Stretch.Uniform;
            this._predicate = predicate;
        }

        public void Visit(TreeAccordionMenuItemViewModel menuItem)
        {
            // Items keep their current icon when the brush has no image source.
            if (this._predicate(menuItem) && this._icon != null
                && this._icon.ImageSource != null)
            {
                menuItem.Icon = this._icon;
            }
        }
    }
}
