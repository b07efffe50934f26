/*
 * Runs the automatic update. CheckUpdate asks AutoUpdater to fetch a feed chosen by the debug
 * setting and the language, and the check-result handler shows the notes, downloads the package
 * with progress, launches the separate updater with the zip path, the install folder and the main
 * exe name, then shuts the app down. Static flags shared across calls keep the handler registered
 * only once and block a second download while one is running. They also let the progress window's
 * Closing handler tell the app's own shutdown apart from a user cancelling.
 */
using AutoUpdaterDotNET;
using seltalor.Update.UpdateModule;
using seltalor.Util;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;

namespace seltalor.Util.Update
{
    public class UpdateService
    {
        private static bool _isUpdating = false;
        private static bool _isInitialized = false;

        // 只用于记录是否来自「关于」窗口
        private static bool _isFromAboutPage = false;

        private static CancellationTokenSource? _cts;
        private static bool _isProgramClosing = false;

        private static string UPDATER_FOLDER_NAME = "Updater";
        private static string UPDATER_FILE_NAME_WITHOUT_EXT = "jalleTiaUpdater";
        public static string UPDATER_FILE_NAME_WITH_EXT = UPDATER_FILE_NAME_WITHOUT_EXT + ".exe";
        private static string UPDATE_FILE_NAME = "jalletia_update.zip";

        /// <summary>
        /// Runs once per process; without the guard each CheckUpdate would add another handler, and
        /// a single check would start several downloads.
        /// </summary>
        private static void Init()
        {
            if (_isInitialized)
                return;

            AutoUpdater.Mandatory = true;
            AutoUpdater.ShowSkipButton = false;
            AutoUpdater.ShowRemindLaterButton = false;

            AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;

            _isInitialized = true;
        }
        /// <summary>
        /// isFromAboutPage is stored for the handler: it makes a no-update result show a message,
        /// and it forces the modal notes dialog even for mandatory updates; any exception while
        /// starting is swallowed.
        /// </summary>
        public static void CheckUpdate(int languageId, bool isFromAboutPage = false)
        {
            try
            {
                Init();
                _isFromAboutPage = isFromAboutPage;
                AutoUpdater.Start(GetURL(languageId));
            }
            catch (Exception)
            {
            }
        }

        private static async void AutoUpdaterOnCheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            // ★ 窗口用 “窗口级变量”（不是方法里 using）
            UpdateWindow? updateWindow = null;
            // Cleared by the notes window's Closed handler, so the cancel and error paths close
            // that window only while it is still open.
            bool isUpdateWindowOpened = false;
            UpdateProgressWindow? progressWin = null;

