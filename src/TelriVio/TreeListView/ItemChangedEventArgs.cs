/*
 * Event arguments that carry a single item, fixed at construction and read back through
 * ItemChanged.
 */
using System;

namespace TelriVio.TreeListView
{
    public class ItemChangedEventArgs<Item> : EventArgs
    {
        private readonly Item _item;
        public Item ItemChanged
        {
            get
            {
                return _item;
            }
        }
        public ItemChangedEventArgs(Item item)
        {
            _item = item;
        }
    }
}
