/*
 * Updates an installed application from a zip package, taking the package path, the app directory
 * and the executable name as arguments. It waits until the app's process is gone, extracts the
 * package to a temp folder, copies the current files into a timestamped backup under the app
 * directory, then copies the extracted files over the app. If that copy fails, the backup is
 * copied back, the app is restarted and the error is rethrown to the outer handler, which only
 * logs it. On success the app is started and the package, temp folder and backup are deleted.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.IO.Compression;

namespace Updater
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                Log("INFO:Updater start");
                Log("ARGS COUNT = " + args.Length);

                // Arguments are positional: zip path, app directory, executable file name.
                if (args.Length < 3)
                {
                    Log("ERROR: args < 3");
                    return;
                }

                string zipFile = args[0];
                string appDir = args[1];
                string exeName = args[2];

                // The seconds-level timestamp gives each run its own folder, e.g.
                // "_backup\20240101_120000" style names.
                string backupDir = Path.Combine(
                    appDir,
                    "_backup",
                    DateTime.Now.ToString("yyyyMMdd_HHmmss"));

                // The folder name is fixed, so PrepareDir must wipe leftovers from an earlier run
                // before extraction writes into it.
                string tempDir = Path.Combine(
                    Path.GetTempPath(),
                    "updater_unpack");

                Log("Step1: wait process exit");
                // Blocks with no timeout, so a process that never exits keeps the updater waiting
                // forever.
                WaitForProcessExit(exeName);

                Log("Step2: check zip");
                if (!File.Exists(zipFile))
                {
                    Log("ERROR: zip not found");
                    throw new Exception("Update package does not exist");
                }

                Log("Step3: extract zip");
                PrepareDir(tempDir);
                ZipFile.ExtractToDirectory(zipFile, tempDir);

                Log("Step4: backup current files");
                PrepareDir(backupDir);
                BackupCurrentFiles(appDir, backupDir);

                Log("Step5: copy files");
                try
                {
                    CopyFiles(tempDir, appDir);
                }
                catch
                {
                    Log("ERROR: copy failed, restoring backup");
                    // restoring=true makes per-file copy errors get logged and skipped, so one
                    // locked file does not stop the rest of the restore.
                    CopyFiles(backupDir, appDir, true);
                    Process.Start(Path.Combine(appDir, exeName));
                    throw;
                }

                Log("Step6: start app");
                Process.Start(Path.Combine(appDir, exeName));

                Log("Step7: cleanup");
                SafeDelete(zipFile);
                SafeDeleteDirectory(tempDir);
                SafeDeleteDirectory(backupDir);

                Log("Updater success");
            }
            catch (Exception ex)
            {
                Log("FATAL ERROR:");
                Log(ex.ToString());
            }
        }

        /// <summary>
        /// Every call appends one time-stamped line to updater_log.txt next to the updater
        /// executable; an I/O error here propagates to the caller.
        /// </summary>
        static void Log(string msg)
        {
            File.AppendAllText(
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater_log.txt"),
                $"[{DateTime.Now:HH:mm:ss}] {msg}\r\n");
        }

        static void WaitForProcessExit(string exeName)
        {
            // Process lookup uses the name without extension, e.g. "App.exe" becomes "App".
            string processName = Path.GetFileNameWithoutExtension(exeName);

            while (true)
            {
                Process[] ps = Process.GetProcessesByName(processName);

                if (ps.Length == 0)
                    break;

                Thread.Sleep(500);
            }
        }

        static void BackupCurrentFiles(string appDir, string backupDir)
        {
            foreach (string file in Directory.GetFiles(
                appDir,
                "*",
                SearchOption.AllDirectories))
            {
                // Skips any path containing "_backup", which excludes the new backup folder and
                // all older backups inside appDir.
                if (file.Contains("_backup"))
                    continue;

                // Trimming trailing separators first makes "C:\App\" and "C:\App" both turn
                // "C:\App\sub\a.dll" into "sub\a.dll".
                string relative = file.Substring(appDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).Length + 1);

                string dest = Path.Combine(backupDir, relative);

                string destDir = Path.GetDirectoryName(dest);

                if (!Directory.Exists(destDir))
                    Directory.CreateDirectory(destDir);

                File.Copy(file, dest, true);
            }
        }

        static void CopyFiles(string sourceDir, string targetDir, bool restoring = false)
        {
            foreach (string file in Directory.GetFiles(
                sourceDir,
                "*",
                SearchOption.AllDirectories))
            {
                // The skip checks below compare with backslash prefixes, so they match only
                // Windows-style relative paths such as "Logs\x.txt".
                string relative = file.Substring(sourceDir.Length + 1);

                // Skip Updater folder and other special folders
                if (relative.StartsWith("Updater\\", StringComparison.OrdinalIgnoreCase) ||
                    relative.StartsWith("_backup\\", StringComparison.OrdinalIgnoreCase) ||
                    relative.StartsWith("Logs\\", StringComparison.OrdinalIgnoreCase))
                    continue;

                string dest = Path.Combine(targetDir, relative);

                string destDir = Path.GetDirectoryName(dest);

                if (!Directory.Exists(destDir))
                    Directory.CreateDirectory(destDir);

                // Outside a restore, the first failure escapes to Main, which then starts the
                // restore.
                try
                {
                    File.Copy(file, dest, true);
                }
                catch (Exception ex) when (restoring)
                {
                    Log("ERROR: restore " + relative + ": " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Errors are swallowed so cleanup cannot turn a finished update into a reported failure.
        /// </summary>
        static void SafeDelete(string file)
        {
            try
            {
                if (File.Exists(file))
                    File.Delete(file);
            }
            catch { }
        }

        static void SafeDeleteDirectory(string dir)
        {
            try
            {
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
            catch { }
        }

        /// <summary>
        /// Leaves dir existing and empty, deleting any previous contents recursively.
        /// </summary>
        static void PrepareDir(string dir)
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);

            Directory.CreateDirectory(dir);
        }
    }
}
