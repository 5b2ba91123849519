/*
 * Implements IBoardToolboxControlWithLayout as an inert control that holds no layout. Its layout
 * getters give fixed answers (null, false or true). Most setters and operations throw
 * NotSupportedException, so callers cannot drive it like a real layout control. The two render
 * events keep their own handler lists through a lock-free compare-and-swap loop. Visibility and
 * LayoutUpdated are forwarded to the base control, and two methods are empty no-ops.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using BoardUtilities;
using BoardSharedStructures;

namespace TelriVio
{
    /// <summary>
    /// Should be used as the default control (contained in a PlaceHolderToolboxItem).
    /// Used only as a simple File->New item.
    /// </summary>
    public class PlaceHolderControl : BoardBaseClasses.BoardBaseControl, IBoardToolboxControlWithLayout
    {
        /// <summary>
        /// Backing delegate for BoardLayoutRendered; it is changed only through the custom add and
        /// remove accessors below.
        /// </summary>
        private LayoutRenderedHandler m_BoardLayoutRenderedEvent;
        private LayoutRenderedHandler m_BoardLayoutRenderedOrFailedEvent;

        public event LayoutRenderedHandler BoardLayoutRendered
        {
            add
            {
                LayoutRenderedHandler oldHandler;
                // Snapshot of the current list. Delegates are immutable, so a new combined
                // delegate is built and published rather than this one being edited.
                LayoutRenderedHandler assumedHandler = m_BoardLayoutRenderedEvent;
                do
                {
                    oldHandler = assumedHandler;
                    LayoutRenderedHandler newHandler = (LayoutRenderedHandler)System.Delegate.Combine(oldHandler, value);
                    // CompareExchange stores newHandler only if the field still holds oldHandler,
                    // and it returns what it found. Example: this thread reads A, another thread
                    // swaps in A+B, and the exchange returns A+B. That differs from A, so the loop
                    // retries and combines A+B with value.
                    assumedHandler = System.Threading.Interlocked.CompareExchange(ref m_BoardLayoutRenderedEvent, newHandler, oldHandler);
                } while (assumedHandler != oldHandler);
            }
            remove
            {
                LayoutRenderedHandler oldHandler;
                LayoutRenderedHandler assumedHandler = m_BoardLayoutRenderedEvent;
                do
                {
                    oldHandler = assumedHandler;
                    // Delegate.Remove drops the last occurrence of value. Removing a handler that
                    // was never added yields the same list, and removing the only handler yields
                    // null.
                    LayoutRenderedHandler newHandler = (LayoutRenderedHandler)System.Delegate.Remove(oldHandler, value);
                    assumedHandler = System.Threading.Interlocked.CompareExchange(ref m_BoardLayoutRenderedEvent, newHandler, oldHandler);
                } while (assumedHandler != oldHandler);
            }
        }

        /// <summary>
        /// Same compare-and-swap pattern on a separate backing field, so the two events never share
        /// a subscriber list.
        /// </summary>
        public event LayoutRenderedHandler BoardLayoutRenderedOrFailed
        {
            add
            {
                LayoutRenderedHandler oldHandler;
                LayoutRenderedHandler assumedHandler = m_BoardLayoutRenderedOrFailedEvent;
                do
                {
                    oldHandler = assumedHandler;
                    LayoutRenderedHandler newHandler = (LayoutRenderedHandler)System.Delegate.Combine(oldHandler, value);
                    assumedHandler = System.Threading.Interlocked.CompareExchange(ref m_BoardLayoutRenderedOrFailedEvent, newHandler, oldHandler);
                } while (assumedHandler != oldHandler);
            }
            remove
            {
                LayoutRenderedHandler oldHandler;
                LayoutRenderedHandler assumedHandler = m_BoardLayoutRenderedOrFailedEvent;
                do
                {
                    oldHandler = assumedHandler;
                    LayoutRenderedHandler newHandler = (LayoutRenderedHandler)System.Delegate.Remove(oldHandler, value);
                    assumedHandler = System.Threading.Interlocked.CompareExchange(ref m_BoardLayoutRenderedOrFailedEvent, newHandler, oldHandler);
                } while (assumedHandler != oldHandler);
            }
        }

        public Layout Layout
        {
            get
            {
                // Fixed answer: this control never has a layout, and assigning one throws.
                return null;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public LayoutResponse Result
        {
            get
            {
                return null;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public BoardBaseClasses.MasterSelection MasterSelection
        {
            get
            {
                return null;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public bool HasLayoutExecutionBeenBlocked
        {
            get
            {
                return false;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public void CreateLayout()
        {
            throw new NotSupportedException();
        }

        public bool CanExecute()
        {
            throw new NotSupportedException();
        }

        public bool IsLayoutRendered
        {
            get
            {
                // Always reports rendered, unlike the null and false answers of the other getters;
                // assigning it throws.
                return true;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public void LayoutResult()
        {
            throw new NotSupportedException();
        }

        public void ShowResult()
        {
            throw new NotSupportedException();
        }

        public bool CanUseMultiValueAlert
        {
            // Even the getter throws, so merely reading this property fails.
            get { throw new NotSupportedException(); }
        }

        public void RefreshIsEditingLayout()
        {
            throw new NotSupportedException();
        }

        public void PrepareForPinboard()
        {
            throw new NotSupportedException();
        }

        public void AfterPinboard()
        {
            throw new NotSupportedException();
        }

        public Layout GetDefaultLayout()
        {
            throw new NotSupportedException();
        }

        public void SetControlForMaximization()
        {
            throw new NotSupportedException();
        }

        public void PrepareForPrinting()
        {
            throw new NotSupportedException();
        }

        public void PrintingCompleted()
        {
            throw new NotSupportedException();
        }

        public bool IsControlReadyForThumbnail
        {
            get { throw new NotSupportedException(); }
        }

        public void SendToBack()
        {
            throw new NotSupportedException();
        }

        public void BringToFront()
        {
            throw new NotSupportedException();
        }

        public void SendToBack(IEnumerable<UIElement> list)
        {
            throw new NotSupportedException();
        }

        public void BringToFront(IEnumerable<UIElement> list)
        {
            throw new NotSupportedException();
        }

        public BoardUtilities.IATOContainer GetMyATOContainer()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws, whereas PreviewLayoutInvalidated below takes the same arguments and does
        /// nothing.
        /// </summary>
        public void LayoutInvalidated(Guid doNotInvalidateThisLayout, string invalidateOnlyThisDb)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The only auto-property here; it stores whatever is assigned and affects nothing else in
        /// this control.
        /// </summary>
        public bool IsRestrictedMode { get; set; }

        #region IBoardToolboxControlWithLayout Members

        /// <summary>
        /// Explicit implementation forwarding to the base Visibility, so setting it through the
        /// interface shows or hides this control.
        /// </summary>
        Visibility IBoardToolboxControlWithLayout.Visibility
        {
            get
            {
                return base.Visibility;
            }
            set
            {
                base.Visibility = value;
            }
        }

        /// <summary>
        /// Forwards subscriptions to the base LayoutUpdated event, so interface subscribers receive
        /// the framework's layout notifications for this control.
        /// </summary>
        event EventHandler IBoardToolboxControlWithLayout.LayoutUpdated
        {
            add { base.LayoutUpdated += value; }
            remove { base.LayoutUpdated -= value; }
        }

        /// <summary>
        /// Does nothing, so invalidation previews sent to this control are ignored without error.
        /// </summary>
        public void PreviewLayoutInvalidated(Guid doNotInvalidateThisLayout, string invalidateOnlyThisDb)
        {
        }

        /// <summary>
        /// Does nothing; apart from the forwarding accessors above, there are no events to set up.
        /// </summary>
        public void ControlEventsInitialization()
        {
        }

        #endregion IBoardToolboxControlWithLayout Members
    }
}
