// Stand-in for the Autoupdater.NET package (not served here). It only checks: Start(url) reads the update feed
// (XML: <item><version/><url/><changelog/><mandatory/></item>) over HTTP, compares its version with the entry
// assembly's and raises CheckForUpdateEvent; showing, downloading and installing are left to the program.
using System;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace AutoUpdaterDotNET
{
    public delegate void CheckForUpdateEventHandler(UpdateInfoEventArgs args);

    public static class AutoUpdater
    {
        // Kept for the program's settings; this stand-in shows no dialog of its own.
        public static bool Mandatory;
        public static bool ShowSkipButton = true;
        public static bool ShowRemindLaterButton = true;

        public static event CheckForUpdateEventHandler CheckForUpdateEvent;

        /// <summary>
        /// When no handler is subscribed to CheckForUpdateEvent, the result is dropped and nothing
        /// is shown, unlike the package, which then opens its own update dialog.
        /// </summary>
        public static void Start(string appCast)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            Task.Run(async () =>
            {
                UpdateInfoEventArgs args = await Check(appCast);
                if (context != null)
                {
                    context.Post(_ => CheckForUpdateEvent?.Invoke(args), null);
                }
                else
                {
                    CheckForUpdateEvent?.Invoke(args);
                }
            });
        }

        private static async Task<UpdateInfoEventArgs> Check(string appCast)
        {
            UpdateInfoEventArgs args = new UpdateInfoEventArgs();
            Assembly entry = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            args.InstalledVersion = entry.GetName().Version;
            try
            {
                string xml;
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(30);
                    xml = await client.GetStringAsync(appCast);
                }

                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xml);
                XmlNode item = doc.SelectSingleNode("item");
                args.CurrentVersion = item.SelectSingleNode("version").InnerText.Trim();
                args.DownloadURL = item.SelectSingleNode("url")?.InnerText.Trim();
                args.ChangelogURL = item.SelectSingleNode("changelog")?.InnerText.Trim();
                bool.TryParse(item.SelectSingleNode("mandatory")?.InnerText.Trim(), out bool mandatory);
                args.Mandatory.Value = mandatory;
                args.IsUpdateAvailable = new Version(args.CurrentVersion) > args.InstalledVersion;
            }
            catch (Exception ex)
            {
                args.Error = ex;
                args.IsUpdateAvailable = false;
            }
            return args;
        }
    }

    /// <summary>
    /// Holds only Value, while the package's Mandatory also carries a minimum version and an update
    /// mode.
    /// </summary>
    public class Mandatory
    {
        public bool Value { get; set; }
    }

    public class UpdateInfoEventArgs : EventArgs
    {
        public bool IsUpdateAvailable { get; set; }
        public string DownloadURL { get; set; }
        public string ChangelogURL { get; set; }
        public string CurrentVersion { get; set; }
        public Version InstalledVersion { get; set; }
        public Mandatory Mandatory { get; set; } = new Mandatory();
        public Exception Error { get; set; }
    }
}
