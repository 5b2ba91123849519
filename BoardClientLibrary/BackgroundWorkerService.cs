using System;
using System.ComponentModel;
using System.Threading;
using BoardSharedStructures;

namespace BoardClientLibrary
{
    /// <summary>Runs work on a BackgroundWorker: the result comes back on the thread that started it when that thread has a dispatcher (the UI).</summary>
    public class BackgroundWorkerService : IBackgroundWorkerService
    {
        public void Execute<TArgument, TResult>(TArgument argument, Func<TArgument, TResult> work, Action<TResult> completed, Action<Exception> failed)
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (s, e) => e.Result = work((TArgument)e.Argument);
            worker.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    if (failed != null)
                        failed(e.Error);
                }
                else if (completed != null)
                    completed((TResult)e.Result);
            };
            worker.RunWorkerAsync(argument);
        }

        public void Sleep(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}
