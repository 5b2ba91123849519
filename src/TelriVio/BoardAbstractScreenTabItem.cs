/*
 * Base workspace tab that shows one Screen belonging to a Capsule. Derived tabs call
 * SetEnvironment to make the screen current, bind the tab header to its name and tag the tab with
 * its Guid, and then build their own Content grid. Close runs the screen's on-close procedure when
 * required and tells the server if any data-entry block allows changes. It then hands the screen
 * back to the capsule manager and tears down the designer, the content and the screen. CanClose
 * and Save pass the decision to the capsule manager.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using BoardClientLibrary;
using Procedures;
using System.Windows.Data;
using BoardSharedStructures;
using System.IO;
using BoardUtilities.Developer;
using BoardUtilities.Globalization;
using BoardUtilities;
using BoardServerInterface;
using BoardBaseClasses;


namespace TelriVio
{
    public class BoardAbstractScreenTabItem : BoardWorkspaceTabItem, IDisposable
    {
        private Screen m_screen;
        public Screen Screen
        {
            get { return m_screen; }
            set { m_screen = value; }
        }
        private Capsule m_capsule;
        public Capsule Capsule
        {
            get { return m_capsule; }
            protected set { m_capsule = value; }
        }

        public IBoardPageDesigner GetPageDesigner()
        {
            return Screen.PageDesigner;
        }

        /// <summary>
        /// Overlay layers bind their LayoutTransform to this so they scale together with the page
        /// designer when it is zoomed; each call returns a new Binding instance.
        /// </summary>
        protected static Binding GetBindingForZooming(Screen screen)
        {
            return new Binding()
            {
                Source = screen.PageDesigner,
                Path = new PropertyPath(BoardPageDesigner.LayoutTransformProperty),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
        }

        protected void SetEnvironment(Screen screen)
        {
            // Makes the screen the application's current screen; Close sets this back to null.
            BoardContext.Current.CurrentScreen = screen;
            Screen = screen;
            // Binding my new Screen's Name to my ScreenTabItem's Header
            var b = new Binding("ScreenName")
            {
                Source = screen,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };
            SetBinding(HeaderProperty, b);
            Tag = screen.Guid;// You need this or else you'll lose track of which tabitems are tied to which screen!  You can have multiple tabitems pointing to the same screen!
        }

        public override void Close()
        {
            var s = Screen;
            if (s.OnCloseProcedure != null)
            {
                // The procedure runs when it is not limited to changes, or when it is and the
                // screen reports changes; ExecuteOnlyOnChanged true with IsChanged false skips it.
                if (!s.OnCloseProcedure.ExecuteOnlyOnChanged || (s.OnCloseProcedure.ExecuteOnlyOnChanged && s.IsChanged))
                {
                    ClientProcedureRunner.RunProcedure(s.OnCloseProcedure, s.Filters, null, false);
                }
            }
            // The server is told at most once: the loop stops at the first data-entry control
            // whose layout has any block allowing changes, and controls without a layout are
            // skipped.
            foreach (var b in Screen.PageDesigner.AllChildren.OfType<IDataEntryControl>())
            {
                if (b.Layout != null)
                {
                    if (b.Layout.CoreLayout.Blocks.Values.Any(b2 => b2.AllowChanges))
                    {
                        BoardServerInterface.BoardServerInterface.ScreenClosed(Screen.Guid, Screen.DefaultDatabase);
                        break;
                    }
                }
            }
            // The capsule manager and designer disposal run while Screen is still set; Screen is
            // only nulled after its own Dispose.
            BoardCapsuleManager.CapsuleManager.CloseScreen(Capsule, Screen);
            // Dispose of the custom IBoardPageDesigner if it is IDisposable.
            if (Screen.PageDesigner is IDisposable)
            {
                ((IDisposable)Screen.PageDesigner).Dispose();
            }
            ((Grid)Content).Children.Clear();
            Screen.Dispose();
            Screen = null;
            BoardContext.Current.CurrentScreen = null;
        }

        public override bool CanClose()
        {
            return BoardCapsuleManager.CapsuleManager.CanCloseScreen(Capsule, Screen);
        }

        //Save custom screen
        public override bool Save()
        {
            return BoardCapsuleManager.CapsuleManager.SaveScreen(Capsule, Screen, null);
        }

        /// <summary>
        /// Calling Dispose through the class disposes and clears the screen. When this class is
        /// disposed through an IDisposable reference, the explicit implementation below runs
        /// instead and only empties the content grid.
        /// </summary>
        public override void Dispose()
        {
            Screen.Dispose();
            Screen = null;
        }

        void IDisposable.Dispose()
        {
            // Content is expected to be a Grid, as in Close; dropping it afterwards releases the
            // grid and its layers from the tab.
            if (Content != null)
            {
                ((Grid)Content).Children.Clear();
                Content = null;
            }
        }
    }
}
