/*
 * A visitor that collects the name of every item it visits, then asks NextCounterOfWords for a new
 * desktop name. The name is built from those names and the localized default desktop name followed
 * by a space.
 */
using System.Collections.Generic;
using BoardSharedStructures;
using BoardUtilities.Globalization;

namespace TelriVio
{
    public class CartItemBookNameFinder : CartItemVisitor
    {
        private List<string> words = new List<string>();
        public void Visit(CartItem cartItem)
        {
            words.Add(cartItem.Name);
        }

        public string GetNewBookName()
        {
            return NextCounterOfWords.GetNextCount(words, Localize.Me(CartConstants.DEFAULT_MY_DESKTOP_NAME) + " ");
        }
    }
}
