/*
 * Lets only one copy of the program run: startup takes a mutex named after the assembly, and a
 * second copy shows a warning and shuts down.
 */
using System.Windows;
using System.Threading;

namespace seltalor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// 启动前检查当前程序集是否已运行，避免重复开启
    /// </summary>
    public partial class App : Application
    {
        private static System.Threading.Mutex mMutex;
        protected override void OnStartup(StartupEventArgs e)
        {
            mMutex = new System.Threading.Mutex(true, Application.ResourceAssembly.GetName().Name);
            // A zero timeout means this check returns at once instead of waiting for the other
            // copy to exit.
            if (mMutex.WaitOne(0, false))
            {
                base.OnStartup(e);
            }
            else
            {
                ////app is already running! Exiting the application  
                string WarnMsg;
                // Only the exact "zh-CN" culture gets the Chinese message.
                if (Thread.CurrentThread.CurrentCulture.Name.Equals("zh-CN"))
                    WarnMsg = "系统已打开，不能重复打开";
                else
                    WarnMsg = "The application is already running and cannot be opened again.";
                MessageBox.Show(WarnMsg, "");
                // Clearing StartupUri keeps the main window from opening.
                this.StartupUri = null;
                this.Shutdown();
            }
        }
    }
}
