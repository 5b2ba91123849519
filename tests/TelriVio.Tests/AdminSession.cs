using System;
using BoardUtilities;
using Server = BoardServerInterface.BoardServerInterface;

namespace TelriVio.Tests
{
    /// <summary>Each test starts from the server's data file, connected as the administrator.</summary>
    public abstract class AdminSession : IDisposable
    {
        protected AdminSession()
        {
            Server.Data = null;
            var host = new HostDescription { Title = "localhost", Host = "localhost", Username = "Admin" };
            host.SetPassword("admin123");
            Server.Connect(false, host);
        }

        public virtual void Dispose()
        {
            Server.Disconnect();
        }
    }
}
