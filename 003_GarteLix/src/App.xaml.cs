using System;
using System.IO;
using System.Windows;
using IxlaLix.ReportSystem.Common;
using Log4cb;

namespace GarteLix
{
    /// <summary>
    /// The WPF application of App.xaml: the application resources (window style, messages,
    /// NavItem's template).
    /// </summary>
    public partial class GarteLixApplication : Application
    {
    }

    /// <summary>
    /// The GarteLix program: reads its settings, shows the splash, runs the start-up checks and
    /// then the main window. Kept apart from the WPF application class so that the log and the
    /// restart flag can be used where WPF is not loaded.
    /// </summary>
    public class App
    {
        /// <summary>Set to relaunch the program elevated after it exits (Program.Main).</summary>
        public static bool NeedToRestart;

        public static Log4cbHelper LogHelper = new Log4cbHelper("GarteLix", null);

        /// <summary>The running WPF application.</summary>
        public static Application Current => Application.Current;

        public void Start()
        {
            ApplicationHelper.RegisterAppDomainExceptionHandler(LogHelper);
            AppConfig.Init("GarteLix.exe");
            SetTaxonomyDirectory();

            var splash = new SplashScreen(Path.Combine(ApplicationHelper.GetProgramLocation(), "Splash.png"));
            splash.Open();
            var application = new GarteLixApplication();
            application.InitializeComponent();
            CheckOffice();
            RunningWordProcesses.Start();

            var mainWindow = new MainWindow();
            mainWindow.Loaded += (s, e) => splash.Close();
            application.Run(mainWindow);
        }

        /// <summary>The XBRL jobs read the taxonomies from the Taxonomy folder shipped beside the program.</summary>
        public static void SetTaxonomyDirectory()
        {
            XBRLKernel.XbrlUtilities.SetTaxonomyDirectory(Path.Combine(ApplicationHelper.GetProgramLocation(), "Taxonomy"));
        }

        /// <summary>
        /// Warns when Office 2010 is installed as 32-bit on a 64-bit system. The Office lookup
        /// reads hidden registry names; when they cannot be read the check is skipped.
        /// </summary>
        private static void CheckOffice()
        {
            try
            {
                string version;
                string dir = WinHelper.GetOfficeInstallPath(out version);
                if (dir != null && version == "14.0" && Environment.Is64BitOperatingSystem
                    && dir.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringComparison.OrdinalIgnoreCase))
                {
                    new Alert2010x86().ShowDialog();
                }
            }
            catch (NotSupportedException ex)
            {
                LogHelper.LogWarnMsg(ex, "Office check skipped");
            }
        }
    }
}
