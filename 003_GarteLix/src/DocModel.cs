/*
 * DocModel wraps one DocsItem from search results for display, passing some fields straight
 * through and formatting others into truncated titles, a line-wrapped tooltip, a one-line info
 * summary and a review status label. Every property is recomputed from DocItem on each read, and
 * no change notifications are raised.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;

namespace GarteLix {
    public class DocModel:ObservableObject {
        public DocModel(DocsItem docItem) {
            this.DocItem = docItem;
        }
        public DocsItem DocItem { get; private set; }
        public string Title {
            get {
                return this.DocItem.title;
            }
        }
        /// <summary>
        /// Titles over 20 characters come back as their first 19 plus "...".
        /// </summary>
        public string ShorternTitle {
            get {
                return this.ShorternString(this.Title, 20);
            }
        }
        public string Brief {
            get {
                return this.DocItem.briefIntro;
            }
        }
        public string ShorternBrief {
            get {
                return this.ShorternString(this.Brief, 20);
            }
        }
        /// <summary>
        /// Inserts a line break after every 20 characters, so a 45-character brief becomes lines of
        /// 20, 20 and 5.
        /// </summary>
        public string BriefTooltip {
            get {
                if (string.IsNullOrEmpty(Brief)) {
                    return Brief;
                }
                string brief = Brief;
                string newBrief = "";
                for (var i = 0; i < brief.Length; i++) {
                    // Once i reaches 20, a line break is added, the first 20 characters are
                    // dropped from the working copy and i is moved back by 20, so brief[i] picks
                    // up the next unread character; the loop bound shrinks with the copy.
                    var add = i / 20;
                    if (add >= 1) {
                        newBrief += "\r\n";
                        i -= 20;
                        brief = brief.Remove(0, 20);
                    }
                    newBrief += brief[i];
                }
                return newBrief;
            }
        }
        private string ShorternString(string str,int length) {
            if (string.IsNullOrEmpty(str)) {
                return str;
            }
            if (str.Length > length) {
                // Remove(length - 1) keeps length - 1 characters, so with length 20 a 25-character
                // string returns 19 characters plus "..." (22 in all); a string of exactly 20
                // stays unchanged.
                return str.Remove(length - 1) + "...";
            }
            return str;
        }
        public string Info {
            get {
                // Tags are joined with "&", so ["a","b","c"] gives "a&b&c". With an empty list,
                // the tag segment is left off and only the upload date (yyyy-MM-dd), download
                // count and uploader are shown.
                if (this.DocItem.tags.Count > 0) {
                    string tags = this.DocItem.tags[0];
                    for (int i = 1; i < this.DocItem.tags.Count;i++) {
                        tags += "&" + this.DocItem.tags[i];
                    }
                    return "上传时间 " + this.DocItem.uploadDate.ToString("yyyy-MM-dd") + "    下载次数 " + this.DocItem.downloadTimes + "    上传者 " + this.DocItem.userName + "    标签 " + tags;
                } else {
                    return "上传时间 " + this.DocItem.uploadDate.ToString("yyyy-MM-dd") + "    下载次数 " + this.DocItem.downloadTimes + "    上传者 " + this.DocItem.userName;
                }
            }
        }
        public bool Failed {
            get {
                // Status 2 is the same value that Status maps to the failed label.
                return this.DocItem.status == 2;
            }
        }
        public string Status {
            get {
                switch (this.DocItem.status) {
                    case 0:
                        return "等待审核";
                    case 1:
                        return "正在审核";
                    case 2:
                        return "审核失败";
                    // Any status other than 0, 1 or 2 is shown as approved.
                    default:
                        return "审核已通过";
                }
            }
        }
        public string Note {
            get {
                return this.DocItem.note;
            }
        }
        public DateTime UploadDate {
            get {
                return this.DocItem.uploadDate;
            }
        }
        public string FileSize {
            get {
                return this.DocItem.fileSize;
            }
        }
    }
}
