namespace BoardBaseClasses
{
    /// <summary>The window that shows the progress of a procedure the server runs.</summary>
    public interface IProcedureRunningWindow
    {
        void Close();
    }

    public partial class BoardContext
    {
        private IProcedureRunningWindow _procedureRunningWindow;

        /// <summary>An edition flag of the client's licence (the big-data engine's data types); without a licence it is off.</summary>
        public bool IsBigBeng
        {
            get { return ClientLicense != null && ClientLicense.GetKeyProperties().ContainsKey("IsBigBeng"); }
        }

        /// <summary>The name the connected user logged in with; empty when not connected.</summary>
        public string GetCurrentUsername()
        {
            var connection = BoardServerInterface.BoardServerInterface.Connection;
            return connection == null ? string.Empty : connection.UserName;
        }

        /// <summary>Makes the window the one that shows the running procedure; false while another one does.</summary>
        public bool SetProcedureRunningWindow(IProcedureRunningWindow window)
        {
            if (_procedureRunningWindow != null)
                return false;
            _procedureRunningWindow = window;
            return true;
        }

        /// <summary>Closes the window that shows the running procedure, if any.</summary>
        public void CloseProcedureRunningWindow()
        {
            var window = _procedureRunningWindow;
            _procedureRunningWindow = null;
            if (window != null)
                window.Close();
        }
    }
}
