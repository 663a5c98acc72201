// Plays Word's part for one of the suite's COM add-ins, on the NetOffice stand-in: starts Word, opens
// the document, creates the add-in class named on the command line (loaded by reflection) and connects
// it, calls one ribbon callback, raises document events, saves the document and tells what happened.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NetOffice.Tools;
using NetOffice.WordApi;
using NetOffice.WordApi.Tools;

internal static class Program
{
    private const string Usage =
        "WordHost <addin.dll> <Namespace.Class> <document.docx> [<callback> <controlId> [true|false]]\n" +
        "         [--version <Word version, e.g. 15.0>] [--event selection|save|close]... [--answer ok|yes|no|cancel|<file>]...\n" +
        "  A missing document is created. The document is saved at the end unless an event closed it.";

    private static int Main(string[] args)
    {
        var positional = new List<string>();
        var events = new List<string>();
        var answers = new List<object>();
        string version = null;
        for (int i = 0; i < args.Length; i++)
        {
            // A flag given as the last argument has no value. It is kept as positional, so the
            // count check below fails.
            if (args[i] == "--version" && i + 1 < args.Length) version = args[++i];
            else if (args[i] == "--event" && i + 1 < args.Length) events.Add(args[++i]);
            else if (args[i] == "--answer" && i + 1 < args.Length)
                answers.Add(Enum.TryParse(args[++i], true, out System.Windows.Forms.DialogResult result) ? (object)result : args[i]);
            else positional.Add(args[i]);
        }
        // 3 connects only; 5 adds a callback and control id; 6 adds the pressed state for a toggle
        // callback.
        if (positional.Count != 3 && positional.Count != 5 && positional.Count != 6)
        {
            Console.Error.WriteLine(Usage);
            return 2;
        }

        // Throws when the class is not found in the assembly.
        Type addinType = Assembly.LoadFrom(Path.GetFullPath(positional[0])).GetType(positional[1], true);
        string file = Path.GetFullPath(positional[2]);
        string folder = Path.GetDirectoryName(file);
        // Taken before Word starts, so a newly created document is also listed as written.
        Dictionary<string, DateTime> before = Snapshot(folder);
        int exitCode = 0;

        var app = new Application();
        if (version != null) app.Version = version;
        Document doc = File.Exists(file) ? app.Documents.Open(file) : app.Documents.Add();
        // Gives a new document its file name at once.
        if (!File.Exists(file)) doc.SaveAs2(file);
        Console.WriteLine("Word {0}: opened {1}", app.Version, file);

        var addin = (COMAddin)Activator.CreateInstance(addinType);
        addin.Connect(app);
        Console.WriteLine("Connected {0}; ConnectionError: {1}", addinType.FullName, addin.ConnectionError?.ToString() ?? "none");
        // The run goes on after a connection error; only the exit code records it.
        if (addin.ConnectionError != null) exitCode = 1;

        // With answers given, the user at the add-in's dialogs answers them in turn (needs a display).
        Dialogs dialogs = answers.Count > 0 ? new Dialogs(answers.ToArray()) : null;
        if (positional.Count >= 5)
        {
            // Outside the try: a sixth argument other than true or false ends the program with
            // FormatException.
            object[] extra = positional.Count == 6 ? new object[] { bool.Parse(positional[5]) } : new object[0];
            try
            {
                object result = addin.InvokeRibbonCallback(positional[3], positional[4], extra);
                Console.WriteLine("{0}({1}) returned: {2}", positional[3], positional[4], result ?? "(nothing)");
            }
            catch (Exception e)
            {
                Console.WriteLine("{0}({1}) threw: {2}", positional[3], positional[4], e);
                exitCode = 1;
            }
            foreach (string shown in dialogs?.Shown ?? new List<string>())
                Console.WriteLine("Dialog: {0}", shown);
        }

        foreach (string name in events)
        {
            // Save and close are skipped once the document has been closed. A selection event is
            // raised either way.
            bool open = app.Documents.Contains(doc);
            if (name == "selection") app.RaiseWindowSelectionChangeEvent();
            else if (name == "save" && open) doc.Save();
            else if (name == "close" && open) doc.Close();
            else
            {
                Console.WriteLine("Event {0}: unknown, or the document is closed", name);
                continue;
            }
            Console.WriteLine("Raised {0}", name);
        }

        if (app.Documents.Contains(doc))
        {
            doc.Save();
            Console.WriteLine("Saved {0}", doc.FullName);
        }
        addin.Disconnect(ext_DisconnectMode.ext_dm_HostShutdown);
        app.Quit();

        // Lists files that are new or have a changed write time; deleted files are not reported.
        foreach (var written in Snapshot(folder).Where(f => !before.TryGetValue(f.Key, out DateTime t) || t != f.Value))
            Console.WriteLine("Written: {0}", written.Key);
        return exitCode;
    }

    /// <summary>The files under the document's folder with their last write times.</summary>
    private static Dictionary<string, DateTime> Snapshot(string folder) =>
        Directory.GetFiles(folder, "*", SearchOption.AllDirectories).ToDictionary(f => f, File.GetLastWriteTimeUtc);
}
