/*
 * Deletes the current Word selection, but when it holds content controls it first checks them
 * against the document's XBRL mapping so that a tuple and its child elements are only removed
 * together. A tuple control must lie wholly inside the selection, and each mapped child that names
 * a tuple must have that tuple's control among the selected tuple controls. Any failure shows a
 * message and cancels. A valid selection is confirmed by the user, unlocked and deleted inside a
 * custom undo record, and exceptions are logged rather than thrown.
 */
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using IxlaLix.ReportSystem.FactSheet;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    internal class DelRangeFunc
    {
        /// <summary>
        /// 删除当前选区的内容，如果选区包括tuple和其子元素，只能全部被选择
        /// </summary>
        public static void DelSelectionRange(Document wordDoc)
        {
            // Declared outside the try so the finally block can dispose the range even when an
            // early step throws.
            Range curRange =null;
            try
            {
                var wordApp = wordDoc.Application;
                curRange = wordApp.Selection.Range;
                // A selection with no content controls is deleted directly, with no mapping check,
                // prompt or undo record.
                if (curRange.ContentControls.Count > 0)
                {
                    using (var vstoDoc = WordHelper.TryGetActiveWordDocument(wordApp))
                    {
                        bool isRecordExist = false;
                        try
                        {
                            // Groups the unlock and delete into one undo step named Delete; if
                            // starting the record throws, the flag set in the catch stops the
                            // matching EndCustomRecord call below.
                            wordApp.UndoRecord.StartCustomRecord("Delete");
                        }
                        catch
                        {
                            isRecordExist = true;
                        }

                        var mapping = new XbrlMapping(vstoDoc);
                        List<string> tupleAllCCID = new List<string>();
                        List<string> rangeContentControlID = new List<string>();           //当前选区中的contenctcontrol
                        bool isEnableRemove = true;
                        // Controls with no mapping entry are skipped, so they never block a
                        // deletion.
                        foreach (ContentControl contentControl in curRange.ContentControls)
                        {
                            Mapping item = mapping.FindMappingByCC(contentControl.ID);
                            if (item == null)
                            {
                                continue;
                            }
                            if (item.Type() == MappingType.Tuple)        //获取当前选区的tuple所有id
                            {
                                // InRange is true only when the tuple control's range is contained
                                // in the selection, so a tuple cut by the selection edge stops the
                                // whole check.
                                if(!contentControl.Range.InRange(curRange))
                                {
                                    isEnableRemove = false;
                                    MessageBoxHelper.Show("您选择的元素不完整");
                                    break;
                                }
                                else
                                {
                                    rangeContentControlID.Add(contentControl.ID);
                                    continue;
                                }
                            }
                            if (!string.IsNullOrEmpty(item.TupleId))
                            {
                                Mapping tupleItem = mapping.FindMappingByID(item.TupleId);
                                if (tupleItem != null)
                                {
                                    tupleAllCCID.Add(tupleItem.CCid);
                                }
                                else
                                {
                                    isEnableRemove = false;
                                    MessageBoxHelper.Show("您选择的元素不完整");
                                    break;
                                }
                            }
                        }
                        if (isEnableRemove)
                        {
                            // Checked after the loop, so the order in which Word lists the
                            // controls does not matter. Example: a child whose tuple has control
                            // ID T1 passes only if T1 was added to rangeContentControlID as a
                            // tuple lying inside the selection.
                            foreach (string tupleID in tupleAllCCID)
                            {
                                if (rangeContentControlID.FindAll(delegate(string id) { return id == tupleID; }).Count == 0)
                                {
                                    isEnableRemove = false;
                                    MessageBoxHelper.Show("您选择的元素不完整");
                                    break;
                                }

                            }
                        }
                        if (isEnableRemove)     //都合法，可以删除
                        {
                            if (MessageBoxHelper.Show("您确定直接删除当前选中的报告项吗？删除当前选中报告项，请务必慎重！", "删除", MessageBoxButtons.OKCancel, MessageBoxIcon.Stop)== DialogResult.OK)
                            {
                                // Reached only after the user clicks OK; Cancel leaves the
                                // document untouched.
                                WordHelper0.UnlockRangeControl(curRange);

                                curRange.Delete();
                            }

                        }
                        if (!isRecordExist)
                            wordApp.UndoRecord.EndCustomRecord();

                    }
                }
                else
                {
                    curRange.Delete();
                }
            }
            catch (Exception ex)
            {
                // Any exception is only logged here, so the caller never sees a failure.
                LogHelper.LogErrMsg("当前选区不能删除：" + ex);
            }
            finally
            {
                if (curRange != null)
                    curRange.Dispose();
            }
        }



    }
}
