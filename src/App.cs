/*
 * Startup handler shows the main window first, then starts a scan on the full path of the first
 * command-line argument if that names an existing directory.
 */
namespace Extension_Indexer
{
    using System.Windows;


    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            ExtensionIndexer window = new ExtensionIndexer();
            window.Show();

            // Only the first argument is checked; if it is not an existing directory the window
            // simply opens with no scan.
            if (e.Args.Length > 0 && System.IO.Directory.Exists(e.Args[0]))
                window.startNewScan(System.IO.Path.GetFullPath(e.Args[0]));
        }
    }
}
