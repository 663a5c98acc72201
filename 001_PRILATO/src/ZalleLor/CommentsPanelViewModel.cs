/*
 * Backs the comments panel for one Word document. It loads the stored comment records, wraps each
 * one whose anchor resolves in a CommentModel, sorts them by anchor position, and exposes them
 * together with delete, delete-all and export commands. commentList holds the persisted records,
 * while Comments holds the displayed models. Editing a model's Content copies the text into its
 * record and writes the whole list back to the document; selecting a model moves the Word
 * selection to its bookmark or content control. The list is also saved whenever Word is about to
 * save this document.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using IxlaLix.ReportSystem.WordAddinCommon;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Forms;

namespace ZalleLor
{
    public class CommentsPanelViewModel : ViewModelBase
    {
        /// <summary>
        /// The document whose comments are shown; every lookup and save goes through it.
        /// </summary>
        private NetOffice.WordApi.Document wordDoc;
        /// <summary>
        /// The persisted records; saving always writes this entire list, so it must stay in step
        /// with what is shown.
        /// </summary>
        private List<IxlaLix.ReportSystem.WordAddinCommon.CommentInfo.Comment> commentList;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommentsPanelViewModel(Document wordDoc)
        {
            this.wordDoc = wordDoc;
            // This is an application-wide event that fires for every open document, so the handler
            // filters by document.
            wordDoc.Application.DocumentBeforeSaveEvent += Application_DocumentBeforeSaveEvent;
            var ci = CommentInfo.GetCommentInfo(wordDoc);
            if (ci != null)
                commentList = ci.Comments;

            // Guarantees a non-null list when the document has no stored comment info or the info
            // has no list.
            if (commentList == null)
                commentList = new List<CommentInfo.Comment>();

            List<CommentModel> coms = new List<CommentModel>();
            // Built once and reused for every comment being loaded.
            var ccDic = WordHelper.GetAllContentControlsDic(wordDoc);
            using (Bookmarks bookmarks = wordDoc.Bookmarks)
            {
                // Includes hidden bookmarks, so lookups by name can still find them.
                bookmarks.ShowHidden = true;
                foreach (var comment in commentList)
                {
                    CommentModel cm = new CommentModel(comment, bookmarks, ccDic);
                    // RangeStart is -1 when the anchor is missing, and it stays 0 when the id has
                    // neither known prefix. Only anchors with a known prefix are shown, including
                    // those that start at position 0.
                    if (cm.RangeStart > 0 || (cm.RangeStart == 0 && (comment.Id.StartsWith("Binding:") || comment.Id.StartsWith("Binding-CC:"))))
                    {
                        // Only displayed models are subscribed; records without a resolvable
                        // anchor stay in commentList but never appear.
                        cm.PropertyChanged += Comment_PropertyChanged;
                        coms.Add(cm);
                    }
                }
            }
            // OrderBy is stable, so starts 120, 0, 45 become 0, 45, 120, and equal starts keep
            // their stored order.
            coms = coms.OrderBy(c => c.RangeStart).ToList();
            Comments = new ObservableCollection<CommentModel>(coms);

            DelCommand = new RelayCommand<CommentModel>(Del);
            DelAllCommand = new RelayCommand(DelAll);
            ExportTxtCommand = new RelayCommand(ExportTxt);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Application_DocumentBeforeSaveEvent(Document Doc, ref bool SaveAsUI, ref bool Cancel)
        {
            if (Doc == wordDoc)
            {
                // Persists the current list just before Word writes the file.
                Save();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void Del(CommentModel comment)
        {
            // The record is removed and saved before the displayed model is dropped and
            // unsubscribed.
            commentList.Remove(comment.Comment);
            this.Save();
            comments.Remove(comment);
            comment.PropertyChanged -= Comment_PropertyChanged;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Comment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A content edit stamps the same time on both the record and the model, then rewrites
            // the whole list.
            if (e.PropertyName == "Content")
            {
                var now = DateTime.Now;
                var cm = (sender as CommentModel);
                cm.Comment.Content = cm.Content;
                cm.Comment.LastModifyTime = now;
                cm.LastModifyTime = now;
                CommentInfo.SaveToDoc(wordDoc, new IxlaLix.ReportSystem.WordAddinCommon.CommentInfo() { Comments = commentList });
            }
            else if (e.PropertyName == "Selected")
            {
                // Fires for both true and false; Navigate acts only when the model is selected.
                var cm = (sender as CommentModel);
                this.Navigate(cm);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Navigate(CommentModel cm)
        {
            if (cm.Selected)
            {
                string id = cm.Comment.Id;
                if (id.StartsWith("Binding:"))
                {
                    using (Bookmarks bookmarks = wordDoc.Bookmarks)
                    {
                        Bookmark bm = bookmarks.FirstOrDefault(b => b.Name == id);
                        if (bm != null)
                        {
                            using (NetOffice.WordApi.Window window = wordDoc.ActiveWindow)
                            {
                                // The view type is captured before selecting and restored
                                // afterwards, and then the anchor is selected again so the
                                // selection holds in the restored view.
                                var t = window.View.Type;
                                bm.Select();
                                window.View.Type = t;
                                bm.Select();
                            }
                        }
                        else
                        {
                            // Clearing Selected re-enters Navigate through the change handler,
                            // which returns at once. The model is removed only from the displayed
                            // collection; its record stays in commentList.
                            cm.Selected = false;
                            if (Comments.Contains(cm))
                                Comments.Remove(cm);
                        }
                    }
                }
                else if (id.StartsWith("Binding-CC:"))
                {
                    var ccName = id.Replace("Binding-CC:", "");
                    // Rebuilt on each navigation so it reflects the controls currently in the
                    // document.
                    var ccDic = WordHelper.GetAllContentControlsDic(wordDoc);
                    ContentControl cc;
                    if (ccDic.TryGetValue(ccName, out cc))
                    {
                        using (NetOffice.WordApi.Window window = wordDoc.ActiveWindow)
                        {
                            var t = window.View.Type;
                            var range = cc.Range;
                            range.Select();
                            window.View.Type = t;
                            range.Select();
                        }
                    }
                    else
                    {
                        cm.Selected = false;
                        if (Comments.Contains(cm))
                            Comments.Remove(cm);
                    }
                }

                // While a comment is being edited, focus stays in the panel instead of moving to
                // the document.
                if (!cm.IsEditing)
                {
                    ActivateDocArea();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ActivateDocArea()
        {
            using (var app = wordDoc.Application)
            {
                var window = WordHelper.TryGetActiveWordWindow(app);
                IntPtr hWord = WordHelper.GetActiveWordHwnd(app);
                // The document pane's handle is found from the Word frame handle and the active
                // window's caption; focus is set only if it is found.
                IntPtr hDoc = WordHelper.GetDocHwnd(hWord, window.Caption);
                if (hDoc != IntPtr.Zero)
                    WinAPI.SetFocus(hDoc);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void DelAll()
        {
            // Nothing is deleted unless the user confirms with OK.
            var result = System.Windows.MessageBox.Show("确定要删除当前文档所有批注？", "", MessageBoxButton.OKCancel, MessageBoxImage.Question);

            if (result != MessageBoxResult.OK)
                return;
            CommentInfo.SaveToDoc(wordDoc, null);
            using (Bookmarks bms = wordDoc.Bookmarks)
            {
                foreach (Bookmark bm in bms)
                {
                    // Only bookmarks carrying either comment prefix are deleted; content controls
                    // themselves are not touched.
                    if (bm.Name.StartsWith("Binding:") || bm.Name.StartsWith("Binding-CC:"))
                    {
                        bm.Delete();
                    }
                }
            }
            // Both the records and the displayed models are emptied.
            commentList.Clear();
            comments.Clear();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ExportTxt()
        {
            var fn = SelectFileName();
            if (!string.IsNullOrEmpty(fn))
            {
                StringBuilder sb = new StringBuilder();
                // Export follows the displayed order, sorted by anchor. Each entry is written as
                // an author-and-time line, a content line and a blank line.
                foreach (var c in Comments)
                {
                    sb.AppendLine(string.Format("{0} {1}", c.Comment.Author, c.LastModifyTime));
                    sb.AppendLine(c.Comment.Content);
                    sb.AppendLine();
                }
                // Encoding.UTF8 writes the file with a byte-order mark.
                System.IO.File.WriteAllText(fn, sb.ToString(), Encoding.UTF8);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        string SelectFileName()
        {
            var ofd = new SaveFileDialog();
            ofd.AddExtension = true;
            ofd.DefaultExt = "*.txt";
            ofd.OverwritePrompt = true;
            ofd.CheckFileExists = false;
            ofd.OverwritePrompt = true;
            // The dialog opens in the document's folder with a default name made from the document
            // name, e.g. "Report.docx" gives "Report" followed by a hyphen and the fixed suffix.
            ofd.InitialDirectory = wordDoc.Path;
            string name = "附注说明";
            if (!string.IsNullOrEmpty(wordDoc.Name))
                name = string.Format("{0}-附注说明", System.IO.Path.GetFileNameWithoutExtension(wordDoc.Name));
            if (!string.IsNullOrEmpty(name))
                ofd.FileName = name;
            ofd.Filter = "文本文件(*.txt)|*.txt";
            ofd.Title = "导出附注说明";
            // The dialog reopens while the chosen existing file is open elsewhere; Cancel returns
            // null, and the export then writes nothing.
            while (true)
            {
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    var path = ofd.FileName;
                    if (System.IO.File.Exists(path) && WinAPI.IsFileOpened(path))
                        System.Windows.MessageBox.Show("同名文件已打开，请关闭后重试。", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                    else
                        return path;
                }
                else
                    return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommentModel AddNewComment()
        {
            using (Selection sel = wordDoc.Application.Selection)
            {
                // The id is "Binding:Bookmark_" followed by the GUID's 32 hex digits with the
                // hyphens removed.
                string id = string.Format("Binding:Bookmark_{0}", Guid.NewGuid().ToString().Replace("-", ""));

                try
                {
                    // A selection shorter than two characters, such as a bare caret inside a word,
                    // is widened to the whole word.
                    if (sel.End - sel.Start < 2)
                        sel.Expand(WdUnits.wdWord);
                    sel.Bookmarks.Add(id);
                }
                catch (Exception)
                {
                    // If adding the bookmark throws, the comment binds to the enclosing content
                    // control instead. When no such control exists, the bookmark id is kept, so
                    // the new model's RangeStart resolves to -1.
                    ContentControl cc = WordHelper0.TryGetWrappingContentControl(sel.Range);
                    if (cc != null)
                    {
                        id = string.Format("Binding-CC:{0}", cc.ID);
                    }

                    // An existing comment on the same anchor is selected and returned instead of
                    // creating a duplicate.
                    var currCM = comments.FirstOrDefault(x => x.Comment.Id == id);
                    if (currCM != null)
                    {
                        currCM.Selected = true;
                        return currCM;
                    }
                }

                CommentInfo.Comment c = new CommentInfo.Comment() { Id = id, Author = wordDoc.Application.UserName, LastModifyTime = DateTime.Now };
                commentList.Add(c);

                Dictionary<string,ContentControl> ccDic=null;
                if (c.Id.StartsWith("Binding-CC:"))
                {
                    // Only content-control ids need the dictionary; for bookmark ids it stays null
                    // and CommentModel skips that branch.
                    ccDic= WordHelper.GetAllContentControlsDic(wordDoc);
                }
                // The new record is persisted before its model is built.
                Save();
                using (Bookmarks bookmarks = wordDoc.Bookmarks)
                {
                    bookmarks.ShowHidden = true;
                    CommentModel cm = new CommentModel(c, bookmarks, ccDic);
                    cm.PropertyChanged += Comment_PropertyChanged;
                    // The insertion index is the count of models with a smaller start, which keeps
                    // the ascending order. For example, with starts 10, 50, 90 and a new start of
                    // 50, idx is 1, so it goes before the existing 50.
                    int idx = comments.Count(cm3 => cm3.RangeStart < cm.RangeStart);
                    comments.Insert(idx, cm);
                    // Setting Selected raises the change handler, which navigates to the new
                    // anchor.
                    cm.Selected = true;
                    return cm;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save()
        {
            // The entire list is rewritten on every save, not just the changed record.
            CommentInfo.SaveToDoc(wordDoc, new IxlaLix.ReportSystem.WordAddinCommon.CommentInfo() { Comments = commentList });
        }

        public RelayCommand DelAllCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
        public RelayCommand ExportTxtCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
        public RelayCommand<CommentModel> DelCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        ObservableCollection<CommentModel> comments;
        public ObservableCollection<CommentModel> Comments
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return comments;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Notification is raised only when a new collection instance is assigned; adding
                // and removing items rely on the collection's own change events.
                if (comments == value)
                    return;
                comments = value;
                RaisePropertyChanged(() => Comments);
            }
        }
    }

}
