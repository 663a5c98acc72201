/*
 * Wraps one stored comment record for display, copying its content and modification time into
 * change-notifying properties and finding where in the Word document the comment is anchored. The
 * anchor position is looked up once, in the constructor. Ids beginning "Binding:" are matched
 * against bookmark names, and ids beginning "Binding-CC:" are looked up in the supplied
 * content-control dictionary. The Selected, LastModifyTime and Content setters raise
 * PropertyChanged only when the value actually changes, so listeners react to real edits and
 * selections.
 */
using GalaSoft.MvvmLight;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ZalleLor
{
    public class CommentModel : ObservableObject
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommentModel(IxlaLix.ReportSystem.WordAddinCommon.CommentInfo.Comment comment, NetOffice.WordApi.Bookmarks bookmarks, Dictionary<string, ContentControl> ccDic)
        {
            // Keeps the original record so later edits can be written back into it and so it can
            // be removed from the stored list by reference.
            this.Comment = comment;
            this.Content = comment.Content;
            this.LastModifyTime = comment.LastModifyTime;
            // RangeStart becomes the anchor's start character offset, or -1 when the named anchor
            // no longer exists. An id with neither prefix, or a "Binding-CC:" id with a null
            // ccDic, leaves it at its default 0.
            if (comment.Id.StartsWith("Binding:"))
            {
                // The whole id, prefix included, is the bookmark name, compared exactly and
                // case-sensitively.
                Bookmark bm = bookmarks.FirstOrDefault(b => b.Name == comment.Id);
                if (bm != null)
                    RangeStart = bm.Range.Start;
                else
                    RangeStart = -1;
            }
            else if (comment.Id.StartsWith("Binding-CC:") && ccDic != null)
            {
                // The dictionary key is the id with the prefix removed, e.g. "Binding-CC:123"
                // looks up "123".
                var ccName = comment.Id.Replace("Binding-CC:", "");
                ContentControl cc;
                if (ccDic.TryGetValue(ccName, out cc))
                {
                    RangeStart = cc.Range.Start;
                }
                else
                    RangeStart = -1;
            }
        }
        public IxlaLix.ReportSystem.WordAddinCommon.CommentInfo.Comment Comment
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
        /// <summary>
        /// Character offset of the anchor's start, used by the panel to sort comments in document
        /// order; -1 marks a missing anchor.
        /// </summary>
        public int RangeStart
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }
        bool selected;

        public bool Selected
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return selected;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Skipping unchanged values means re-selecting an already selected comment raises
                // no event, so navigation is not repeated.
                if (selected == value)
                    return;
                selected = value;
                RaisePropertyChanged(() => Selected);
            }
        }

        DateTime lastModifyTime;
        public DateTime LastModifyTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return lastModifyTime;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (lastModifyTime == value)
                    return;
                lastModifyTime = value;
                RaisePropertyChanged(() => LastModifyTime);
            }
        }

        string content;
        public string Content
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return content;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // String == compares contents ordinally, so assigning identical text does not
                // count as an edit and does not refresh the timestamp.
                if (content == value)
                    return;
                content = value;
                RaisePropertyChanged(() => Content);
            }
        }

        bool isEditing;
        public bool IsEditing
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isEditing;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Unlike the other setters, this one raises no PropertyChanged, so changing it
                // triggers no listener; the value is only read when navigating.
                isEditing = value;
            }
        }
    }
}
