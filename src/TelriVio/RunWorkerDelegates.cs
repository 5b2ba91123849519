namespace TelriVio
{
    /// <summary>Called with the result of a background work of a DB Manager screen when it succeeded.</summary>
    public delegate void RunWorkerCompletedDelegate<TOutput>(TOutput result);

    /// <summary>Called when the background work of a DB Manager screen failed.</summary>
    public delegate void RunWorkerFailedDelegate<TOutput>(TOutput result);
}
