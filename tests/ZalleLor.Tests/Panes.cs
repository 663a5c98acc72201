using System;
using System.Collections.Generic;
using System.Linq;
using IxlaLix.ReportSystem.WordAddinCommon;
using IxlaLix.ReportSystem.WordAddinCommon.DeleteView;
using NetOffice.WordApi;
using static XBRLKernel.XbrlComparer;

namespace ZalleLor.Tests
{
    /// <summary>
    /// The add-in's shell with task panes that hold what the WPF panes would show (WPF does not run
    /// here): the comments pane's view model, the compare pane's differences, the deletions view's info.
    /// </summary>
    public class AddinWithPanes : ZalleLor_x64.Addin
    {
        protected override Type CommentsPanelType => typeof(CommentsPane);
        protected override Type ComparesPanelType => typeof(ComparePane);
        /// <summary>The deletions pane stands in for the shell's DeleteViewHolder (WPF, which Mono can't load).</summary>
        protected override Type DelesPanelType => base.DelesPanelType?.Name == nameof(DeleteViewHolder) ? typeof(DeletionsPane) : null;

        /// <summary>The pane of type T in the window of <paramref name="wordDoc"/>.</summary>
        public T Pane<T>(Document wordDoc) =>
            (T)MyTaskPanes.Where(p => p.Type == typeof(T)).Select(p => p.Pane).First(p => (Window)p.Window == wordDoc.ActiveWindow).ContentControl;
    }

    /// <summary>CommentsPanelHolder's calls, on CommentsPanel's view model.</summary>
    public class CommentsPane
    {
        public CommentsPanelViewModel Model;
        public void ShowComments(Document wordDoc) => Model = new CommentsPanelViewModel(wordDoc);
        public void AddNewComment() => Model.AddNewComment();
    }

    public class ComparePane
    {
        public XbrlDifferences Diffs;
        public void ShowDiffs(XbrlDifferences diffs, Document wordDoc, List<CCFactMapping> ccIdFactMappings) => Diffs = diffs;
    }

    public class DeletionsPane
    {
        public DeteleViewInfo Info;
        public void ShowDeles(DeteleViewInfo info, Document wordDoc) => Info = info;
    }
}
