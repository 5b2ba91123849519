using BoardSharedStructures;

namespace Procedures
{
    /// <summary>Runs the procedures of the screens on the client.</summary>
    public static partial class ClientProcedureRunner
    {
        /// <summary>Runs the procedure with the screen's selection.</summary>
        public static void RunProcedure(OnCloseCoreProcedure procedure, ClientFilters filters, object context, bool async)
        {
            procedure.Run(filters);
        }
    }
}
