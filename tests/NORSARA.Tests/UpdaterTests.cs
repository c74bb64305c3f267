/*
 * Runs the built NORSARA.exe as a child process with the same kinds of argument lists a caller
 * would pass, then checks what it left behind: the files under app, the lines in the history file,
 * the titles of the message boxes it showed and what app/app.log holds after the application is
 * started again. The constructor builds a fresh temporary application folder and starts a loopback
 * HttpListener whose background Serve thread answers from the served table. Run drives one updater
 * process until it exits, then collects app.log. The restore test calls Update first so that a
 * backup exists, and Dispose closes the listener, which ends Serve, before deleting the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace NORSARA.Tests {
    // Each test starts the built NORSARA.exe under Mono as its calling application does, on the display of the run
    // (xvfb-run), serves the update's files from 127.0.0.1 itself and answers each message box with Return.
    public class UpdaterTests : IDisposable {
        /// <summary>
        /// Found once by walking up from the test binary's folder, and used both for stubs/app.sh
        /// and for bin/Debug/net48/NORSARA.exe.
        /// </summary>
        private static readonly string root = FindRoot();
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder and its
        /// own listener, and no files are shared between tests.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("norsara").FullName;
        private readonly string app, appexe, history, baseurl;
        private readonly HttpListener server = new HttpListener();
        /// <summary>
        /// Only these two paths get a 200 response; every other path gets 404, which is how
        /// missing.txt fails to download.
        /// </summary>
        private readonly Dictionary<string, string> served = new Dictionary<string, string> { ["/a.txt"] = "new a", ["/b.txt"] = "new b" };

        public UpdaterTests() {
            app = Path.Combine(dir, "app");
            Directory.CreateDirectory(Path.Combine(app, "plugins"));
            appexe = Path.Combine(app, "app.sh");
            File.Copy(Path.Combine(root, "stubs", "app.sh"), appexe);
            File.WriteAllText(Path.Combine(app, "a.txt"), "old a");
            history = Path.Combine(dir, "history.txt");

            // Port 0 makes the system pick a free port, which is read and then released so that
            // the HttpListener prefix can bind to it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            baseurl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            server.Prefixes.Add(baseurl);
            server.Start();
            // A background thread does not keep the test process alive if Serve is still blocked
            // in GetContext.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose() {
            // Closing makes the blocked GetContext throw, and Serve returns on that exception.
            server.Close();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void UpdateReplacesTheFilesKeepsTheOldOnesAndRelaunches() {
            Update();
            Assert.Equal("new a", Read("app/a.txt"));
            Assert.Equal("new b", Read("app/plugins/b.txt"));
            Assert.Equal("old a", Read("app/restore/a.txt"));
            Assert.Equal("1.0", Read("app/restore/restore.log").Trim());
            // Both history lines use the bare file name, whether the line in the list was a name
            // joined to the base URL or a full URL.
            Assert.Equal(new[] { "********** Attempted update to version 2.5 **********", "File a.txt was updated successfully", "File b.txt was updated successfully" }, History());
        }

        [Fact]
        public void UpdateWithAFileThatCannotBeDownloadedIsPartial() {
            // missing.txt gets a 404, yet the run still ends normally, restarts the application
            // with 2.5 and goes on to a.txt after recording the failure.
            File.WriteAllText(Path.Combine(dir, "update.txt"), "list\n2.5\nmissing.txt\na.txt\n");
            var (boxes, relaunched) = Run("1.0", "update.txt", appexe, history, baseurl);
            Assert.Equal(new[] { "Updater Completed..." }, boxes);
            Assert.Equal("2.5", relaunched);
            Assert.Equal(new[] { "********** Attempted update to version 2.5 **********", "File missing.txt could not be updated", "File a.txt was updated successfully" }, History());
        }

        [Fact]
        public void RestoreLastPutsTheLastBackupBack() {
            // An existing b.txt gets backed up by Update, so the restore must put "old b" back
            // under plugins and must not leave a copy at the root of app.
            File.WriteAllText(Path.Combine(app, "plugins", "b.txt"), "old b");
            Update();
            var (boxes, relaunched) = Run("2.5", "RESTORE LAST", appexe, history);
            Assert.Equal(new[] { "Update Rollback" }, boxes);
            Assert.Equal("1.0", relaunched);
            Assert.Equal("old a", Read("app/a.txt"));
            Assert.Equal("old b", Read("app/plugins/b.txt"));
            Assert.False(File.Exists(Path.Combine(app, "b.txt")));
            // Skip(3) drops the three lines written by Update, and the restore lines are sorted so
            // that the order in which files are restored does not matter.
            Assert.Equal(new[] { "********** Attempted to restore to version 1.0 **********", "File a.txt was restored", "File plugins/b.txt was restored" }, History().Skip(3).Order(StringComparer.Ordinal));
        }

        /// <summary>
        /// Covers three cases: no restore folder, an empty restore folder, and a backup file with
        /// no restore.log beside it. An empty relaunched value means app.log was written with no
        /// arguments.
        /// </summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, false)]
        [InlineData(true, true)]
        public void RestoreLastWithoutBackupFails(bool restoredir, bool backupfile) {
            if (restoredir) {
                Directory.CreateDirectory(Path.Combine(app, "restore"));
            }
            if (backupfile) {
                File.WriteAllText(Path.Combine(app, "restore", "a.txt"), "older a");
            }
            var (boxes, relaunched) = Run("2.5", "RESTORE LAST", appexe, history);
            Assert.Equal(new[] { "Update Rollback Failed" }, boxes);
            Assert.Equal("", relaunched);
            Assert.Equal("old a", Read("app/a.txt"));
            Assert.Empty(History());
        }

        [Fact]
        public void NoArgumentsEndsAtOnce() {
            var (boxes, relaunched) = Run();
            Assert.Empty(boxes);
            Assert.Null(relaunched);
        }

        /// <summary>
        /// argcount cuts the full argument list short. A null version means app.log never appeared,
        /// and "" means the application was started with no arguments.
        /// </summary>
        [Theory]
        [InlineData(null, 5, "")]                        // the update file does not exist
        [InlineData("list\n2.5\na.txt\n", 2, null)]      // fewer than three arguments: no application to start
        [InlineData("list\nnew\na.txt\n", 5, "")]        // the version line is no number
        [InlineData("list\n2.5\na.txt\nb.txt\n", 4, "")] // no line makes an http(s):// URL without a base URL
        [InlineData("list\n2.5\na.txt||..\n", 5, "")]    // the first file's folder leads out of the application's folder
        public void CheckedMistakesUpdateNothing(string list, int argcount, string version) {
            if (list != null) {
                File.WriteAllText(Path.Combine(dir, "update.txt"), list);
            }
            var (boxes, relaunched) = Run(new[] { "1.0", "update.txt", appexe, history, baseurl }.Take(argcount).ToArray());
            Assert.Equal(new[] { "NORSARA", "Updater Completed..." }, boxes);
            Assert.Equal(version, relaunched);
            // Only the two files made by the constructor may exist, which means no restore folder
            // was made and no download was written.
            Assert.Equal(new[] { "a.txt", "app.sh" }, Directory.GetFiles(app, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(app, f)).Order());
            Assert.Equal("old a", Read("app/a.txt"));
            Assert.False(File.Exists(Path.Combine(dir, "a.txt")));
        }

        // Updates app/a.txt from a name joined to the base URL and app/plugins/b.txt from a full URL, to version 2.5.
        private void Update() {
            File.WriteAllText(Path.Combine(dir, "update.txt"), "list\n2.5\na.txt\n" + baseurl + "b.txt||plugins\n");
            var (boxes, relaunched) = Run("1.0", "update.txt", appexe, history, baseurl);
            Assert.Equal(new[] { "Updater Completed..." }, boxes);
            Assert.Equal("2.5", relaunched);
        }

        // Runs the updater to its end; gives the titles of its message boxes in order, and the arguments that the
        // stand-in application was started again with (null when it was not).
        private (List<string>, string) Run(params string[] args) {
            // The working folder is dir, so the relative update.txt argument resolves to the list
            // written by each test.
            var start = new ProcessStartInfo("mono") { WorkingDirectory = dir };
            start.ArgumentList.Add(Path.Combine(root, "bin", "Debug", "net48", "NORSARA.exe"));
            args.ToList().ForEach(start.ArgumentList.Add);
            // MONO_IOMAP=all has Mono accept Windows-style separators and case-insensitive paths
            // when the updater touches files.
            start.Environment["MONO_IOMAP"] = "all";
            var boxes = new List<string>();
            var answered = new HashSet<string>();
            // Gives a 60-second deadline, checked every 300 ms while waiting for the process to
            // exit.
            var until = DateTime.Now.AddSeconds(60);
            using (var updater = Process.Start(start)) {
                while (!updater.WaitForExit(300)) {
                    if (DateTime.Now > until) {
                        updater.Kill(true);
                        Assert.Fail("The updater did not end; message boxes so far: " + string.Join(", ", boxes));
                    }
                    // The anchored pattern matches only windows whose whole title is one of the
                    // four box titles. answered holds window ids, so each box is recorded once
                    // even though Return may be sent to it again on a later poll.
                    foreach (var box in Xdotool("search", "--name", "^(NORSARA|Updater Completed\\.\\.\\.|Update Rollback|Update Rollback Failed)$").Split('\n', StringSplitOptions.RemoveEmptyEntries)) {
                        if (answered.Add(box)) {
                            boxes.Add(Xdotool("getwindowname", box).Trim());
                        }
                        // --sync waits until the window has focus before Return is pressed.
                        Xdotool("windowfocus", "--sync", box, "key", "--window", box, "Return");
                    }
                }
            }

            // The application may start after the updater has exited, so this waits up to 30 × 100
            // ms = 3 s for the log, then another 100 ms so that writing can finish.
            var log = Path.Combine(app, "app.log");
            for (int i = 0; i < 30 && !File.Exists(log); i++) {
                Thread.Sleep(100);
            }
            Thread.Sleep(100);
            string relaunched = File.Exists(log) ? File.ReadAllText(log).TrimEnd('\n') : null;
            // Deleting the log lets a second Run in the same test tell whether it restarted the
            // application.
            File.Delete(log);
            return (boxes, relaunched);
        }

        private static string Xdotool(params string[] args) {
            var start = new ProcessStartInfo("xdotool") { RedirectStandardOutput = true, RedirectStandardError = true };
            args.ToList().ForEach(start.ArgumentList.Add);
            using (var xdotool = Process.Start(start)) {
                string output = xdotool.StandardOutput.ReadToEnd();
                // Standard error is read to its end so that a full pipe cannot stall xdotool, and
                // its content is ignored.
                xdotool.StandardError.ReadToEnd();
                xdotool.WaitForExit();
                return output;
            }
        }

        private void Serve() {
            while (server.IsListening) {
                HttpListenerContext context;
                try {
                    context = server.GetContext();
                } catch (Exception) {
                    return;
                }
                // The lookup uses AbsolutePath alone, so any query string is ignored.
                if (served.TryGetValue(context.Request.Url.AbsolutePath, out var text)) {
                    var body = Encoding.UTF8.GetBytes(text);
                    context.Response.ContentLength64 = body.Length;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                } else {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        private string Read(string path) {
            return File.ReadAllText(Path.Combine(dir, path));
        }

        // The history file's lines without the time that each ends with.
        private string[] History() {
            // Each line is cut at its last "  (", which drops the trailing time and keeps the
            // message text exactly as the asserts compare it.
            return File.ReadAllLines(history).Select(l => l.Substring(0, l.LastIndexOf("  ("))).ToArray();
        }

        private static string FindRoot() {
            var folder = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "NORSARA.csproj"))) {
                // BaseDirectory ends in a separator, so the slash is trimmed first. Otherwise
                // GetDirectoryName would only remove the slash and would not go up a level.
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            }
            return folder;
        }
    }
}
