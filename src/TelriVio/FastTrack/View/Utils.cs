/*
 * Selects a text box's whole text after a 10 ms pause taken on a worker thread; the selection runs
 * in RunWorkerCompleted, back on the calling UI thread.
 */
using System.ComponentModel;
using System.Threading;
using System.Windows.Controls;

namespace TelriVio.FastTrack.View
{
    internal static class Utils
    {
        #region Public Methods

        internal static void SelectOnFocus(TextBox txtBox)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, er) => { Thread.Sleep(10); };
            worker.RunWorkerCompleted += (s, er) =>
                {
                    txtBox.SelectAll();
                };

            worker.RunWorkerAsync();
        }

        #endregion Public Methods

    }
}
