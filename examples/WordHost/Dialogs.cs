// The user at an add-in's dialogs, for a program playing Word (WordHost) and the add-ins' tests: answers
// each Windows Forms dialog that opens (under Mono) and records what it showed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// The user at the dialogs (Windows Forms under Mono, on the caller's thread): each modal dialog that
/// opens takes the next answer. A message box takes a DialogResult (null: its first button) and
/// records its text; a file dialog takes the path to choose (null: cancel) and records its type;
/// any other dialog takes the name of the button to click and records its name. An answer is
/// given once the tick after the dialog shows has returned (so that a box it opens, such as Mono's
/// "overwrite?" of a file dialog, takes the next answer), and again after each later tick until it
/// has closed.
/// </summary>
internal sealed class Dialogs : IDisposable
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
    private readonly Queue<object> answers;
    private readonly Dictionary<Form, object> answered = new Dictionary<Form, object>();
    private readonly Timer timer = new Timer { Interval = 20 };
    private Form posted;

    public Dialogs(params object[] answers)
    {
        this.answers = new Queue<object>(answers);
        // Mono's file dialogs open in the folder last used (kept in ~/.mono/mwf_config), and
        // hang when it is gone, as an earlier test's sandbox is.
        typeof(Form).Assembly.GetType("System.Windows.Forms.MWFConfig").GetMethod("SetValue")
            .Invoke(null, new object[] { "FileDialog", "LastFolder", AppDomain.CurrentDomain.BaseDirectory });
        timer.Tick += (s, e) => Answer();
        timer.Start();
    }

    public List<string> Shown { get; } = new List<string>();

    private void Answer()
    {
        var form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal);
        if (form == null)
            return;
        if (!answered.TryGetValue(form, out var answer))
        {
            answered[form] = answers.Count > 0 ? answers.Dequeue() : null;
            Shown.Add(form.GetType().Name == "MessageBoxForm" ? (string)Field(form, "msgbox_text")
                : form.GetType().Name == "DialogForm" ? Field(form, "owner").GetType().Name : form.Name);
            return;
        }
        if (posted == form) // its answer is posted and not given yet
            return;
        posted = form;
        form.BeginInvoke((Action)(() =>
        {
            posted = null;
            if (!form.IsDisposed && form.Visible)
                Give(form, answer);
        }));
    }

    private static void Give(Form form, object answer)
    {
        switch (form.GetType().Name)
        {
            case "MessageBoxForm":
                if (answer is DialogResult result)
                    form.DialogResult = result;
                else
                    ((Button[])Field(form, "buttons")).First(b => b != null).PerformClick();
                break;
            case "DialogForm":
                var dialog = (FileDialog)Field(form, "owner");
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", Private).GetValue(dialog)).Text = answer as string;
                ((Button)typeof(FileDialog).GetField(answer is string ? "openSaveButton" : "cancelButton", Private).GetValue(dialog)).PerformClick();
                break;
            default:
                ((Button)form.Controls.Find((string)answer, true).Single()).PerformClick();
                break;
        }
    }

    private static object Field(Form form, string name) => form.GetType().GetField(name, Private).GetValue(form);

    public void Dispose() => timer.Dispose();
}
