/*
 * Applies a checkbox switch's value to the sections linked to it in the document's mapping.
 * Register subscribes to CheckBoxHandler.CheckBoxStatusChanged; each change runs
 * OnSwitcherValueChanged for the switch control, then closes the floating menu of the active
 * document. For each linked section, a flexible section that is the switch's parent toggles
 * between its suit and no-suit forms, while a deletable section is deleted when the switch is
 * cleared to false. Once the loop ends, a true or null value recovers the deletable sections.
 */
using static PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Section = PRILATO.Common.XbrlMapping.Section;

namespace GarteLix.Addin
{
    internal class LinkedSectionHandler
    {
        public static void Register()
        {
            CheckBoxHandler.CheckBoxStatusChanged += OnCheckBoxStatusChanged;
        }

        public static void Unregister()
        {
            CheckBoxHandler.CheckBoxStatusChanged -= OnCheckBoxStatusChanged;
        }

        private static void OnCheckBoxStatusChanged(CheckBoxStatusChangedEventArgs args)
        {
            OnSwitcherValueChanged(args.CCTrue, args.CheckStatus);

            using (Document doc = WordHelper.TryGetActiveWordDocument(WordAddinBase.Instance.Application))
            {
                if (doc != null)
                    FloatingMenu.CloseMenu(doc);
            }
        }

        //控制可选section
        public static void OnSwitcherValueChanged(ContentControl switcherCC, bool? value)
        {
            using (Range range = switcherCC.Range)
            {
                Document wordDoc = range.Document;
                Mapping mapping = DocumentInfo.Get(wordDoc).Mapping;
                // Documents without a mapping are ignored.
                if (mapping == null) return;

                //选框不存在的时候可能为null
                if(string.IsNullOrEmpty(switcherCC.Tag)) return;
                // The switch's Tag is a mapping id; ids that do not resolve to an Item are
                // ignored.
                Item item = mapping.GetMappingById(switcherCC.Tag) as Item;
                if (item == null) return;

                // Every section change happens inside the TurnoffTrackVersion scope for this
                // document.
                using (new TurnoffTrackVersion(wordDoc))
                {
                    //可选section
                    if (item.LinkTo != null)
                    {
                        //开/关所有link到该开关的CC
                        List<ContentControl> linkedCCs = MappingUtils.TryGetLinkedCCs(switcherCC, mapping);
                        foreach (ContentControl section in linkedCCs)
                        {
                            if (section.Tag == null) continue;

                            Section sectionObj = mapping.GetMappingById(section.Tag) as Section;
                            if (sectionObj == null) { Debug.Fail("switch CC的对应单元格应该是section，否则就有bug"); continue; }

                            //section的显示与该开关相反
                            if (sectionObj.Flexible && item.Parent == sectionObj)
                            {
                                if (value == false)
                                {
                                    bool b;
                                    FlexibleSectionHelper.SwitchToNoSuit(section, out b);
                                }
                                else
                                {
                                    bool b;
                                    FlexibleSectionHelper.SwitchToSuit(section, out b);
                                }
                            }
                            else if(sectionObj.Deletable)
                            {
                                //section的显示与该开关相同 * 原有的隐藏方案会误改文档顺序!! * 由于可选区域顺序问题再次全部改成直接删除CC的方式
                                if (value == false)
                                    DeletableSectionHelper.DeleteSection(section);
                            }
                        }

                        // Null, an unset box, counts as checked, so recovery runs once per change,
                        // not once per section.
                        if (value != false)
                        {
                            //选中或设置为空时重新出现deletable section
                            bool b;
                            DeletableSectionHelper.RecoverSection(item, switcherCC, out b);
                        }
                    }
                }
            }
        }
    }
}
