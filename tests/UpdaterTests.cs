/*
 * Runs the updater's Main through reflection against throwaway folders and checks the results on
 * disk and in the log the updater writes beside the test binaries. Each test builds an app folder
 * and, where needed, an update zip under its own temp root, then calls the updater with the zip
 * path, the app folder and the exe name. The cases are a full update, a copy that fails partway
 * and must be rolled back, and a zip that does not exist.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using Xunit;

namespace seltalor.Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own fresh root folder.
        /// </summary>
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "updater_test_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// All tests share this one log path. The constructor deletes it, so the asserts only see
        /// lines from the current run.
        /// </summary>
        private readonly string mLog = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater_log.txt");

        public UpdaterTests()
        {
            Directory.CreateDirectory(mRoot);
            File.Delete(mLog);
        }

        /// <summary>
        /// The delete is retried up to twenty times, 250 ms apart, which is about five seconds. On
        /// the next IOException the filter no longer matches, so the exception escapes.
        /// </summary>
        public void Dispose()
        {
            // The restarted app.exe may still be writing its log into the app folder.
            for (int i = 0; Directory.Exists(mRoot); i++)
                try { Directory.Delete(mRoot, true); } catch (IOException) when (i < 20) { Thread.Sleep(250); }
        }

        private static void RunUpdater(params string[] args)
        {
            // Main is looked up as static and non-public. The args array is wrapped as the single
            // element of the parameter array, so it binds to Main's string[] parameter.
            Type program = Assembly.Load("jalleTiaUpdater").GetType("Updater.Program");
            program.GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
        }

        [Fact]
        public void Update_ReplacesAppFilesFromZipAndCleansUp()
        {
            string appDir = Path.Combine(mRoot, "app");
            string newDir = Path.Combine(mRoot, "new");
            Directory.CreateDirectory(Path.Combine(newDir, "sub"));
            Directory.CreateDirectory(appDir);
            File.WriteAllText(Path.Combine(appDir, "data.txt"), "old");
            File.WriteAllText(Path.Combine(appDir, "keep.txt"), "kept");
            File.WriteAllText(Path.Combine(newDir, "data.txt"), "new");
            File.WriteAllText(Path.Combine(newDir, "sub", "added.txt"), "added");
            // The program the updater restarts: any managed exe will do; the updater itself is one.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jalleTiaUpdater.exe"), Path.Combine(newDir, "app.exe"));
            // The zip is written outside newDir, so it is not packed into itself.
            string zip = Path.Combine(mRoot, "update.zip");
            ZipFile.CreateFromDirectory(newDir, zip);

            RunUpdater(zip, appDir, "app.exe");

            Assert.Equal("new", File.ReadAllText(Path.Combine(appDir, "data.txt")));
            Assert.Equal("added", File.ReadAllText(Path.Combine(appDir, "sub", "added.txt")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(appDir, "keep.txt")));
            Assert.False(File.Exists(zip));
            // The unpack folder under the temp path must be gone after a successful run.
            Assert.False(Directory.Exists(Path.Combine(Path.GetTempPath(), "updater_unpack")));
            // A _backup folder may remain, but only if it holds no subfolders.
            Assert.False(Directory.Exists(Path.Combine(appDir, "_backup")) && Directory.GetDirectories(Path.Combine(appDir, "_backup")).Length > 0);
            string log = File.ReadAllText(mLog);
            Assert.Contains("Step5: copy files", log);
            Assert.Contains("Updater success", log);
        }

        [Fact]
        public void Update_CopyFailsPartway_RestoresBackupEvenWithTrailingSeparator()
        {
            string appDir = Path.Combine(mRoot, "app");
            string newDir = Path.Combine(mRoot, "new");
            Directory.CreateDirectory(Path.Combine(newDir, "sub"));
            Directory.CreateDirectory(appDir);
            // A file where the update needs a folder, so the copy fails there.
            File.WriteAllText(Path.Combine(appDir, "sub"), "file");
            File.WriteAllText(Path.Combine(appDir, "data.txt"), "old");
            File.WriteAllText(Path.Combine(newDir, "data.txt"), "new");
            File.WriteAllText(Path.Combine(newDir, "sub", "x.txt"), "x");
            string zip = Path.Combine(mRoot, "update.zip");
            ZipFile.CreateFromDirectory(newDir, zip);

            // The app folder is passed with a trailing separator to test path handling in that
            // form.
            RunUpdater(zip, appDir + Path.DirectorySeparatorChar, "app.exe");

            Assert.Equal("old", File.ReadAllText(Path.Combine(appDir, "data.txt")));
            // Guards against data.txt landing as "ata.txt", a name with its first letter lost.
            Assert.False(File.Exists(Path.Combine(appDir, "ata.txt")));
            string log = File.ReadAllText(mLog);
            Assert.Contains("ERROR: copy failed, restoring backup", log);
            Assert.DoesNotContain("Updater success", log);
        }

        [Fact]
        public void Update_WithMissingZip_LeavesAppAndLogsFailure()
        {
            string appDir = Path.Combine(mRoot, "app");
            Directory.CreateDirectory(appDir);
            File.WriteAllText(Path.Combine(appDir, "data.txt"), "old");

            RunUpdater(Path.Combine(mRoot, "missing.zip"), appDir, "app.exe");

            // The app folder must hold exactly its original file, so no backup or unpack folder
            // was left in it.
            Assert.Equal(new[] { Path.Combine(appDir, "data.txt") }, Directory.GetFileSystemEntries(appDir));
            Assert.Equal("old", File.ReadAllText(Path.Combine(appDir, "data.txt")));
            string log = File.ReadAllText(mLog);
            Assert.Contains("ERROR: zip not found", log);
            Assert.Contains("FATAL ERROR:", log);
            Assert.DoesNotContain("Updater success", log);
        }
    }
}
