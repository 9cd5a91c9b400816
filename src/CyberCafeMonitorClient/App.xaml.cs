/*
 * The application's start. It builds the startup settings before anything reads them, lets only
 * one instance run, names the two merged dictionaries that CulturesHelper repoints, applies the
 * starting language and opens the main window.
 */
using CyberCafeMonitorClient.Attributes;
using Ixlevex.Language;
using System.Threading;
using System.Windows;

namespace CyberCafeMonitorClient
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public static Major Attribute;

        /// <summary>
        /// Held for the life of the process so that a second start finds the name taken.
        /// </summary>
        private static Mutex _instanceMutex;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Attribute = new Major();

            bool createdNew;
            _instanceMutex = new Mutex(true, Attribute.AppInfo.MutexName, out createdNew);
            if (!createdNew)
            {
                Shutdown();
                return;
            }

            foreach (string dictionaryName in new string[] { "languageResource", "fileResource" })
            {
                ResourceDictionary dictionary = new ResourceDictionary();
                ResourceDictionaryExtensions.SetName(dictionary, dictionaryName);
                this.Resources.MergedDictionaries.Add(dictionary);
            }

            // Creating the helper applies the starting language.
            new CulturesHelper();

            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
        }
    }
}