            try
            {
                // 1️⃣ 无更新
                if (!args.IsUpdateAvailable)
                {
                    if (_isFromAboutPage)
                        MessageBox.Show(gFun.ReadTextFromLanguage("30205"));
                    return;
                }

                // Only one download runs at a time, and a result arriving mid-download is ignored;
                // the finally block clears the flag on every exit, including the early returns
                // below.
                if (_isUpdating)
                    return;

                _isUpdating = true;
                // A fresh token is created for each run; answering Yes in the progress window's
                // close prompt cancels it, and the download then ends in the silently caught
                // OperationCanceledException.
                _cts = new CancellationTokenSource();
                var token = _cts.Token;
                if (string.IsNullOrEmpty(args.DownloadURL))
                    return;

                // 2️⃣ 是否弹更新说明窗口
                if (args.Mandatory.Value && !_isFromAboutPage)
                {
                    // 强制更新 → 显示不可操作的更新说明窗口
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // For a mandatory update not started from About, the notes stay visible
                        // but disabled and the download begins at once without asking.
                        updateWindow = new UpdateWindow(args);
                        updateWindow.Closed += (s, e) =>
                        {
                            isUpdateWindowOpened = false;
                        };

                        updateWindow.SetEnable(false);
                        updateWindow.Show();
                        updateWindow.Activate();

                        isUpdateWindowOpened = true;
                    });
                }
                else
                {
                    // 非强制 → 手动点击更新
                    bool userAccept = false;
                    // Otherwise the modal dialog blocks until it is closed, and any close other
                    // than the update button ends the run.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var win = new UpdateWindow(args);
                        userAccept = win.ShowDialog() == true;
                    });

                    if (!userAccept)
                        return;
                }

                // From this point until the updater is launched, closing the progress window
                // counts as a user action.
                _isProgramClosing = false;

                // 3️⃣ 显示进度窗口

                Application.Current.Dispatcher.Invoke(() =>
                {
                    progressWin = new UpdateProgressWindow();

                    progressWin.Closing += (s, e) =>
                    {
                        // During the app's own shutdown after the updater has started, the window
                        // closes without a prompt.
                        if (_isProgramClosing) return;

                        // The user is asked only while the download is still running; No keeps the
                        // window open, and Yes closes the notes window and cancels the token.
                        if (_cts?.IsCancellationRequested == false)
                        {
                            var result = MessageBox.Show(
                                gFun.ReadTextFromLanguage("11876"),
                                gFun.ReadTextFromLanguage("20213"),
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question);

                            if (result != MessageBoxResult.Yes)
                            {
                                // 取消关闭进度窗口
                                e.Cancel = true;
                                return;
                            }
                            else
                            {
                                if (isUpdateWindowOpened && updateWindow != null)
                                    updateWindow.Close();

                                // 用户点 Yes → 真正取消下载
                                _cts?.Cancel();
                            }
                        }
                    };
                    progressWin.Show();
                });

                // SetProgress dispatches to the UI thread itself, so it does not matter which
                // thread the report arrives on.
                var progress = new Progress<double>(p => progressWin?.SetProgress(p));

                // The package always uses the same name in the temp folder, and any leftover from
                // an earlier run is deleted before downloading.
                var zipPath = Path.Combine(Path.GetTempPath(), UPDATE_FILE_NAME);

                if (File.Exists(zipPath))
                    File.Delete(zipPath);

                await Downloader.DownloadSingleThreadAsync(args.DownloadURL, zipPath, progress, token);

                // If an updater process is already running, the run stops after this status
                // without launching another or shutting down.
                progressWin?.SetStatus(gFun.ReadTextFromLanguage("11873"));

                //启动更新程序
                if (Process.GetProcessesByName(UPDATER_FILE_NAME_WITHOUT_EXT).Length > 0)
                    return;

                var updaterExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UPDATER_FOLDER_NAME, UPDATER_FILE_NAME_WITH_EXT);

                var exeName = Application.ResourceAssembly.GetName().Name + ".exe";

                // With a base folder of C:\App\, the arguments become "<temp>\<zip>" "C:\App"
                // "<AssemblyName>.exe"; trimming the trailing backslash stops it from escaping the
                // closing quote.
                var startInfo = new ProcessStartInfo
                {
                    FileName = updaterExe,
                    Arguments = $"\"{zipPath}\" \"{AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\')}\" \"{exeName}\"",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                Process.Start(startInfo);

                // Set before Shutdown so the progress window's Closing handler skips the cancel
                // prompt while the app closes.
                _isProgramClosing = true;

                //退出主程序
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Application.Current.Shutdown();
                });
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // All cleanup runs on the UI thread because the windows belong to it: the token is
                // cancelled, both windows are closed and the error message is shown.
                _isUpdating = false;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _cts?.Cancel();
                    progressWin?.Close();
                    if (isUpdateWindowOpened && updateWindow != null)
                        updateWindow.Close();
                    MessageBox.Show(ex.Message);
                });
            }
            finally
            {
                _isUpdating = false;
            }
        }

        /// <summary>
        /// A missing is_debug reads as -1 and is written back as 0, and a value of 1 selects the
        /// debug feed. Otherwise Chinese gets its own feed, the two traditional variants share one,
        /// and every other language, like any settings error, falls back to English.
        /// </summary>
        private static string GetURL(int intLanguageId)
        {
            try
            {
                int debug = gVar.giniLocal.ReadInt("settings", "is_debug", -1);
                if (debug == -1)
                    gVar.giniLocal.WriteInt("settings", "is_debug", 0);
                if (debug == 1)
                    return "http://www.update-host.example/download/upgrade/seltalor/upgrade_debug.xml";

                switch (intLanguageId)
                {
                    case (int)LanguageEnum.CHINESE:
                        return "http://www.update-host.example/download/upgrade/seltalor/upgrade.xml";
                    case (int)LanguageEnum.TRADITIONAL_CHINESE:
                    case (int)LanguageEnum.TRADITIONAL_CHINESE_HK:
                        return "http://www.update-host.example/download/upgrade/seltalor/upgrade_traditional.xml";
                    default:
                        return "http://www.update-host.example/download/upgrade/seltalor/upgrade_english.xml";
                }
            }
            catch (Exception)
            {
                return "http://www.update-host.example/download/upgrade/seltalor/upgrade_english.xml";
            }
        }
    }
}
