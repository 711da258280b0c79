/*
 * Runs the stub server as a separate dotnet process for the "server" test collection. It picks a
 * free loopback port, builds the server DLL's path from the test output folder, starts the server
 * with two accounts and one Windows user, and waits for its first output line. The fixture is
 * disposed after the collection's tests, and disposal kills the process. Wait turns a
 * callback-based asynchronous call into a blocking one with a 30-second limit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace BELLAREN.Api.Tests
{
    /// <summary>
    /// Starts the stand-in server of stubs/BellarenServer on a free loopback port for the tests
    /// of the "server" collection, and ends it afterwards.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public readonly string Url;
        private readonly Process server;

        public ServerFixture()
        {
            // Port 0 makes the system choose a free port, and the probe is stopped so the server
            // can bind that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/portal/";
            // tests/BELLAREN.Api.Tests/bin/CONFIG/net10.0 -> stubs/BellarenServer/bin/CONFIG/net10.0
            string output = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
            // This is the configuration folder's name. The five ".." steps climb from net10.0 up
            // to the repository root.
            string config = Path.GetFileName(Path.GetDirectoryName(output));
            string dll = Path.GetFullPath(Path.Combine(output, "..", "..", "..", "..", "..", "stubs", "BellarenServer", "bin", config, "net10.0", "BellarenServer.dll"));
            // Without DOTNET_HOST_PATH, "dotnet" is looked up on PATH. Output is redirected so
            // that its first line can serve as the readiness signal.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true };
            foreach (string arg in new[] { dll, "--url", Url, "--user", "alice:secret", "--user", "bob:secret", "--windows-user", "alice" })
            {
                start.ArgumentList.Add(arg);
            }
            server = Process.Start(start);
            // ReadLine blocks until the server writes a line; null means its output closed before
            // it printed anything.
            if (server.StandardOutput.ReadLine() == null) { throw new Exception("The stand-in server did not start: " + dll); }
        }

        public void Dispose()
        {
            server.Kill();
            server.Dispose();
        }

        /// <summary>
        /// Starts an asynchronous call and waits for the event that it raises.
        /// </summary>
        public static T Wait<T>(Action<Action<T>> start)
        {
            // The callback stores the event's value and then sets the signal, so the value is in
            // place before Wait returns.
            T result = default(T);
            var done = new ManualResetEventSlim();
            start(e => { result = e; done.Set(); });
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)), "The call's event was not raised.");
            return result;
        }
    }

    /// <summary>
    /// Test classes marked [Collection("server")] share one ServerFixture through this name.
    /// </summary>
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
