/*
 * Takes over a Word command bar button and adds comments around content-control locks. Register
 * hooks DeleteComment, which deletes the first comment of the active document whose range contains
 * the selection, with the selection's controls unlocked for the delete. It always cancels Word's
 * own action. AddComment puts an empty comment on the selection and opens it for editing; if that
 * throws, it retries around the enclosing content control or on the unlocked selection.
 */
using System;
using System.Collections.Generic;
using NetOffice.WordApi.Enums;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using NetOffice.OfficeApi.Enums;

namespace IxlaLix.ReportSystem.WordAddinCommon {
    public class OverrideReviewNewCommentFunc {
        static CommandBarButton deleteCommentBtn;
        static NetOffice.WordApi.Application wordApp;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Register(WordAddinBase addin) {
            wordApp = addin.MyApplication.Application;
            // Searches the active menu bar, including nested controls, for a visible button with
            // ID 1591; if none is found, no handler is attached.
            deleteCommentBtn = (CommandBarButton)wordApp.CommandBars.ActiveMenuBar.FindControl(MsoControlType.msoControlButton, 1591, Type.Missing, true, true);
            if (deleteCommentBtn != null) {
                deleteCommentBtn.ClickEvent += new CommandBarButton_ClickEventHandler(DeleteComment);
            }
        }

        /// <summary>
        /// A failing Reset is ignored so that the click handler is still detached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Unregister() {
            if (deleteCommentBtn != null) {
                try {
                    deleteCommentBtn.Reset();
                }
                catch { }
                deleteCommentBtn.ClickEvent -= new NetOffice.OfficeApi.CommandBarButton_ClickEventHandler(DeleteComment);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void DeleteComment(CommandBarButton Ctrl, ref bool CancelDefault) {
            using (Range r = wordApp.Selection.Range) {
                foreach (Comment comment in wordApp.ActiveDocument.Comments) {
                    if (r.InRange(comment.Range)) {
                        Dictionary<string, ContentControlLockInfo> ccLocks = null;
                        // The finally block reapplies the saved locks whenever unlocking returned
                        // them, including when Delete throws.
                        try {
                            ccLocks = WordHelper.UnlockRangeControl(r);
                            comment.Delete();
                            WordHelper.RestoreRangeControlLock(r, ccLocks);
                        }
                        catch { }
                        finally {
                            if (ccLocks != null) {
                                WordHelper.RestoreRangeControlLock(r, ccLocks);
                            }
                        }
                        break;
                    }
                }
            }
            // Set on every click, so Word's built-in action never runs, even when no comment
            // matched.
            CancelDefault = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddComment(Selection selection) {
            using (Range wholeTableRange = selection.Range) {
                try {
                    // Any exception from this direct attempt sends control to the fallbacks below.
                    wholeTableRange.Comments.Add(wholeTableRange, "").Edit();
                }
                catch (System.Exception) {
                    try {
                        ContentControl cc = null;
                        try {
                            cc = wholeTableRange.ParentContentControl;
                        }
                        catch { }
                        Dictionary<string, ContentControlLockInfo> ccLocks = null;
                        try {
                            if (cc != null) {
                                // Widens the range one character past each end of the control, so
                                // the comment wraps the whole control: a control spanning 10–20
                                // gives 9–21.
                                wholeTableRange.SetRange(cc.Range.Start - 1, cc.Range.End + 1);
                                ccLocks = WordHelper.UnlockRangeControl(wholeTableRange);
                                Comment newComment = wholeTableRange.Comments.Add(wholeTableRange, "");
                                WordHelper.RestoreRangeControlLock(wholeTableRange, ccLocks);
                                newComment.Edit();
                            }
                            else {
                                // Outside a control, the selection itself is unlocked; failures in
                                // either branch are swallowed, and the finally block restores any
                                // saved locks.
                                ccLocks = WordHelper.UnlockRangeControl(wholeTableRange);
                                wholeTableRange.Comments.Add(wholeTableRange, "").Edit();
                            }
                        }catch{
                        }
                        finally {
                            if (ccLocks != null) {
                                WordHelper.RestoreRangeControlLock(wholeTableRange, ccLocks);
                            }
                        }
                    } catch {
                        MessageBox.Show("不能添加批注");
                    }
                }
            }
        }
    }
}
