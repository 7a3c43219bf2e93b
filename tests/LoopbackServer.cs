using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ElneRel.SmartDispo.DBLogic;
using ElneRel.SmartDispo.StandInServer;
using Xunit;

namespace SmartDispo.Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port with a fresh data folder, which Dispose
    /// removes.
    /// </summary>
    sealed class LoopbackServer : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "smartdispo-" + Guid.NewGuid().ToString("N"));
        public readonly string Url;

        public LoopbackServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Start();
        }

        public Server Server { get; private set; }

        /// <summary>
        /// Starts it (again, after Server.Dispose) on the same port and folder.
        /// </summary>
        public void Start()
        {
            Server = new Server(int.Parse(Url.Split(':')[1]), Folder);
            Server.Start();
        }

        public SmartDispoClientProxy SignIn()
        {
            var proxy = new SmartDispoClientProxy(Url);
            Assert.True(proxy.Login(Server.StartUser, "admin"), proxy.LastError_Message);
            return proxy;
        }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
