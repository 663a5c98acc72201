/*
 * Intercepts Word's built-in table row and column commands on the context menus so they work with
 * tuple rows and locked content controls. Register subscribes to the application's
 * before-right-click event. On every right-click the handler first strips the buttons and handlers
 * that the previous right-click added. It then finds built-in buttons by control Id and routes
 * their clicks to the static handlers here, adding two captioned buttons only when the selection
 * is in a tuple row. Each click handler cancels Word's default action, checks one shared
 * reentrancy flag and turns screen updating off while it works.
 */
using System;
using System.Collections.Generic;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;

using Word = NetOffice.WordApi;
using Office = NetOffice.OfficeApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Every member is static, so the stored application, the button references and the reentrancy
    /// flag are shared by the whole process.
    /// </summary>
    public class OverrideRowOperationFunc
    {
        /// <summary>
        /// Built-in buttons found by control Id on each right-click. They are kept so that the next
        /// right-click, or Unregister, can reset them and detach the handlers attached here. The
        /// row-delete button is only looked up while the selection is in a tuple row.
        /// </summary>
        private static Office.CommandBarButton rightClickBtn_InsertRowAbove;
        private static Office.CommandBarButton rightClickBtn_InsertRowBelow;
        private static Office.CommandBarButton rightClickBtn_InsertColumnLeft;
        private static Office.CommandBarButton rightClickBtn_InsertColumnRight;
        private static Office.CommandBarButton rightClickBtn_DeleteRow;

        /// <summary>
        /// Captioned buttons added to the two named popup bars while the selection is in a tuple
        /// row, both wired to DeleteRow. They are set to null when a later right-click lands
        /// outside a tuple row.
        /// </summary>
        private static Office.CommandBarButton exTableButton;
        private static Office.CommandBarButton exleteTableTextButton;

        /// <summary>
        /// Set by Register. Every handler reaches the selection and the command bars through it, so
        /// Register has to run before any menu or click event is handled.
        /// </summary>
        private static Word.Application wordApp;

        /// <summary>
        /// 注册右键菜单事件
        /// </summary>
        /// <param name="addin"></param>
        public static void Register(WordAddinBase addin)
        {
            wordApp = addin.MyApplication.Application;
            // Nothing is added to any menu until this event first fires, so the menus stay
            // unchanged until the user's first right-click.
            wordApp.WindowBeforeRightClickEvent += wordApp_WindowBeforeRightClickEvent;
        }


        /// <summary>
        /// 移除右键菜单按钮并释放Word应用
        /// </summary>
        public static void Unregister()
        {
            // Menu cleanup runs before the dispose because it reaches the command bars through
            // wordApp.
            DeleteCommandBars();
            if (wordApp != null)
                wordApp.Dispose(true);
        }

        /// <summary>
        /// Runs before Word shows the context menu, so the buttons hooked or added here take part
        /// in the menu that is about to open. Sel is disposed when its using block ends, and only
        /// its Range is read, to choose between the two branches.
        /// </summary>
        private static void wordApp_WindowBeforeRightClickEvent(Selection Sel, ref bool Cancel)
        {
            // Clearing first resets the bars and detaches the handlers from the previous
            // right-click before the handlers below are attached again.
            DeleteRightClickCommandBarButtons();
            using (Sel)
            {
                var rng = Sel.Range;
                // p and p2 are the two bars with these names. They are used only in the tuple-row
                // branch, as hosts for the two captioned buttons.
                Office.CommandBar p = wordApp.CommandBars["右键弹出菜单"];
                Office.CommandBar p2 = wordApp.CommandBars["表格快捷菜单"];
                // The FindControl arguments are type, Id, tag, visible-only and recursive; the
                // final true searches inside submenus too. The two column buttons are hooked
                // whatever the selection holds.
                rightClickBtn_InsertColumnLeft = (Office.CommandBarButton)wordApp.CommandBars.ActiveMenuBar.FindControl(
                    MsoControlType.msoControlButton, 3685, Type.Missing, true, true);
                rightClickBtn_InsertColumnLeft.ClickEvent += InsertColumnLeft;

                rightClickBtn_InsertColumnRight = (Office.CommandBarButton)wordApp.CommandBars.ActiveMenuBar.FindControl(
                   MsoControlType.msoControlButton, 3687, Type.Missing, true, true);
                rightClickBtn_InsertColumnRight.ClickEvent += InsertColumnRight;
                // In a tuple row, the insert-row buttons get the same handlers as in the else
                // branch. The row-delete button is hooked as well, and the two captioned buttons
                // are added.
                if (TupleUtils.IsInTupleRow(rng))
                {
                    rightClickBtn_InsertRowAbove = (Office.CommandBarButton)wordApp.CommandBars.ActiveMenuBar.FindControl(
                        MsoControlType.msoControlButton, 3681, Type.Missing, true, true);
                    rightClickBtn_InsertRowAbove.ClickEvent += InsertRowAbove;

                    rightClickBtn_InsertRowBelow = (Office.CommandBarButton)wordApp.CommandBars.ActiveMenuBar.FindControl(
                        MsoControlType.msoControlButton, 3683, Type.Missing, true, true);
                    rightClickBtn_InsertRowBelow.ClickEvent += InsertRowBelow;

                    rightClickBtn_DeleteRow = (Office.CommandBarButton)wordApp.CommandBars.ActiveMenuBar.FindControl(
                        MsoControlType.msoControlButton, 293, Type.Missing, true, true);
                    rightClickBtn_DeleteRow.ClickEvent += DeleteRow;
                    // When no control with Id 334 is on the bar, index 10 is used. Otherwise that
                    // control's Index is taken, so if it sits at position 7, the value 7 is passed
                    // to WordHelper.AddCommandBarButton.
                    int index_1 = 10;
                    foreach (CommandBarControl bc in p.Controls)
                    {
                        if (bc.Id == 334)
                        {
                            index_1 = bc.Index;
                            break;
                        }
                    }
                    exTableButton = WordHelper.AddCommandBarButton(p, "表格(&T)", "表格", 293, index_1,
                        MsoButtonStyle.msoButtonIconAndCaption);
                    // The added button shares DeleteRow with the built-in row-delete button.
                    exTableButton.ClickEvent += DeleteRow;
                    // The same lookup on the table shortcut bar, with 5 as the fallback position.
                    int index_2 = 5;
                    foreach (CommandBarControl bc in p2.Controls)
                    {
                        if (bc.Id == 334)
                        {
                            index_2 = bc.Index;
                            break;
                        }
                    }
                    exleteTableTextButton = WordHelper.AddCommandBarButton(p2, "整个表格(&T)", "表格", 293, index_2,
                        MsoButtonStyle.msoButtonIconAndCaption);
                    exleteTableTextButton.ClickEvent += DeleteRow;
                }
                else
                {
                    // Outside a tuple row, the captioned buttons are reset, unhooked and
                    // forgotten. A failing Reset is swallowed so the unhooking still happens. The
                    // controls themselves were already deleted by caption at the top of the
                    // handler.
                    if (exTableButton != null)
                    {
                        try { exTableButton.Reset(); }
                        catch { }

                        exTableButton.ClickEvent -= DeleteRow;
                        exTableButton = null;
                    }

                    if (exleteTableTextButton != null)
                    {
                        try { exleteTableTextButton.Reset(); }
                        catch { }

                        exleteTableTextButton.ClickEvent -= DeleteRow;
                        exleteTableTextButton = null;
                    }


                    // Only the insert-row buttons are rerouted here. The row-delete button was
                    // reset and unhooked at the start, so it keeps Word's own behaviour outside
                    // tuple rows.
                    rightClickBtn_InsertRowAbove = (Office.CommandBarButton)wordApp.CommandBars.ActiveMenuBar.FindControl(
                        MsoControlType.msoControlButton, 3681, Type.Missing, true, true);
                    rightClickBtn_InsertRowAbove.ClickEvent += InsertRowAbove;

                    rightClickBtn_InsertRowBelow = (Office.CommandBarButton)wordApp.CommandBars.ActiveMenuBar.FindControl(
                        MsoControlType.msoControlButton, 3683, Type.Missing, true, true);
                    rightClickBtn_InsertRowBelow.ClickEvent += InsertRowBelow;
                }
            }
        }

        

        /// <summary>
        /// 删除右键菜单加入的按钮
        /// </summary>
        private static void DeleteRightClickCommandBarButtons()
        {
            // The CommandBars collection is disposed when the block ends, and cb and cb2 are taken
            // from it.
            using (Office.CommandBars bs = wordApp.CommandBars)
            {
                Office.CommandBar cb = bs["右键弹出菜单"];
                Office.CommandBar cb2 = bs["表格快捷菜单"];
                // Both popup bars are reset to their built-in layout. The captioned controls are
                // then deleted by name, and the error raised when a control is absent, as on the
                // first right-click, is ignored.
                cb.Reset();
                cb2.Reset();
                try
                {
                    cb2.Controls["整个表格(&T)"].Delete();
                }
                catch { }
                try
                {
                    cb.Controls["表格(&T)"].Delete();
                }
                catch { }

                // Each stored button is reset and its handler removed, each in its own null check.
                // The fields themselves are left set.
                if (rightClickBtn_InsertRowAbove != null)
                {
                    try { rightClickBtn_InsertRowAbove.Reset(); }
                    catch { }
                    rightClickBtn_InsertRowAbove.ClickEvent -= InsertRowAbove;
                }

                if (rightClickBtn_InsertRowBelow != null)
                {
                    try { rightClickBtn_InsertRowBelow.Reset(); }
                    catch { }
                    rightClickBtn_InsertRowBelow.ClickEvent -= InsertRowBelow;
                }

                if (rightClickBtn_InsertColumnLeft != null)
                {
                    try { rightClickBtn_InsertColumnLeft.Reset(); }
                    catch { }
                    rightClickBtn_InsertColumnLeft.ClickEvent -= InsertColumnLeft;
                }

                if (rightClickBtn_InsertColumnRight != null)
                {
                    try { rightClickBtn_InsertColumnRight.Reset(); }
                    catch { }
                    rightClickBtn_InsertColumnRight.ClickEvent -= InsertColumnRight;
                }

                if (rightClickBtn_DeleteRow != null)
                {
                    try { rightClickBtn_DeleteRow.Reset(); }
                    catch { }
                    rightClickBtn_DeleteRow.ClickEvent -= DeleteRow;
                }

                if (exTableButton != null)
                {
                    try { exTableButton.Reset(); }
                    catch { }

                    exTableButton.ClickEvent -= DeleteRow;
                }

                if (exleteTableTextButton != null)
                {
                    try { exleteTableTextButton.Reset(); }
                    catch { }

                    exleteTableTextButton.ClickEvent -= DeleteRow;
                }

            }
        }


        /// <summary>
        /// 删除右键菜单命令栏
        /// </summary>
        private static void DeleteCommandBars()
        {
             // This only delegates. Unregister reaches the menu cleanup through here.
             DeleteRightClickCommandBarButtons();
        }

        /// <summary>
        /// 保护区上面插入一行
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private static void InsertRowAbove(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            // funcLock is set before the work and cleared in finally. A click that arrives while
            // any handler is running returns at once without setting CancelDefault.
            if (funcLock) return;
            funcLock = true;
            try
            {
                // Setting CancelDefault keeps Word from running its own insert in addition to this
                // handler.
                CancelDefault = true;
                wordApp.ScreenUpdating = false;
                using (Selection sel = wordApp.Selection)
                {
                    // A tuple row is copied by TupleUtils instead of getting a blank row. Any
                    // other row gets Word's own insert, with the table's content-control locks
                    // lifted around it.
                    if (TupleUtils.IsInTupleRow(sel.Range))
                    {                        
                        TupleUtils.DuplicateTupleRow(sel.Range, TupleUtils.DuplicateBlockPosition.Above);
                    }
                    else
                    {
                        // Tables[1] is the first table in the selection's range. Locks returned by
                        // UnlockTableControl are restored in finally even if the insert throws. If
                        // unlocking itself throws, lockLst stays null and nothing is restored.
                        using (Table tb = sel.Range.Tables[1])
                        {
                            Dictionary<string, ContentControlLockInfo> lockLst = null;
                            try
                            {
                                lockLst = WordHelper.UnlockTableControl(tb);

                                sel.InsertRowsAbove();
                            }
                            finally
                            {
                                if (lockLst != null)
                                    WordHelper.RestoreTableLock(tb, lockLst);
                            }
                        }
                    }
                }            
            }
            finally
            {
                // Both are reset in finally, so an exception cannot leave screen updating off or
                // leave funcLock set, which would make every later click return at once.
                wordApp.ScreenUpdating = true;
                funcLock = false;
            }
        }
        /// <summary>
        /// 保护区下面插入一行
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private static void InsertRowBelow(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            if (funcLock) return;
            funcLock = true;
            try
            {
                wordApp.ScreenUpdating = false;
                CancelDefault = true;
                using (Selection sel = wordApp.Selection)
                {
                    if (TupleUtils.IsInTupleRow(sel.Range))
                    {                        
                        TupleUtils.DuplicateTupleRow(sel.Range, TupleUtils.DuplicateBlockPosition.Below);
                        // This return still passes through the outer finally, so screen updating
                        // and funcLock are restored.
                        return;
                    }
                    using (Table tb = sel.Range.Tables[1])
                    {
                        Dictionary<string, ContentControlLockInfo> lockLst = null;
                        try
                        {
                            lockLst = WordHelper.UnlockTableControl(tb);

                            sel.InsertRowsBelow();
                        }
                        finally
                        {
                            if (lockLst != null)
                                WordHelper.RestoreTableLock(tb, lockLst);
                        }
                    }
                }
                
            }
            finally
            {
                wordApp.ScreenUpdating = true;
                funcLock = false;
            }
        }
        /// <summary>
        /// 左侧插入列
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private static void InsertColumnLeft(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            if (funcLock) return;
            funcLock = true;
            try
            {
                CancelDefault = true;
                wordApp.ScreenUpdating = false;
                using (Selection sel = wordApp.Selection)
                {
                    // Column inserts skip the tuple-row check. The whole table is unlocked, Word's
                    // column insert runs, and the locks are put back.
                    using (Table tb = sel.Range.Tables[1])
                    {
                        Dictionary<string, ContentControlLockInfo> lockLst = null;
                        try
                        {
                            lockLst = WordHelper.UnlockTableControl(tb);

                            sel.InsertColumns();


                        }
                        finally
                        {
                            if (lockLst != null)
                                WordHelper.RestoreTableLock(tb, lockLst);
                        }
                    }
                }                
            }
            finally
            {
                wordApp.ScreenUpdating = true;
                funcLock = false;
            }
        }
        /// <summary>
        /// 右侧插入列
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private static void InsertColumnRight(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            if (funcLock) return;
            funcLock = true;
            try
            {
                CancelDefault = true;
                wordApp.ScreenUpdating = false;
                using (Selection sel = wordApp.Selection)
                {
                    using (Table tb = sel.Range.Tables[1])
                    {
                        Dictionary<string, ContentControlLockInfo> lockLst = null;
                        try
                        {
                            lockLst = WordHelper.UnlockTableControl(tb);

                            // Same steps as InsertColumnLeft, but with Word's insert-to-the-right
                            // call.
                            sel.InsertColumnsRight();
                        }
                        finally
                        {
                            if (lockLst != null)
                                WordHelper.RestoreTableLock(tb, lockLst);
                        }
                    }
                }                
            }
            finally
            {
                wordApp.ScreenUpdating = true;
                funcLock = false;
            }
        }

        /// <summary>
        /// 删除行
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private static void DeleteRow(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            if (funcLock) return;
            funcLock = true;
            try
            {
                CancelDefault = true;
                wordApp.ScreenUpdating = false;
                using (Selection sel = wordApp.Selection)
                {
                    // The duplicate is expanded, so the user's selection itself is not widened.
                    // Expanding by wdRow grows the copy to the whole row it touches, and that
                    // range goes to TupleUtils.DeleteTupleRow with no lock handling here.
                    var rng = sel.Range.Duplicate;
                    rng.Expand(WdUnits.wdRow);
                    TupleUtils.DeleteTupleRow(rng);
                }
            }
            finally
            {
                wordApp.ScreenUpdating = true;
                funcLock = false;
            }
        }

        /// <summary>
        /// The one flag shared by all five click handlers, so only one of them does its work at a
        /// time.
        /// </summary>
        private static bool funcLock = false;


    }
}
