// Stand-in for the interop types of the Windows Script Host object model (IWshRuntimeLibrary): only
// the members SupervisionAssistant's ShortcutCreator calls. The shell object itself comes from COM
// (the WshShell class id), which is Windows-only: where it is absent, creating it fails and the
// caller reports the failure as it does for any other.
namespace IWshRuntimeLibrary
{
    public interface WshShell
    {
        /// <summary>The shortcut object for the .lnk path (an IWshShortcut).</summary>
        object CreateShortcut(string PathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        int WindowStyle { get; set; }
        string WorkingDirectory { get; set; }
        string Description { get; set; }
        string IconLocation { get; set; }
        void Save();
    }
}
