using System;
using System.ComponentModel;

namespace BoardUtilities
{
    public delegate void SimpleEvent(object sender, EventArgs e);
}

namespace BoardSharedStructures
{
    public delegate void OperationCallback();
}

namespace BoardSilverlightSharedStructures
{
    public class DoWorkEventArgs<TInput, TOutput> : EventArgs
    {
        public DoWorkEventArgs(TInput argument)
        {
            Argument = argument;
        }

        public TInput Argument { get; private set; }

        public TOutput Result { get; set; }
    }

    public class RunWorkerCompletedEventArgs<TOutput> : EventArgs
    {
        public RunWorkerCompletedEventArgs(TOutput result, Exception error)
        {
            Result = result;
            Error = error;
        }

        public TOutput Result { get; private set; }

        /// <summary>The exception the work threw; null when it succeeded.</summary>
        public Exception Error { get; private set; }
    }

    public delegate void BoardDoWorkEventHandler<TInput, TOutput>(object sender, DoWorkEventArgs<TInput, TOutput> e);

    /// <summary>
    /// Runs DoWork on a pool thread and raises the completion on the thread that started it (the
    /// window's, when one started it). A failed work raises RunWorkerFailed when someone listens to
    /// it, else RunWorkerCompleted with the Error set.
    /// </summary>
    public class BoardBackgroundWorker<TInput, TOutput>
    {
        public delegate void RunWorkerCompletedEventHandler(object sender, RunWorkerCompletedEventArgs<TOutput> e);

        public event BoardDoWorkEventHandler<TInput, TOutput> DoWork;

        public event RunWorkerCompletedEventHandler RunWorkerCompleted;

        public event RunWorkerCompletedEventHandler RunWorkerFailed;

        public bool WorkerSupportsCancellation { get; set; }

        /// <summary>Set by AbortImmediately; a work that loops checks it between its steps.</summary>
        public bool CancellationPending { get; private set; }

        /// <summary>Asks the work to stop at its next check, without waiting for it.</summary>
        public void AbortImmediately()
        {
            CancellationPending = WorkerSupportsCancellation;
        }

        public void RunWorkerAsync()
        {
            RunWorkerAsync(default(TInput));
        }

        public void RunWorkerAsync(TInput argument)
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (o, e) =>
            {
                var args = new DoWorkEventArgs<TInput, TOutput>(argument);
                if (DoWork != null)
                    DoWork(this, args);
                e.Result = args.Result;
            };
            worker.RunWorkerCompleted += (o, e) =>
            {
                if (e.Error != null && RunWorkerFailed != null)
                    RunWorkerFailed(this, new RunWorkerCompletedEventArgs<TOutput>(default(TOutput), e.Error));
                else if (RunWorkerCompleted != null)
                    RunWorkerCompleted(this, new RunWorkerCompletedEventArgs<TOutput>(e.Error == null ? (TOutput)e.Result : default(TOutput), e.Error));
            };
            worker.RunWorkerAsync();
        }
    }
}
