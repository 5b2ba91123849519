namespace TelriVio
{
    using System;
    using BoardUtilities.Globalization;

    /// <summary>
    /// Dialog apply event args.
    /// </summary>
    public class DialogAppliedEventsArgs : EventArgs
    {
        /// <summary>
        /// The WPF font.
        /// </summary>
        private WPFFont item;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="DialogAppliedEventsArgs" /> class.
        /// </summary>
        /// <param name="aitem">
        /// The wpf font.
        /// </param>
        /// <exception cref="Exception">
        /// Null arguments not allowed
        /// </exception>
        public DialogAppliedEventsArgs(WPFFont aitem)
        {
            // Throws a plain Exception, not ArgumentNullException, so callers must catch Exception
            // to handle it.
            if (aitem == null)
            {
                throw new Exception(Localize.Me("(debug) Argument cannot be null."));
            }

            // FontItem is therefore never null once the object is constructed.
            this.item = aitem;
        }

        /// <summary>
        /// Gets the font item.
        /// </summary>
        public WPFFont FontItem
        {
            get
            {
                return this.item;
            }
        }
    }
}
