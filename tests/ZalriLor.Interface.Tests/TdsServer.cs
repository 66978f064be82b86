using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ZalriLor.Interface.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/tds_server.py) on a free loopback port for the database tests.
    /// </summary>
    public class TdsServer : IDisposable
    {
        private readonly Process _Process;
        private readonly string _DbFile = Path.GetTempFileName();

        public string ConnectionString { get; }

        public TdsServer()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            string script = Path.Combine(AppContext.BaseDirectory, "tds_server.py");
            _Process = Process.Start("python3", new[] { script, port.ToString(), _DbFile });
            ConnectionString = "Data Source=127.0.0.1," + port + ";User ID=sa;Password=sa";

            for (int i = 0; ; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return;
                }
                catch (SocketException) when (i < 100)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public void Dispose()
        {
            _Process.Kill();
            _Process.WaitForExit();
            File.Delete(_DbFile);
        }
    }
}
