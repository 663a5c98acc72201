/*
 * Tracks whether the content control at the Word selection can be locked or unlocked, and applies
 * the change from one toggle ribbon button. Register must run first: it stores the add-in and Word
 * application in static fields and subscribes to selection changes. Unregister detaches that
 * handler and disposes the application wrapper. Each selection change reads the first content
 * control at the selection into CanLock and CanUnlock, then invalidates the button so the ribbon
 * asks for its state again. ToggleLock then locks or unlocks every control in the selection range,
 * or the control around the cursor, with screen updating switched off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.OfficeApi.Enums;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System.Runtime.CompilerServices;

namespace IxlaLix.ReportSystem.WordAddinCommon;

/// <summary>
/// 锁定/解锁内容控件
/// </summary>
public class ToggleContentControlLockFunc
{
    /// <summary>
    /// Supplies the Application wrapper and RibbonUI. It stays null until Register runs, so LockCC,
    /// UnlockCC and UpdateRibbon depend on Register being called first.
    /// </summary>
    private static WordAddinBase wordAddin;

    /// <summary>
    /// Kept so that Unregister can detach the same handler that Register attached.
    /// </summary>
    private static NetOffice.WordApi.Application wordApp;

    /// <summary>
    /// 是否可以锁定
    /// </summary>
    public static bool CanLock;

    /// <summary>
    /// 是否可以解锁
    /// </summary>
    public static bool CanUnlock;

    /// <summary>
    /// 注册
    /// </summary>
    /// <param name="addin"></param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Register(WordAddinBase addin)
    {
        wordAddin = addin;
        wordApp = addin.MyApplication.Application;
        wordApp.WindowSelectionChangeEvent += wordApp_WindowSelectionChangeEvent;
    }

    /// <summary>
    /// 取消注册
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void Unregister()
    {
        if (wordApp != null)
        {
            wordApp.WindowSelectionChangeEvent -= wordApp_WindowSelectionChangeEvent;
            wordApp.Dispose();
        }
    }

    /// <summary>
    /// 切换锁定/解锁
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ToggleLock()
    {
        // For a non-null control, GetCanLock and GetCanUnlock return opposite values, so at most
        // one flag is true. Both are false when no control was found, and then the button is only
        // refreshed.
        if (CanLock)
        {
            LockCC();
        }
        else if (CanUnlock)
        {
            UnlockCC();
        }
        else
        {
            // 更新按钮状态
            UpdateRibbon();
        }
    }

    /// <summary>
    /// 锁定选中的内容控件
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void LockCC()
    {
        // Switched off before the selection is read, so the selection-change handler ignores
        // events raised while controls are changed. The finally block turns it back on even if a
        // COM call throws.
        wordAddin.MyApplication.ScreenUpdating = false;
        try
        {
            using var selection = wordAddin.MyApplication.Selection;

            // 锁定所有在选择范围内的内容控件
            var selectedCCs = TryGetSelectedCCs(selection);
            // Null means the range could not be read, and an empty list means there is no control.
            // In both cases the flags and ribbon are left as they were.
            if (selectedCCs != null && selectedCCs.Count > 0)
            {

                foreach (var contentControl in selectedCCs)
                {
                    // The bounding-box appearance is used for locked controls, while UnlockCC
                    // switches them to tag display.
                    contentControl.LockContentControl = true;

                    // 设置为有边界
                    contentControl.Appearance = WdContentControlAppearance.wdContentControlBoundingBox;
                }

                // 重置状态
                CanLock = false;
                // The flags are set here directly because the handler skips events while screen
                // updating is off and so would not recompute them.
                CanUnlock = true;
                UpdateRibbon();
            }
        }
        finally
        {
            wordAddin.MyApplication.ScreenUpdating = true;
        }
    }

    /// <summary>
    /// 解锁锁定的内容控件
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void UnlockCC()
    {
        wordAddin.MyApplication.ScreenUpdating = false;
        try
        {
            using var selection = wordAddin.MyApplication.Selection;

            // 尝试获取当前选择的内容控件
            var selectedCCs = TryGetSelectedCCs(selection);
            if (selectedCCs != null && selectedCCs.Count > 0)
            {
                // One confirmation covers all the selected controls; only OK changes their lock
                // state.
                var result = MessageBox.Show("该内容控件是只读的，确认解锁吗？", "提示", MessageBoxButtons.OKCancel);
                if (result == DialogResult.OK)
                {
                    foreach (var contentControl in selectedCCs)
                    {
                        contentControl.LockContentControl = false;

                        // 设置为标记显示
                        contentControl.Appearance = WdContentControlAppearance.wdContentControlTags;
                    }
                }

                // 重置状态
                CanLock = true;
                CanUnlock = false;
                UpdateRibbon();
            }
        }
        finally
        {
            wordAddin.MyApplication.ScreenUpdating = true;
        }
    }

    /// <summary>
    /// 判断当前选择是否可以锁定
    /// </summary>
    /// <param name="firstSelectedCC">第一个选择的内容控件</param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool GetCanLock(ContentControl firstSelectedCC)
    {
        // TryGetFirstCCOnSelection returns null when no control is in or around the selection, or
        // when reading it fails.
        if (firstSelectedCC == null)
        {
            return false;
        }

        // 仅当内容控件未锁定时才能锁定
        if (firstSelectedCC.LockContentControl)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// 判断当前选择是否可以解锁
    /// </summary>
    /// <param name="firstSelectedCC">第一个选择的内容控件</param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool GetCanUnlock(ContentControl firstSelectedCC)
    {
        // Mirrors GetCanLock: a locked control gives true, and an unlocked or missing one gives
        // false.
        if (firstSelectedCC == null)
        {
            return false;
        }

        // 仅当内容控件已锁定时才能解锁
        if (firstSelectedCC.LockContentControl)
        {
            return true;
        }

        return false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void wordApp_WindowSelectionChangeEvent(Selection selection)
    {
        // Disposes the selection wrapper passed in by the event when the handler exits, including
        // on the early return.
        using var _1 = selection;

        // Ignores selection changes raised while LockCC or UnlockCC have screen updating turned
        // off.
        if (!selection.Application.ScreenUpdating)
        {
            return;
        }

        // 尝试获取当前选择的内容控件
        using (var cc = TryGetFirstCCOnSelection(selection))
        {
            // Only the first control decides the state. In a range with mixed lock states, the
            // button follows the first control, while LockCC or UnlockCC then act on all of them.
            CanLock = GetCanLock(cc);
            CanUnlock = GetCanUnlock(cc);
        }

        // 更新按钮状态
        UpdateRibbon();
    }

    /// <summary>
    /// 尝试获取当前所有选择的内容控件
    /// </summary>
    /// <param name="selection"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static List<ContentControl> TryGetSelectedCCs(Selection selection)
    {
        try
        {
            var range = selection.Range;
            if (range == null)
            {
                return null;
            }

            // 尝试获取选择范围内所有内容控件
            var ccs = new List<ContentControl>();
            // Collects every control the Word range reports. When the cursor sits inside a
            // control, this collection is empty.
            foreach (ContentControl contentControl in range.ContentControls)
            {
                ccs.Add(contentControl);
            }

            // 没有任何内容控件，则尝试获取当前光标处的内容控件
            if (ccs.Count == 0)
            {
                // Falls back to the control that encloses the cursor. Errors here are swallowed,
                // so the caller gets an empty list.
                try
                {
                    var contentControl = range.ParentContentControl;
                    if (contentControl != null)
                        ccs.Add(contentControl);
                }
                catch
                {

                }
            }
            return ccs;
        }
        catch (Exception)
        {
            // Any COM failure gives null, which callers treat the same as having no control.
            return null;
        }
    }

    /// <summary>
    /// 尝试获取当前选择的内容控件
    /// </summary>
    /// <param name="selection"></param>
    /// <returns></returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ContentControl TryGetFirstCCOnSelection(Selection selection)
    {
        try
        {
            using var range = selection.Range;
            if (range == null)
            {
                return null;
            }

            // 尝试获取选择范围内所有内容控件
            using (var contentControls = range.ContentControls)
            {
                // Word collections are 1-based, so index 1 is the first control.
                if (contentControls.Any())
                {
                    var contentControl = contentControls[1];
                    // Detaching the control from its NetOffice parent keeps the disposal of the
                    // collection wrapper at the end of this using block from also disposing the
                    // returned control. The caller disposes it instead.
                    contentControl.ParentObject.RemoveChildObject(contentControl);
                    return contentControl;
                }
            }

            try
            {
                var contentControl = range.ParentContentControl;
                if (contentControl == null)
                {
                    return null;
                }

                // 内容控件存在
                contentControl.ParentObject.RemoveChildObject(contentControl);
                return contentControl;
            }
            catch
            {
                // Reading ParentContentControl can throw, and this case is treated as having no
                // control.
                return null;
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// 更新界面
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void UpdateRibbon()
    {
        // 不管任何情况下，刷新一下按钮状态
        wordAddin.RibbonUI.InvalidateControl("btnContentControlLock");
    }
}
