/*
 * Starts a server process from the stubs folder on a free loopback port and drives the client's
 * login against it, pumping the network and the active scene in a loop until a condition holds or
 * a time limit passes. ServerFixture is shared by every test in a class. Tests wait for the
 * server's messages by reading its standard output line by line, and send console commands through
 * its standard input. Loop.LogIn writes the static Settings and then installs a new LoginScene, so
 * a test's port and account must be set before that scene exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Client.MirControls;
using Client.MirNetwork;
using Client.MirScenes;
using Xunit;

// The client keeps its state in statics (settings, the active scene), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Client.Tests
{
    /// <summary>The server stand-in, started on a free loopback port for the tests of one class.</summary>
    public sealed class ServerFixture : IDisposable
    {
        private readonly Process _process;
        public readonly int Port;

        public ServerFixture()
        {
            Port = FreePort();
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
            string exe = Path.Combine(root, "stubs", "Server", "bin", "Debug", "net48", "Server.exe");
            // The executable runs under mono with the port as its only argument; shell execution
            // is off because .NET only redirects standard streams when UseShellExecute is false.
            _process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + Port)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            string line;
            // Blocks until the server prints a line starting with "Listening", so no test tries to
            // connect before it accepts; a null line means its output closed first.
            while ((line = _process.StandardOutput.ReadLine()) != null && !line.StartsWith("Listening")) { }
            Assert.NotNull(line);
        }

        public string ReadLineContaining(string text)
        {
            string line;
            // Lines read while searching are consumed and lost to later calls; the result is null
            // once the output ends.
            while ((line = _process.StandardOutput.ReadLine()) != null && !line.Contains(text)) { }
            return line;
        }

        public void Command(string line) => _process.StandardInput.WriteLine(line);

        public static int FreePort()
        {
            // Port 0 lets the operating system pick a free port; the listener is stopped so the
            // returned port is free again for the server or a failed connect.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kill is called only while the process still runs.
            if (!_process.HasExited) _process.Kill();
            _process.Dispose();
        }
    }

    /// <summary>Runs the client's loop (network, then the active scene) until the condition holds.</summary>
    public static class Loop
    {
        /// <summary>The client's clock: like CMain's, it runs from the start and never goes back to 0.</summary>
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static void Until(Func<bool> done, int seconds = 15)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                // The limit is checked before each pass, so a condition that never holds fails the
                // test after the given seconds, 15 by default.
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                // With 250 ms elapsed on the shared clock, Time becomes 1250; it keeps rising
                // across calls and tests.
                CMain.Time = 1000 + Clock.ElapsedMilliseconds;
                // Network runs before the scene, so packets received in this pass are handled by
                // the scene in the same pass.
                Network.Process();
                MirScene.ActiveScene?.Process();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Single throws unless the scene holds exactly one MirLabel.
        /// </summary>
        public static string Status(MirScene scene) => scene.Controls.OfType<MirLabel>().Single().Text;

        /// <summary>Starts the client the program's way and waits for the game scene.</summary>
        public static GameScene LogIn(int port, string account, string password = "pw")
        {
            Settings.Port = port;
            Settings.AccountID = account;
            Settings.Password = password;
            MirScene.ActiveScene = new LoginScene();
            // Returns once a received reply has switched the active scene to a GameScene.
            Until(() => MirScene.ActiveScene is GameScene);
            return GameScene.Scene;
        }
    }

    public class StartTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _server;

        public StartTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public void LogsInThroughTheNetworkAndShowsTheGameScene()
        {
            GameScene scene = Loop.LogIn(_server.Port, "alice");
            Assert.Equal("alice", GameScene.User.Name);
            Assert.Contains(scene.ChatDialog.History, m => m.Text.Contains("alice"));
            // Reads the server's output until it reports the login.
            Assert.NotNull(_server.ReadLineContaining("alice entered the game"));

            // A second account logs in against the same stand-in.
            Loop.LogIn(_server.Port, "bob");
            Assert.Equal("bob", GameScene.User.Name);
        }

        [Fact]
        public void WrongPasswordShowsTheReason()
        {
            // Logs carol in with "right" first; the second login below uses a different password.
            Loop.LogIn(_server.Port, "carol", "right");
            Settings.Password = "wrong";
            var scene = new LoginScene();
            MirScene.ActiveScene = scene;
            Loop.Until(() => Loop.Status(scene).Contains("wrong password"));
            // Drops the connection so the next test starts without one open.
            Network.Disconnect();
        }

        [Fact]
        public void StoppedServerShowsThatItCannotConnect()
        {
            // Nothing listens on a freshly freed port, so the connect attempt fails.
            Settings.Port = ServerFixture.FreePort();
            var scene = new LoginScene();
            MirScene.ActiveScene = scene;
            Loop.Until(() => Loop.Status(scene).StartsWith("Cannot connect"));
        }
    }
}
