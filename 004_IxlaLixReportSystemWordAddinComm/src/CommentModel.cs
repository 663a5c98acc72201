/*
 * Wraps one stored comment as a bindable item for the comments panel and records where its anchor
 * starts in the Word document. The constructor copies the content and time from the stored comment
 * and then looks up the anchor. Ids that start with an underscore name a bookmark. Ids that start
 * with WordHelper.CC_PRE name a content control, found by the rest of the id. RangeStart is -1
 * when the anchor is gone and stays 0 when neither rule applies; the panel view model uses this
 * value to filter and order items.
 */
using IxlaLix.ReportSystem.Common;
using GalaSoft.MvvmLight;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class CommentModel:ObservableObject
    {
        bool selected;
        DateTime lastModifyTime;
        string content;

        /// <summary>
        /// This flag raises no change notification. The panel reads it when a comment gets
        /// selected, to decide whether to move keyboard focus back to the document.
        /// </summary>
        bool isEditing;//正在编辑
        public CommentModel(CommentInfo.Comment comment, Bookmarks bookmarks, Dictionary<string, ContentControl> ccDic)
        {
            Comment = comment;
            Content = comment.Content;
            LastModifyTime = comment.LastModifyTime;

            if (comment.Id.StartsWith("_"))//书签类型评论
            {
                var bookmark = bookmarks.FirstOrDefault(b => b.Name == comment.Id);

                if (bookmark!=null)
                {
                    RangeStart = bookmark.Range.Start;
                }
                else
                {
                    RangeStart = -1;
                }
            }
            else if (comment.Id.StartsWith(WordHelper.CC_PRE)&&ccDic!=null)//CC类型评论 位置不能作为评论id
            {
                var ccId = comment.Id.Replace(WordHelper.CC_PRE, "");

                ContentControl currCC;

                if (ccDic.TryGetValue(ccId,out currCC))
                {
                    RangeStart = currCC.Range.Start;
                }
                else
                {
                    RangeStart = -1;
                }
            }
        }
        public CommentInfo.Comment Comment { get; private set; }
        public int RangeStart { get; private set; }

        /// <summary>
        /// Each setter here returns early on an equal value, so PropertyChanged fires only on a
        /// real change. The panel relies on that: a Content change triggers a save and a Selected
        /// change triggers navigation.
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set
            {
                if (selected == value)
                {
                    return;
                }

                selected = value;
                RaisePropertyChanged(()=>Selected);
            }
        }

        public DateTime LastModifyTime
        {
            get { return lastModifyTime; }
            set
            {
                if (lastModifyTime == value)
                {
                    return;
                }

                lastModifyTime = value;
                RaisePropertyChanged(()=>LastModifyTime);
            }
        }

        public string Content
        {
            get { return content; }
            set
            {
                if (content == value)
                {
                    return;
                }

                content = value;
                RaisePropertyChanged(()=>Content);
            }
        }

        public bool IsEditing
        {
            get { return isEditing; }
            set { isEditing = value; }
        }
    }
}
