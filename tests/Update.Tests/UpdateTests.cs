/*
 * Integration tests that build a throwaway install in a random temp folder, copy the updater and a
 * stub sssvr.exe into its bin folder, and point the updater's config at a free loopback port. Each
 * test may start a Python stub update server on that port, runs ssupdate.exe with a switch, and
 * then checks files in the install. Dialogs are driven through xdotool by window title and fixed
 * mouse coordinates. The constructor sets every path and the port that the helpers use, and
 * Dispose tears the install down.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Update.Tests
{
    // Runs the built ssupdate.exe as a user does, from the bin folder of a scratch install, against the update-server stand-in on 127.0.0.1.
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// The tests wait for sssvrLog to exist as their sign that the updater started the server.
        /// </summary>
        readonly string stubs, root, bin, sssvrLog;
        readonly int port;
        /// <summary>
        /// This stays null until StartServer runs, which is why Dispose uses the null-conditional
        /// check.
        /// </summary>
        Process server;

        public UpdateTests()
        {
            stubs = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(stubs, "stubs"))) stubs = Path.GetDirectoryName(stubs);
            stubs = Path.Combine(stubs, "stubs");
            // xUnit creates a new instance for each test, so every test gets its own install under
            // a fresh random name.
            root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            bin = Directory.CreateDirectory(Path.Combine(root, "bin")).FullName;
            sssvrLog = Path.Combine(bin, "sssvr.log");
            foreach (var file in new[] { "ssupdate.exe", "DotNetZip.dll" })
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(bin, file));
            File.Copy(Path.Combine(stubs, "sssvr.exe"), Path.Combine(bin, "sssvr.exe"));
            // Port 0 makes the OS pick a free port. The listener is stopped again so the stub
            // server can bind that port later.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            File.WriteAllText(Path.Combine(bin, "ssupdate.exe.config"), "<configuration><appSettings><add key=\"Host\" value=\"127.0.0.1:" + port + "\"/></appSettings></configuration>");
        }

        public void Dispose()
        {
            if (server?.HasExited == false) server.Kill();
            // pkill -f matches whole command lines, so it ends any process launched from inside
            // the scratch root before the folder is deleted.
            Process.Start("pkill", "-f " + root).WaitForExit();
            Directory.Delete(root, true);
        }

        void StartServer(string pace = "0")
        {
            // The pace argument is passed to the stub. The cancel test passes "0.5" so the
            // download lasts long enough to press Cancel mid-transfer.
            server = Process.Start(new ProcessStartInfo("python3", Path.Combine(stubs, "update-server", "server.py") + " " + port + " " + pace) { UseShellExecute = false, RedirectStandardError = true });
            // Polls with TCP connects until the stub accepts one, so the updater never runs before
            // the server is listening.
            Until(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } });
        }

        /// <summary>
        /// Blocks until ssupdate.exe exits, with no timeout.
        /// </summary>
        void Run(string args) => Process.Start(Path.Combine(bin, "ssupdate.exe"), args).WaitForExit();

        static void Until(Func<bool> done)
        {
            // Polls every 200 ms for up to 60 seconds. The final assert calls done once more, so a
            // timeout fails the test instead of hanging it.
            for (var start = DateTime.Now; !done() && DateTime.Now - start < TimeSpan.FromSeconds(60);) Thread.Sleep(200);
            Assert.True(done());
        }

        static string Xdotool(string args)
        {
            var process = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            // The output is empty when nothing matches, which Window polls on and the cancel test
            // asserts.
            var output = process.StandardOutput.ReadToEnd().Trim();
            process.WaitForExit();
            return output;
        }

        static string Window(string title)
        {
            string id = "";
            Until(() => (id = Xdotool("search --onlyvisible --name \"" + title + "\"")) != "");
            // A search can return several window ids, one per line, and only the first is used.
            return id.Split('\n')[0];
        }

        // The OK or Cancel button, pressed at its centre in the form's layout.
        static void PressButton() => Xdotool("mousemove --window " + Window("bralatix Update") + " 196 88 click 1");

        /// <summary>
        /// An install counts as updated when the release's release.txt is in bin, web.config has
        /// gained the release's compilation section, and the web.config.old backup is gone.
        /// </summary>
        bool Updated() => File.Exists(Path.Combine(bin, "release.txt")) && File.ReadAllText(Path.Combine(root, "web.config")).Contains("compilation") && !File.Exists(Path.Combine(root, "web.config.old"));

        [Fact]
        public void CheckFlagsAnUpdateOnlyWhenTheServedVersionIsNewer()
        {
            StartServer();
            Directory.CreateDirectory(Path.Combine(bin, "leftover.tmp"));
            // Backdating every bin file makes the install look older than the served release.
            foreach (var file in Directory.GetFiles(bin)) File.SetLastWriteTimeUtc(file, new DateTime(2020, 1, 1));
            // Custom.dll and the rewritten config keep the current time, yet the first check still
            // flags an update, so their times don't count.
            File.WriteAllText(Path.Combine(bin, "Custom.dll"), "");
            File.WriteAllText(Path.Combine(bin, "ssupdate.exe.config"), File.ReadAllText(Path.Combine(bin, "ssupdate.exe.config")));
            Run("/check");
            Assert.True(File.Exists(Path.Combine(bin, "update")));
            // /check also removes leftover subfolders from bin.
            Assert.False(Directory.Exists(Path.Combine(bin, "leftover.tmp")));

            // Once only DotNetZip.dll is current, the second check finds no update.
            File.SetLastWriteTimeUtc(Path.Combine(bin, "DotNetZip.dll"), DateTime.UtcNow);
            Run("/check");
            Assert.False(File.Exists(Path.Combine(bin, "update")));
        }

        [Fact]
        public void CleanupWithoutRunserverRemovesTheCopiesAndStartsNothing()
        {
            var copy = Directory.CreateDirectory(Path.Combine(bin, "copy.tmp")).FullName;
            foreach (var file in new[] { "ssupdate.exe", "ssupdate.exe.config", "DotNetZip.dll" }) File.Copy(Path.Combine(bin, file), Path.Combine(copy, file));
            File.WriteAllText(Path.Combine(bin, "update"), "");
            // The copy folder and the update marker both have to go, and the missing sssvr.log
            // shows nothing was started.
            Run("/cleanup");
            Assert.Empty(Directory.GetDirectories(bin));
            Assert.False(File.Exists(Path.Combine(bin, "update")));
            Assert.False(File.Exists(sssvrLog));
        }

        [Fact]
        public void UpdateInstallsTheReleaseKeepsAppSettingsAndStartsTheServer()
        {
            File.WriteAllText(Path.Combine(root, "web.config"), "<configuration><appSettings><add key=\"Keep\" value=\"old\"/></appSettings></configuration>");
            StartServer();
            Run("/runserver");
            Until(Updated);
            PressButton();
            Until(() => File.Exists(sssvrLog));
            Assert.Equal(File.ReadAllText(Path.Combine(stubs, "update-server", "release", "bin", "release.txt")), File.ReadAllText(Path.Combine(bin, "release.txt")));
            // The test expects the old appSetting to survive in re-serialized form, with a space
            // before "/>", and expects none of the release's settings to appear.
            Assert.Contains("<add key=\"Keep\" value=\"old\" />", File.ReadAllText(Path.Combine(root, "web.config")));
            Assert.DoesNotContain("Release", File.ReadAllText(Path.Combine(root, "web.config")));
            Assert.Empty(Directory.GetDirectories(bin));
        }

        [Fact]
        public void FailureBoxRetriesUntilTheServerAnswersAndCancelEnds()
        {
            File.WriteAllText(Path.Combine(root, "web.config"), "<configuration><appSettings/></configuration>");
            // No server is running yet, so this attempt fails and shows the Update Failed box.
            // Return in that box retries after the server starts.
            Run("/runserver");
            var box = Window("Update Failed");
            StartServer();
            Xdotool("key --window " + box + " Return");
            Until(Updated);
            PressButton();
            Until(() => File.Exists(sssvrLog));

            // With the server gone, Escape cancels the retry. The test then expects sssvr.exe to
            // be started anyway, with no release installed.
            server.Kill();
            File.Delete(sssvrLog);
            File.Delete(Path.Combine(bin, "release.txt"));
            Run("/runserver");
            Xdotool("key --window " + Window("Update Failed") + " Escape");
            Until(() => File.Exists(sssvrLog) && Directory.GetDirectories(bin).Length == 0);
            Assert.False(File.Exists(Path.Combine(bin, "release.txt")));
        }

        [Fact]
        public void CancelDuringTheDownloadEndsWithoutInstalling()
        {
            StartServer("0.5");
            Run("/runserver");
            PressButton();
            Until(() => File.Exists(sssvrLog) && Directory.GetDirectories(bin).Length == 0);
            Assert.False(File.Exists(Path.Combine(bin, "release.txt")));
            // A cancelled download must not leave a failure box behind.
            Assert.Equal("", Xdotool("search --name \"Update Failed\""));
        }
    }
}
