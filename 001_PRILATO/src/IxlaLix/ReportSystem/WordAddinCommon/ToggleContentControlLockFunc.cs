/*
 * Keeps one ribbon toggle button in step with the content controls under the Word selection, and
 * locks or unlocks those controls when the button is pressed. Register stores the add-in and hooks
 * the selection-change event. That handler reads the first control in the selection, sets the
 * shared static CanLock and CanUnlock flags, then invalidates the button so the ribbon reads them
 * again. ToggleLock acts on those flags: LockCC or UnlockCC changes every control in the
 * selection, flips the flags and refreshes the button. Register must run before any other call;
 * Unregister detaches the handler and disposes the stored application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRILATO.Common.WordAddin;
using PRILATO.Common.WordAddin.Helper;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    class ToggleContentControlLockFunc
    {
        /// <summary>
        /// Set only by Register; LockCC, UnlockCC and UpdateRibbon use it, so calling any of them
        /// before Register throws NullReferenceException.
        /// </summary>
        private static WordAddinBase wordAddin;

        /// <summary>
        /// Kept so that Unregister detaches the handler from the same object it was attached to,
        /// and then disposes that object.
        /// </summary>
        private static Application wordApp;

        /// <summary>
        /// 设置锁定控件按钮的状态
        /// </summary>
        public static bool CanLock;
        /// <summary>
        /// Both flags follow the lock state of the first selected control: an unlocked control
        /// gives CanLock true, a locked one gives CanUnlock true, and no control leaves both false.
        /// </summary>
        public static bool CanUnlock;

        /// <summary>
        /// 注册控件锁定/解锁方法
        /// 调用此方法，需要先调用 TaskPaneManager 的 SetAddin 和 SetDynamicTaskPane 方法
        /// </summary>
        /// <param name="addin">插件实例</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Register(WordAddinBase addin)
        {
            wordAddin = addin;
            // Casts the add-in's Application to the NetOffice _Application interface and reads its
            // Application property, giving the object whose WindowSelectionChangeEvent is hooked
            // below.
            wordApp = ((NetOffice.WordApi._Application)addin.Application).Application;
            
            // 注意不要用匿名方法直接添加，否则无法移除
            wordApp.WindowSelectionChangeEvent += wordApp_WindowSelectionChangeEvent;
        }

        /// <summary>
        /// 移除控件锁定/解锁方法
        /// 调用此方法，需要先调用 TaskPaneManager 的 SetAddin 和 SetDynamicTaskPane 方法
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Unregister()
        {
            if (wordApp != null)
            {
                wordApp.WindowSelectionChangeEvent -= wordApp_WindowSelectionChangeEvent;
                // Disposing after detaching releases the application proxy that Register stored.
                wordApp.Dispose();
            }
        }


        /// <summary>
        /// 锁定/解锁控件按钮的回调方法【界面按钮】
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ToggleLock()
        {
            // Locking is tried first; with neither flag set (no control under the selection), the
            // button is only invalidated, so the ribbon re-reads its state.
            if (CanLock)
                LockCC();
            else if (CanUnlock)
                UnlockCC();
            else
                UpdateRibbon();
        }

        /// <summary>
        /// 锁定当前选中的控件（其实是禁止修改和删除）
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void LockCC()
        {
            // 先禁用屏幕更新，使用正常删除不会导致Word闪动，还会导致后续代码发生OLE异常
            wordAddin.Application.ScreenUpdating = false;
            try
            {
                // The Selection proxy is disposed when this block ends, after the controls have
                // been changed.
                using (var sel = wordAddin.Application.Selection)
                {
                    var ccList = TryGetSelectedCCs(sel);
                    // A null result (range unavailable or a COM failure) and an empty list are
                    // both ignored, leaving the flags and the ribbon unchanged.
                    if (ccList != null && ccList.Count > 0)
                    {
                        foreach (var cc in ccList)
                        {
                            cc.LockContentControl = true;
                            // Locked controls show a bounding box and UnlockCC switches them to
                            // tags, so the two states look different in the document.
                            cc.Appearance = WdContentControlAppearance.wdContentControlBoundingBox;
                        }
                        // Every control in the selection is now locked, so the button offers
                        // unlocking next.
                        CanLock = false;
                        CanUnlock = true;
                        UpdateRibbon();
                    }
                }
            }
            finally
            {
                // Restored in finally so that an exception while locking cannot leave Word with
                // screen updating off; while it is off, the selection handler returns without
                // touching the flags.
                wordAddin.Application.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// 解锁当前选中的控件（其实是允许修改和删除）
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void UnlockCC()
        {
            wordAddin.Application.ScreenUpdating = false;
            try
            {
                using (var sel = wordAddin.Application.Selection)
                {
                    var ccList = TryGetSelectedCCs(sel);
                    if (ccList != null && ccList.Count > 0)
                    {
                        // Asks for confirmation first; only OK unlocks the controls.
                        if (System.Windows.Forms.MessageBox.Show(@"请注意请只转换数据填报及生成区的内容，否则会导致文档修改失败！", @"提示", System.Windows.Forms.MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.OK)
                        {
                            foreach (var cc in ccList)
                            {
                                cc.LockContentControl = false;
                                cc.Appearance = WdContentControlAppearance.wdContentControlTags;
                            }
                        }
                        CanLock = true;
                        CanUnlock = false;
                        UpdateRibbon();
                    }
                }
            }
            finally
            {
                wordAddin.Application.ScreenUpdating = true;
            }
        }

        /// <summary>
        /// 获取锁定状态
        /// </summary>
        /// <param name="firstSelectedCC">The first selected content control.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool GetCanLock(ContentControl firstSelectedCC)
        {
            // Null means no control is under the selection, so locking is not offered; otherwise
            // it is offered only for a control that is currently unlocked.
            if (firstSelectedCC == null)
                return false;
            else if (firstSelectedCC.LockContentControl)
                return false;
            else
                return true;
        }

        /// <summary>
        /// 获取解锁状态
        /// </summary>
        /// <param name="firstSelectedCC">The first selected content control.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool GetCanUnlock(ContentControl firstSelectedCC)
        {
            // The exact inverse of GetCanLock for a non-null control; both return false for null.
            if (firstSelectedCC == null)
                return false;
            else if (firstSelectedCC.LockContentControl)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 检查当前是否选中了锁定/解锁的控件
        /// </summary>
        /// <param name="selection">选中区域</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void wordApp_WindowSelectionChangeEvent(Selection selection)
        {
            // The selection passed in by the event is disposed when the handler ends.
            using (selection)
            {
                // LockCC and UnlockCC turn screen updating off while they run, so selection
                // changes raised during them return here and keep the flags those methods set.
                if (!selection.Application.ScreenUpdating)
                    return;

                // Only the first control is inspected. TryGetFirstCCOnSelection has detached it
                // from its parent, so this using is what releases it.
                using (var cc = TryGetFirstCCOnSelection(selection))
                {
                    CanLock = GetCanLock(cc);
                    CanUnlock = GetCanUnlock(cc);
                }
                // Runs even when no control was found, so the ribbon re-reads the flags, which are
                // both false in that case.
                UpdateRibbon();
            }
        }

        /// <summary>
        /// 获取选中的全部控件
        /// </summary>
        /// <param name="selection">The selection.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static List<ContentControl> TryGetSelectedCCs(Selection selection)
        {
            try
            {
                // Any COM failure in this method yields null, which LockCC and UnlockCC treat the
                // same as an empty selection.
                var range = selection.Range;
                if (range == null)
                    return null;

                List<ContentControl> ccs = new List<ContentControl>();
                foreach (ContentControl cc in range.ContentControls)
                {
                    ccs.Add(cc);
                }

                // When the range lies inside a control without containing a whole one,
                // ContentControls is empty, so the enclosing control is used; a failure there is
                // swallowed and leaves the list empty.
                if (ccs.Count == 0)
                {
                    // 防止选中了文字
                    try
                    {
                        ContentControl cc = range.ParentContentControl;
                        if (cc != null)
                            ccs.Add(cc);
                    }
                    catch { }
                }
                // Empty when neither the range nor its parent holds a control.
                return ccs;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 获取选中区域中的第一个控件
        /// </summary>
        /// <param name="selection">The selection.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static ContentControl TryGetFirstCCOnSelection(Selection selection)
        {
            try
            {
                // The range and its ContentControls collection are disposed when their blocks end,
                // but the control returned from them must outlive that.
                using (var range = selection.Range)
                {
                    if (range == null)
                        return null;

                    using (var ccs = range.ContentControls)
                    {
                        // Any() confirms there is at least one control; the indexer that follows
                        // is 1-based like other Word collections, so it picks the first control.
                        if (ccs.Any())
                        {
                            // 选中的控件
                            ContentControl targetCc = ccs[1];

                            // 必须手动删除父对象
                            ((NetOffice.ICOMObjectTable)targetCc.ParentObject).RemoveChildObject(targetCc);

                            // After being detached from its parent's child table, the control is
                            // not disposed along with range or ccs; the caller disposes it.
                            return targetCc;
                        }
                    }

                    try
                    {
                        // 防止选中了文字
                        // 当单击鼠标，且鼠标在CC内时，得到的range可能没有控件的情况
                        var cc = range.ParentContentControl;
                        // Null here means the selection is outside any content control.
                        if (cc == null)
                            return null;

                        // 必须手动删除父对象
                        ((NetOffice.ICOMObjectTable)cc.ParentObject).RemoveChildObject(cc);

                        return cc;
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure reading the range or its controls is reported as no control.
                return null;
            }
        }


        /// <summary>
        /// 让锁定/解锁按钮的可用状态缓存失效，不然当Ribbon再次请求按钮的Enabled值时，只能得到缓存值，而缓存值由InvalidateControl刷新
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void UpdateRibbon()
        {
            // The id must match the toggle button's id in the ribbon definition, otherwise no
            // button is refreshed.
            wordAddin.RibbonUI.InvalidateControl("btnToggleContentControlLock");
        }
    }
}
