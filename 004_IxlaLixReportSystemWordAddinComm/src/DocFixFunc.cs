/*
 * Repairs two kinds of content-control damage in report documents and writes each successful step
 * or failure to the add-in log. Both static methods use XbrlMapping to turn an XBRL element name
 * into content-control IDs. They then look those IDs up in the dictionary from
 * WordHelper.GetAllContentControlsDic. Neither method depends on the other, so they can be called
 * in any order.
 */
using GalaSoft.MvvmLight.Messaging;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using XBRLKernel;
using Application = NetOffice.WordApi.Application;
using Document = NetOffice.WordApi.Document;
using Range = NetOffice.WordApi.Range;
using XBRLKernel.Common;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
        public class DocFixFunc
        {
            /// <summary>
            /// Looks for the content control mapped to the FCQKMingXi element and acts only when
            /// that control holds real text equal to XuanZe0Label. In that case it rebuilds the
            /// control's list so that it holds exactly two entries and selects the second one. Any
            /// exception is caught and logged, so the caller never sees an error from this repair.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            [SuppressMessage("ReSharper", "InconsistentNaming", Justification = "兼容会计报表小工具")]
            public static void TryFixFenCengQingKuang(Document doc)
            {
                try
                {
                    var xm = new XbrlMapping(doc);
                    var rule = xm.ItemMappings.FirstOrDefault(m => m.EleName == Strings.FCQKMingXi_EleName);
                    if (rule != null)
                    {
                        var id = rule.CCid;
                        ContentControl cc;
                        // A control that shows placeholder text is skipped even if the text
                        // matches, so only a value a user actually chose is rewritten.
                        if (WordHelper.GetAllContentControlsDic(doc).TryGetValue(id, out cc) && !cc.ShowingPlaceholderText && cc.Range.Text == Strings.XuanZe0Label)
                        {
                            // The lock flags are saved first because both must be cleared before
                            // the entries can be edited, and the original settings are put back
                            // afterwards.
                            var lock1 = cc.LockContentControl;
                            var lock2 = cc.LockContents;
                            cc.LockContentControl = false;
                            cc.LockContents = false;
                            cc.DropdownListEntries.Clear();
                            cc.DropdownListEntries.Add(Strings.XuanZe1Label);
                            cc.DropdownListEntries.Add(Strings.XuanZe2Label);
                            // Word collections are 1-based, so index 2 selects the second entry
                            // just added, XuanZe2Label.
                            cc.DropdownListEntries[2].Select();
                            cc.LockContentControl = lock1;
                            cc.LockContents = lock2;
                            LogHelperLocator.LogHelper.LogInfoMsg("成功修复分层情况表-明细表格-复选引起的打开报错问题");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "分析不足模块报错了");
                }
            }
            /// <summary>
            /// Runs only when the attached template's name contains
            /// ZhongXiaoGongYeQiYeMingXi_TempName. For each combo box, drop-down or check box
            /// mapped to the element, it strips FloatingChar from the first cell of the control's
            /// row when the control sits in a table. It then removes RemoveParagraphLabel from the
            /// first paragraph of the control that the first matching ruler link points to.
            /// Exceptions are logged, not rethrown.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            [SuppressMessage("ReSharper", "InconsistentNaming")]
            public static void TryFixShiFouCunZaiZhongDaSuSongZhongCaiShiXiang(Document doc)
            {
                try
                {
                    var template = doc.AttachedTemplate as NetOffice.WordApi.Template;
                    if (template.Name.Contains(Strings.ZhongXiaoGongYeQiYeMingXi_TempName))
                    {
                        var report = new XbrlMapping(doc);
                        var ccs = report.GetCCidFromEleName(Strings.ShiFouCunZaiZhongDaSuSongZhongCaiShiXiang_EleName);
                        var all = WordHelper.GetAllContentControlsDic(doc);
                        if (ccs != null && ccs.Count > 0)
                        {
                            foreach (var item in ccs)
                            {
                                ContentControl cc;
                                if (all.TryGetValue(item, out cc)
                                    && (cc.Type == WdContentControlType.wdContentControlComboBox
                                        || cc.Type == WdContentControlType.wdContentControlDropdownList
                                        || cc.Type == WdContentControlType.wdContentControlCheckBox))
                                {
                                    // The range proxy is disposed after the table check so the COM
                                    // reference is released before the ruler lookup.
                                    using (var range = cc.Range)
                                    {
                                        if ((bool)range.Information(WdInformation.wdWithInTable))
                                        {
                                            // Rows[1].Cells[1] is the first cell of the first row
                                            // that the control's range touches, and both indexes
                                            // are 1-based.
                                            var text = range.Rows[1].Cells[1].Range.Text;
                                            if (text.Contains(Strings.FloatingChar))
                                            {
                                                range.Rows[1].Cells[1].Range.Text = text.Replace(Strings.FloatingChar, Strings.EmptyString);
                                            }
                                        }
                                    }
                                    
                                    var rule = new XbrlRule(doc);
                                    if (rule.RulerLinks != null)
                                    {
                                        // Only the first link whose FromCC equals this control's
                                        // ID is followed, so any other links from the same control
                                        // are ignored.
                                        var rl = rule.RulerLinks.FirstOrDefault(l => l.FromCC == cc.ID);
                                        ContentControl cc2;
                                        if (rl != null && all.TryGetValue(rl.ToCC, out cc2))
                                        {
                                            using (var r = cc2.Range.Paragraphs[1].Range)
                                            {
                                                if (r.Text.Contains(Strings.RemoveParagraphLabel))
                                                {
                                                    using (var find = r.Find)
                                                    {
                                                        // The eight Type.Missing arguments leave MatchCase
                                                        // through Format at Word's defaults. ReplaceWith is
                                                        // the empty string and wdReplaceAll removes every
                                                        // match in the paragraph.
                                                        find.Execute(Strings.RemoveParagraphLabel, 
                                                            Type.Missing,Type.Missing,Type.Missing,Type.Missing,
                                                            Type.Missing,Type.Missing,Type.Missing,Type.Missing,
                                                            Strings.EmptyString, WdReplace.wdReplaceAll);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "修复重大损失重采事项时碰到错误");
                }
            }
        }
}
