/*
 * Event data that carries one UserSelection to handlers; the selection given to the constructor
 * can later be replaced through the NewUserSelection setter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using BoardSharedStructures;
using BoardUtilities;

namespace BoardSelectionConfigurator
{
    public class ItemsSelectedEventArgs : System.EventArgs
    {
        private UserSelection userSelection;
        public UserSelection NewUserSelection { get { return userSelection; } set { userSelection = value; } }

        public ItemsSelectedEventArgs(UserSelection sel)
        {
            userSelection = sel;
        }
    }
}
