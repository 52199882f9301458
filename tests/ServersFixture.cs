using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Meldaren.Tests
{
    // The stand-in servers (stubs/Servers) for the host tests: a child process `dotnet Servers.dll` on free ports,
    // with this process's settings pointed at it: MELDAREN_HOSTS (the game's origins → the backend),
    // PHOTON_SERVER (the relay) and MELDAREN_DATA (a temp folder for the device folders).
    public sealed class ServersFixture : IDisposable
    {
        readonly Process servers;
        public string DataFolder { get; }
        public string Backend { get; }

        public ServersFixture()
        {
            // Walks up from the test binaries to the folder holding Meldaren.sln.
            var repo = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "Meldaren.sln"))) repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar));

            // Built with the solution, in the tests' configuration (…/tests/bin/<Configuration>/net10.0/).
            var configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            // Uses the same configuration name as the tests' build. The server project is built
            // only when its dll is absent.
            var dll = Path.Combine(repo, "stubs", "Servers", "bin", configuration, "net10.0", "Servers.dll");
            if (!File.Exists(dll))
                Run("dotnet", $"build \"{Path.Combine(repo, "stubs", "Servers")}\" -c {configuration}");

            // FreePort releases the port before returning it, so the child can bind it later.
            Backend = $"http://127.0.0.1:{FreePort()}";
            var photon = $"127.0.0.1:{FreePort()}";
            // stdout is watched for the readiness line, and stderr is echoed with a prefix.
            var start = new ProcessStartInfo("dotnet", $"\"{dll}\"") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["SERVERS_HTTP"] = Backend;
            start.Environment["PHOTON_SERVER"] = photon;
            servers = Process.Start(start);
            // Handlers are attached before the Begin…ReadLine calls, so no early line is lost.
            servers.ErrorDataReceived += (_, e) => { if (e.Data != null) Console.Error.WriteLine("[servers] " + e.Data); };
            servers.BeginErrorReadLine();

            var ready = new TaskCompletionSource();
            // TrySetResult is used because the line may come more than once, and a second
            // SetResult would throw.
            servers.OutputDataReceived += (_, e) => { if (e.Data != null && e.Data.StartsWith("[Servers] backend")) ready.TrySetResult(); };
            servers.BeginOutputReadLine();
            if (!ready.Task.Wait(TimeSpan.FromSeconds(60)))
                throw new InvalidOperationException("stubs/Servers did not start");

            // These are set only after the servers are ready, in this process, where the device
            // code reads them. The child got its ports through its own start info.
            DataFolder = Path.Combine(Path.GetTempPath(), "meldaren-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("MELDAREN_DATA", DataFolder);
            Environment.SetEnvironmentVariable("PHOTON_SERVER", photon);
            // Each origin maps to the backend as "origin=url", and the pairs are comma-separated.
            Environment.SetEnvironmentVariable("MELDAREN_HOSTS", string.Join(",",
                new[] { "https://prod.trivia-backend.example", "https://dev.trivia-backend.example", "https://storage.boardquiz.example" }
                    .Select(origin => origin + "=" + Backend)));
        }

        static int FreePort()
        {
            // Port 0 lets the OS choose an unused port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static void Run(string file, string arguments)
        {
            using var build = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true });
            // Output is drained before WaitForExit, so a full pipe cannot block the build.
            build.StandardOutput.ReadToEnd();
            build.WaitForExit();
        }

        public void Dispose()
        {
            // Kill is called only on a running process, since on an exited one it throws.
            if (!servers.HasExited) servers.Kill();
            servers.Dispose();
            // A folder still in use is left behind rather than failing teardown.
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }

    // The host tests share one player loop and one set of servers: one collection, not run in parallel.
    [CollectionDefinition("Host", DisableParallelization = true)]
    public class HostCollection : ICollectionFixture<ServersFixture>
    {
    }
}
