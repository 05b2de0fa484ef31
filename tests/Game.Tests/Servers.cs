using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The servers' stand-in (stubs/GameServer) as a child process: the entry point on 127.0.0.1:8090, the second
    /// address of config/server_list (the Options screen reloads the entry point from that list), the front-end and
    /// the game server on free ports.
    /// </summary>
    public sealed class Servers : IDisposable
    {
        readonly Process _process;

        public Servers()
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true };
            const int http = 8090;
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GameServer.dll"));
            foreach (string arg in new[] { "--http", http.ToString(), "--fe", FreePort().ToString(), "--gs", FreePort().ToString() }) info.ArgumentList.Add(arg);
            _process = Process.Start(info);
            string line;
            while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains(" ready")) { }
            Assert.True(line != null, "the servers' stand-in did not start");
            _process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);
            entryPoint = "127.0.0.1:" + http + "/PS_EntryPoint.xml";
        }

        public string entryPoint { get; private set; }

        static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            _process.Kill();
            _process.WaitForExit();
        }
    }
}
