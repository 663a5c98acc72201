using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IxlaLix.ReportSystem.WordAddinCommon;
using IxlaLix.ReportSystem.WordAddinCommon.Tests;
using NetOffice.WordApi;
using XBRLKernel;
using Xunit;

namespace GarteLix_AddIn_x64.Tests
{
    /// <summary>
    /// Word's part in the tests: the add-in connected to the report's application. Its task panes
    /// are WPF controls, which Mono lacks, so the panes here are plain objects with the members the
    /// functions call on them; each records what it was given.
    /// </summary>
    internal static class Host
    {
        public static TestAddin Connect(NetOffice.WordApi.Application app)
        {
            var addin = new TestAddin();
            addin.Connect(app);
            Assert.Null(addin.ConnectionError);
            return addin;
        }

        /// <summary>A report of the program folder's shipped report (Report.PrepareProgramFolder), with the add-in connected.</summary>
        public static TestAddin Start(out Report report, params string[][] items)
        {
            report = Report.Create(items);
            return Connect(report.App);
        }
    }

    public class TestAddin : GarteLix_AddIn_x64.Addin
    {
        protected override Type GetTaskPaneType_DataVerification() => typeof(ResultPane);

        protected override Type GetTaskPaneType_CCPrompt() => typeof(PromptPane);

        protected override Type DelesPanelType() => typeof(DelesPane);

        protected override Type CommentsPanelType() => typeof(CommentsPane);

        protected override Type ComparesPanelType() => typeof(ComparePane);
    }

    public class ResultPane : IDataVerificationResultTaskPane
    {
        public static ValidationResult Result;

        public void SetData(XbrlInstance instance, ValidationResult validationResult, Document wordDoc) => Result = validationResult;

        public void Release()
        {
        }
    }

    public class PromptPane
    {
        public static PromptPane Last;

        public PromptPane() => Last = this;

        public string Placeholder { get; set; }
        public string Prompt { get; set; }
        public XbrlInfo XbrlInfo { get; set; }
        public string Attribute { get; set; }
        public string ContentControlID { get; set; }
        public Document HostingWordDoc { get; set; }
    }

    public class DelesPane
    {
        public static DeteleViewInfo Shown;

        public void ShowDeles(DeteleViewInfo info, Document wordDoc) => Shown = info;
    }

    public class CommentsPane
    {
        public static List<string> Calls = new List<string>();

        public void ShowComments(Document wordDoc) => Calls.Add("ShowComments");

        public void AddNewComment() => Calls.Add("AddNewComment");
    }

    public class ComparePane
    {
        public static XbrlComparer.XbrlDifferences Diffs;

        public void ShowDiffs(XbrlComparer.XbrlDifferences diffs, Document wordDoc, List<CCFactMapping> mappings) => Diffs = diffs;
    }
}
