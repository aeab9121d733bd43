using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using StackExchangeApi;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the Stack Exchange API stand-in on a free port, with its own data or a test's.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly ApiServer _server;

        public StandIn() : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"))
        {
        }

        public StandIn(string dataFile)
        {
            Port = FreePort();
            Root = "http://localhost:" + Port;
            _server = new ApiServer(Port, dataFile);
            _server.Start();
        }

        public int Port { get; private set; }
        public string Root { get; private set; }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Points the application data folder (under Mono) at a new empty folder.
        /// </summary>
        public static void NewAppData()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }

        public void Dispose()
        {
            _server.Stop();
        }
    }

    /// <summary>
    /// The shared stand-in, with STACKAUTH_URL pointed at it.
    /// </summary>
    public sealed class ApiFixture : IDisposable
    {
        public readonly StandIn Api = new StandIn();

        public ApiFixture()
        {
            Environment.SetEnvironmentVariable("STACKAUTH_URL", Api.Root);
        }

        public void Dispose()
        {
            Api.Dispose();
        }
    }

    [CollectionDefinition("api")]
    public class ApiCollection : ICollectionFixture<ApiFixture>
    {
    }
}
