using System.Runtime.CompilerServices;
using System.Windows;

namespace SupervisionAssistant
{
    /// <summary>
    /// The WPF application of App.xaml: the application resources (the window style).
    /// </summary>
    public partial class SupervisionAssistantApplication : Application
    {
    }

    /// <summary>
    /// App runs the start-up and keeps the log and the restart flags; it is kept apart from the WPF
    /// application class, so that the view models, which log through App.LogHelper and read
    /// App.GetAppVersion, also run where WPF is absent. These members hand its calls on to the WPF
    /// application, which the first of them creates.
    /// </summary>
    public partial class App
    {
        private static Application Current => Application.Current ?? new SupervisionAssistantApplication();

        private ShutdownMode ShutdownMode
        {
            get { return Current.ShutdownMode; }
            set { Current.ShutdownMode = value; }
        }

        private void InitializeComponent() => ((SupervisionAssistantApplication)Current).InitializeComponent();

        private void Shutdown() => Current.Shutdown();

        private int Run(Window window) => Current.Run(window);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowMessage(string message) => MessageBox.Show(message);
    }
}
