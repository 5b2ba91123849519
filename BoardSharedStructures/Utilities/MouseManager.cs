/*
 * Sets or clears Mouse.OverrideCursor for the whole application from any thread; SetToNull gives
 * the cursor back to the controls.
 */
using System.Windows;
using System.Windows.Input;

namespace BoardUtilities
{
    /// <summary>Sets the application's mouse cursor while the client is busy.</summary>
    public static class MouseManager
    {
        private static void Set(Cursor cursor)
        {
            var app = Application.Current;
            if (app == null) return;
            // Off the UI thread the change is queued with BeginInvoke, so it happens later and the
            // caller does not wait.
            if (app.Dispatcher.CheckAccess())
                Mouse.OverrideCursor = cursor;
            else
                app.Dispatcher.BeginInvoke(new System.Action(() => Mouse.OverrideCursor = cursor));
        }

        public static void SetWait() { Set(Cursors.Wait); }

        public static void SetHand() { Set(Cursors.Hand); }

        public static void SetToNull() { Set(null); }
    }
}
