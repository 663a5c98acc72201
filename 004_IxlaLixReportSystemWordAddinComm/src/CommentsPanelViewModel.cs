/*
 * Keeps the comments stored in a Word document in step with a bindable panel list. The constructor
 * loads the stored list through CommentInfo, wraps each entry in a CommentModel and keeps only
 * those with a usable anchor, sorted by position. It also saves the list whenever Word is about to
 * save this document. Two collections are held side by side: commentList, which is persisted whole
 * by every save, and Comments, the visible subset. Content edits and selections arrive through
 * each model's PropertyChanged. Adding, deleting and clearing change both lists and write the
 * stored list back at once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using NetOffice.WordApi;
using GalaSoft.MvvmLight;
using IxlaLix.ReportSystem.Common;
using GalaSoft.MvvmLight.Command;
using System.ComponentModel;
using System.Windows.Forms;
using NetOffice.WordApi.Enums;
using System.Windows;
using System.Text;
using System;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class CommentsPanelViewModel : ViewModelBase
    {
        private Document wordDoc;

        /// <summary>
        /// This is the persisted list and can hold entries that are not shown, such as comments
        /// whose anchor was lost. Save always writes all of it.
        /// </summary>
        List<CommentInfo.Comment> commentList=null;

        ObservableCollection<CommentModel> comments;

        public CommentsPanelViewModel(Document wordDoc)
        {
            this.wordDoc = wordDoc;

            // Word raises this event for every open document, so the handler compares the document
            // before saving.
            this.wordDoc.Application.DocumentBeforeSaveEvent += Application_DocumentBeforeSaveEvent;

            CommentInfo ci = CommentInfo.GetCommentInfo(wordDoc);

            if (ci!=null)
            {
                commentList = ci.Comments;
            }

            if (commentList==null)
            {
                commentList = new List<CommentInfo.Comment>();
            }

            List<CommentModel> cmlist = new List<CommentModel>();

            var ccDic = WordHelper.GetAllContentControlsDic(wordDoc);

            using (var bookmarks = this.wordDoc.Bookmarks)
            {
                // Word enumerates hidden bookmarks, whose names begin with an underscore, only
                // while ShowHidden is true. Without it, every bookmark-type comment would look
                // unanchored.
                bookmarks.ShowHidden = true;
                foreach (var comment in commentList)
                {
                    CommentModel cm = new CommentModel( comment, bookmarks, ccDic);

                    // A lost anchor gives -1, and an id with neither prefix gives 0; such comments
                    // stay out of the panel but remain stored. An anchor at position 0 is shown.
                    if (cm.RangeStart > 0 || (cm.RangeStart == 0 && (comment.Id.StartsWith("_") || comment.Id.StartsWith(WordHelper.CC_PRE))))
                    {
                        cm.PropertyChanged += Comment_PropertyChanged;
                        cmlist.Add(cm);
                    }
                }
            }

            // Sorting by start position lists the comments in document order. AddNewComment keeps
            // this order when it inserts.
            cmlist = cmlist.OrderBy(c=>c.RangeStart).ToList();

            Comments = new ObservableCollection<CommentModel>(cmlist);

           
            DelCommand = new RelayCommand<CommentModel>(Del);

            DelAllCommand = new RelayCommand(DelAll);

            ExportTxtCommand = new RelayCommand(ExportTxt);
        }

        private void Application_DocumentBeforeSaveEvent(Document Doc, ref bool SaveAsUI, ref bool Cancel)
        {
            if (Doc == this.wordDoc)
            {
                Save();
            }
        }

        private void Del(CommentModel comment)
        {
            // Only the stored entry and the panel item are removed. The comment's bookmark stays
            // in the document.
            commentList.Remove(comment.Comment);

            Save();

            comments.Remove(comment);

            // The handler is detached so later changes to a removed model cannot trigger saves or
            // navigation.
            comment.PropertyChanged -= Comment_PropertyChanged;
        }

        public void Comment_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both the stored comment and the model get the same timestamp. Setting the model's
            // LastModifyTime raises a "LastModifyTime" change, which matches neither branch, so
            // the handler does not run again.
            if (e.PropertyName == "Content")
            {
                var now = DateTime.Now;

                CommentModel c = sender as CommentModel;

                c.Comment.Content = c.Content;

                c.Comment.LastModifyTime =now;

                c.LastModifyTime = now;

                CommentInfo.SaveToDoc(wordDoc, new CommentInfo { Comments = commentList });
            }
            else if (e.PropertyName == "Selected")
            {
                CommentModel c = sender as CommentModel;

                Navigate(c);
            }
        }

        public void Navigate(CommentModel cm)
        {
            // Deselection also arrives here, and nothing happens unless the model is selected.
            if (cm.Selected)
            {
                var id = cm.Comment.Id;

                if (id.StartsWith("_")) // 书签类型评论
                {
                    using (var bookmarks = this.wordDoc.Bookmarks)
                    {
                        Bookmark bookmark = bookmarks.FirstOrDefault(b => b.Name == id);

                        if (bookmark != null)
                        {
                            using (NetOffice.WordApi.Window window = this.wordDoc.ActiveWindow)
                            {
                                // The view type is recorded before selecting and put back
                                // afterwards. The range is then selected again, so the selection
                                // is made in the restored view.
                                var oriViewType = window.View.Type;

                                bookmark.Select();

                                window.View.Type = oriViewType;

                                bookmark.Select();
                            }
                        }
                        else
                        {
                            // When the anchor is gone, the item is deselected and dropped from the
                            // panel, but it remains in commentList. Setting Selected to false
                            // re-enters this method and returns at once.
                            cm.Selected = false;

                            if (Comments.Contains(cm))
                            {
                                Comments.Remove(cm);
                            }
                        }
                    }

                }
                else if (id.StartsWith(WordHelper.CC_PRE))//CC类型评论
                {
                    var ccId = id.Replace(WordHelper.CC_PRE, "");

                    // Content controls are collected again on each navigation instead of reusing
                    // the dictionary built in the constructor.
                    var ccDic = WordHelper.GetAllContentControlsDic(wordDoc);

                    ContentControl currCC;

                    if (ccDic.TryGetValue(ccId, out currCC))
                    {
                        using (NetOffice.WordApi.Window window = this.wordDoc.ActiveWindow)
                        {
                            var oriView = window.View.Type;

                            var saveRange = currCC.Range;

                            saveRange.Select();

                            window.View.Type = oriView;

                            saveRange.Select();
                        }
                    }
                    else
                    {
                        cm.Selected = false;

                        if (Comments.Contains(cm))
                        {
                            Comments.Remove(cm);
                        }
                    }
                }

                // This runs even when the anchor was not found.
                if (!cm.IsEditing)
                {
                    //back to word doc
                    ActivateDocArea();
                }
            }
        }

        public void ActivateDocArea()
        {
            using (var app= wordDoc.Application)
            {
                var wordWindow = WordHelper.TryGetActiveWordWindow(app);

                var wordAppHwnd = WordHelper.GetActiveWordHwnd(app);

                // The document's child window is found by the active Word window's caption under
                // the application window. Focus moves only when a handle is found.
                var hWd = WordHelper.GetDocHwnd(wordAppHwnd,wordWindow.Caption);

                if (hWd!=IntPtr.Zero)
                {
                    WinAPI.SetFocus(hWd);
                }
            }
        }

        private void DelAll()
        {
            var result = System.Windows.MessageBox.Show("确定要清除所有评论吗？", "",
              MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Question);

            if (result!= System.Windows.MessageBoxResult.OK)
            {
                return;
            }

            //清除所有评论
            CommentInfo.SaveToDoc(wordDoc, null);

            using (var bookmarks=wordDoc.Bookmarks)
            {
                foreach (var bookmark in bookmarks)
                {
                    if (bookmark.Name.StartsWith("_")||bookmark.Name.StartsWith(WordHelper.CC_PRE))
                    {
                        bookmark.Delete();
                    }
                }
            }

           

            commentList.Clear();

            comments.Clear();
        }

        private void ExportTxt()
        {
            var path = SelectFileName();

            if (!string.IsNullOrEmpty(path))
            {
                StringBuilder builder = new StringBuilder();

                foreach (var c in Comments)
                {
                    // Each comment is written as the author, three dashes and the time as
                    // year-month-day hours:minutes, then the content, then a blank line. Only
                    // comments shown in the panel are exported, in panel order.
                    builder.AppendLine(string.Format("{0}---{1:yyyy-MM-dd HH:mm}", c.Comment.Author, c.LastModifyTime));
                    builder.AppendLine(c.Comment.Content);
                    builder.AppendLine();
                }

                File.WriteAllText(path, builder.ToString(), Encoding.UTF8);
            }
        }

        private string SelectFileName()
        {
            var filedlg = new SaveFileDialog();

            filedlg.AddExtension = true;
            filedlg.DefaultExt = ".txt";
            filedlg.OverwritePrompt = true;
            filedlg.CheckFileExists = false;
            filedlg.OverwritePrompt = true;

            filedlg.InitialDirectory = this.wordDoc.Path;

            var ccId = "批语";

            if (!string.IsNullOrEmpty(this.wordDoc.Name))
            {
                ccId = string.Format("{0}_批语", Path.GetFileNameWithoutExtension(this.wordDoc.Name));
            }

            // ccId always holds a name at this point, because it starts with the fixed default and
            // is only replaced by a longer one.
            if (!string.IsNullOrEmpty(ccId))
            {
                filedlg.FileName = ccId;
            }

            filedlg.Filter = "TXT文本文件 (*.txt)|*.txt";

            filedlg.Title = "导出全部评论";

            // The dialog reopens while the chosen file exists and is open in another program.
            // Cancelling returns null, and ExportTxt then writes nothing.
            while (filedlg.ShowDialog() == DialogResult.OK)
            {
                string saveXbrlPath = filedlg.FileName;

                if (File.Exists(saveXbrlPath) && WinAPI.IsFileOpened(saveXbrlPath))
                {
                    System.Windows.MessageBox.Show("文件被其它程序打开，请先关闭相应程序，然后再保存。", "文件保存", MessageBoxButton.OK, MessageBoxImage.Warning);

                    continue;
                }
                else
                {
                    return saveXbrlPath;
                }
            }

            return null;
        }

        /// <summary>
        /// 新建评论
        /// </summary>
        public CommentModel AddNewComment()
        {
            using (var selection = this.wordDoc.Application.Selection)
            {
                // A new id is an underscore followed by a GUID's 32 hex digits without dashes. The
                // underscore marks the id as bookmark-type and makes the bookmark hidden.
                string id = string.Format("_{0}", Guid.NewGuid().ToString().Replace("-", ""));

                var cclength = selection.End - selection.Start;

                try
                {
                    // A selection shorter than two characters, such as a bare caret, is widened to
                    // the surrounding word before the bookmark is placed.
                    if (cclength < 2)
                    {
                        selection.Expand(WdUnits.wdWord);
                    }

                    selection.Bookmarks.Add(id);
                }
                catch (Exception)
                {
                    // If adding the bookmark throws, the enclosing content control becomes the
                    // anchor instead. If a comment already exists for that control, it is selected
                    // and returned, so no duplicate is made. With no enclosing control, the id
                    // stays bookmark-type without a bookmark, and the new model gets RangeStart
                    // -1.
                    var cc = WordHelper.TryGetWrappingContentControl(selection.Range);

                    if (cc != null)
                    {
                        id = string.Format(WordHelper.CC_PRE + "{0}", cc.ID);
                    }

                    var cm = comments.FirstOrDefault(c => c.Comment.Id == id);

                    if (cm != null)
                    {
                        cm.Selected = true;

                        return cm;
                    }
                }

                var comment = new CommentInfo.Comment
                {
                    Id = id,
                    Author = this.wordDoc.Application.UserName,
                    LastModifyTime = DateTime.Now
                };

                commentList.Add(comment);

                Dictionary<string, ContentControl> ccDic = null;

                // The content-control dictionary is needed only for a CC id; the CommentModel
                // constructor ignores it for bookmark ids.
                if (comment.Id.StartsWith(WordHelper.CC_PRE))
                {
                    ccDic = WordHelper.GetAllContentControlsDic(wordDoc);
                }

                Save();

                using (var bookmarks = this.wordDoc.Bookmarks)
                {
                    bookmarks.ShowHidden = true;

                    CommentModel cm = new CommentModel(comment, bookmarks, ccDic);

                    cm.PropertyChanged += Comment_PropertyChanged;

                    // Counting the items that start earlier gives the sorted position. For
                    // example, with starts 10, 40 and 90 and a new start of 50, the index is 2,
                    // between 40 and 90.
                    int newIndex = comments.Count(c => c.RangeStart < cm.RangeStart);

                    comments.Insert(newIndex, cm);

                    // This runs after the handler is attached, so selecting the new comment also
                    // navigates to it.
                    cm.Selected = true;

                    return cm;
                }
            }
        }

        public void Save()
        {
            CommentInfo.SaveToDoc(wordDoc, new CommentInfo { Comments = commentList });
        }

        public RelayCommand DelAllCommand { get; private set; }
        public RelayCommand ExportTxtCommand { get; private set; }

        public RelayCommand<CommentModel> DelCommand { get; private set; }

        public ObservableCollection<CommentModel> Comments
        {
            get { return comments; }
            set
            {
                if (comments == value)
                {
                    return;
                }

                comments = value;
                RaisePropertyChanged(() => Comments);
            }
        }
    }
}
