/*
 * Wraps one entry of the document outline as a bindable tree node. The constructor recursively
 * turns a HierarchicalHeaderInfo into one HeaderModel per header and links each child back to its
 * parent. A node's behaviour comes from its HeaderBase: only SectionInfo headers carry a
 * SectionType flag set, and the Visibility properties derive menu commands from those flags and
 * the Deleted state. For Section or Tuple mappings with a switch group, the constructor collects
 * the mapping elements of that kind that share the group into SwitchableSections, which are
 * exposed through four fixed slots. Most derived properties raise no notifications themselves, so
 * Refresh re-announces them after the header changes.
 */
using static PRILATO.Common.WordAddin.DocumentMap;
using PRILATO.Common.XbrlMapping;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using GalaSoft.MvvmLight;
using PRILATO.Common.WordAddin;

namespace GarteLix.Addin
{
    public class HeaderModel : ObservableObject
    {
        /// <summary>
        /// The outline entry this node stands for. Every derived property reads it, and IsDeleted
        /// dereferences it during construction, so it must not be null.
        /// </summary>
        internal HeaderBase Header { get; private set; }

        /// <summary>
        /// One option in a switch group: the label to show, the mapping element it selects, and
        /// whether it is the current section's own element.
        /// </summary>
        public class SwitchCase : ObservableObject
        {
            public bool isChecked;
            /// <summary>
            /// Raises a change notification only when the value differs; writing the public
            /// isChecked field directly skips the notification.
            /// </summary>
            public bool IsChecked
            {
                get { return isChecked; }
                set
                {
                    if (isChecked == value) return;
                    isChecked = value;
                    RaisePropertyChanged(() => IsChecked);
                }
            }


            public string Label { get; set; }
            internal MappingElementBase MappingEle { get; set; }
        }

        /// <summary>
        /// Builds the whole subtree eagerly. Every node starts expanded, and each child is created
        /// by recursion with its parent field set directly, so no Parent notification fires during
        /// construction.
        /// </summary>
        internal HeaderModel(HierarchicalHeaderInfo headerInfo, Mapping mapping)
        {
            isExpanded = true;
            Header = headerInfo.Header;
            subHeaders = new ObservableCollection<HeaderModel>();
            if (headerInfo.SubHeaders != null)
            {
                foreach (var item in headerInfo.SubHeaders)
                    subHeaders.Add(new HeaderModel(item, mapping) { parent = this });
            }

            // Header must be assigned before this check, because FlexibleOperationVisible reads
            // IsDeleted and SectionType from it. Visible implies a SectionType value, which only a
            // SectionInfo header yields, so the cast below is not null.
            if (FlexibleOperationVisible == Visibility.Visible)
            {
                if (!headerInfo.Header.Deleted)
                    IsSuitable = FlexibleSectionHelper.GetCurrentStatus((headerInfo.Header as SectionInfo).ContentControl);
            }

            //初始化可切换的菜单
            var sec = Header as SectionInfo;
            // Headers that are not SectionInfo get no switch options, which leaves
            // SwitchableSections null.
            if (sec != null)
            {
                var secMapping = sec.Mapping as Section;
                if (secMapping != null)
                {
                    // Both the group and the case name must be non-empty; otherwise the section
                    // stays out of any switch menu.
                    if (!string.IsNullOrEmpty(secMapping.SwitchGroup) && !string.IsNullOrEmpty(secMapping.SwitchCase))
                    {
                        //获取所有可切换
                        var its = mapping.GetMappingElements<Section>();
                        // The query includes the current section itself, so a count above one
                        // means at least one alternative exists. Example: three sections in group
                        // A give three options, with the one whose Id matches marked checked; a
                        // group holding only this section produces no list.
                        var canSwitch = its.Where(t => t.SwitchGroup == secMapping.SwitchGroup);//获取有相同SwitchGroup的对象
                        if (canSwitch.Count() > 1)
                        {
                            var switchList = new List<SwitchCase>();
                            //返回切换菜单数据类型
                            foreach (var m in canSwitch)
                            {
                                // Options keep the order returned by GetMappingElements, and that
                                // order decides which element lands in slots 1 to 4.
                                var sc = new SwitchCase() { Label = m.SwitchCase, MappingEle = m };
                                if (m.Id == secMapping.Id)
                                    sc.IsChecked = true;
                                switchList.Add(sc);
                            }
                            SwitchableSections = switchList;
                        }
                    }
                }
                else
                {
                    // Reached only when the mapping is not a Section; the same grouping is then
                    // tried for Tuple mappings.
                    var tupleMapping = sec.Mapping as PRILATO.Common.XbrlMapping.Tuple;
                    if (tupleMapping != null)
                    {
                        if (!string.IsNullOrEmpty(tupleMapping.SwitchGroup) && !string.IsNullOrEmpty(tupleMapping.SwitchCase))
                        {
                            //获取所有可切换
                            var its = mapping.GetMappingElements<PRILATO.Common.XbrlMapping.Tuple>();
                            var canSwitch = its.Where(t => t.SwitchGroup == tupleMapping.SwitchGroup);//获取有相同SwitchGroup的对象
                            // Same rule as for sections: the tuple itself is counted, so a tuple
                            // that is alone in its group gets no options.
                            if (canSwitch.Count() > 1)
                            {
                                var switchList = new List<SwitchCase>();
                                //返回切换菜单数据类型
                                foreach (var m in canSwitch)
                                {
                                    var sc = new SwitchCase() { Label = m.SwitchCase, MappingEle = m };
                                    if (m.Id == tupleMapping.Id)
                                        sc.IsChecked = true;
                                    switchList.Add(sc);
                                }
                                SwitchableSections = switchList;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Re-announces derived properties that depend on Header or SwitchableSections, so bound
        /// controls reread them after the header's state changes. Properties outside this list,
        /// such as CanDelTuple or the slot labels, are not re-raised here.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged(() => Text);
            RaisePropertyChanged(() => CanDelSection);
            RaisePropertyChanged(() => CanRecoverSection);
            RaisePropertyChanged(() => IsDeleted);
            RaisePropertyChanged(() => SwitchableSection1Visibility);
            RaisePropertyChanged(() => SwitchableSection2Visibility);
            RaisePropertyChanged(() => SwitchableSection3Visibility);
            RaisePropertyChanged(() => SwitchableSection4Visibility);
        }

        /// <summary>
        /// HeaderInfo is tried before SectionInfo; any other header kind has no text and yields
        /// null.
        /// </summary>
        public string Text
        {
            get
            {
                var hdrInfo = Header as HeaderInfo;
                if (hdrInfo != null)
                    return hdrInfo.FormatedText;
                var secInfo = Header as SectionInfo;
                if (secInfo != null)
                    return secInfo.FormatedTitle;
                return null;
            }
        }

        /// <summary>
        /// The constructor writes this field directly through the object initializer, bypassing the
        /// notifying setter.
        /// </summary>
        HeaderModel parent;
        public HeaderModel Parent
        {
            get { return parent; }
            set
            {
                if (parent == value) return;
                parent = value;
                RaisePropertyChanged(() => Parent);
            }
        }

        ObservableCollection<HeaderModel> subHeaders;
        public ObservableCollection<HeaderModel> SubHeaders
        {
            get { return subHeaders; }
            set
            {
                if (subHeaders == value) return;
                subHeaders = value;
                RaisePropertyChanged(() => SubHeaders);
            }
        }

        bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        bool isExpanded;
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (isExpanded == value) return;
                isExpanded = value;
                RaisePropertyChanged(() => IsExpanded);
            }
        }


        /// <summary>
        /// Returns SectionType unchanged unless its enum text contains Rotate. In that case
        /// Flexible|Deletable becomes Flexible and Tuple|Deletable becomes Tuple, dropping the
        /// Deletable flag; any other value is returned as is, and null stays null.
        /// </summary>
        public SectionType? PrimarySectionType
        {
            get
            {
                if (SectionType.HasValue && !SectionType.ToString().Contains("Rotate")) return SectionType;
                // At this point the value is either null or its text contains Rotate.
                if (!SectionType.HasValue) return null;
                if (SectionType == (PRILATO.Common.WordAddin.SectionType.Flexible | PRILATO.Common.WordAddin.SectionType.Deletable))
                    return PRILATO.Common.WordAddin.SectionType.Flexible;
                if (SectionType == (PRILATO.Common.WordAddin.SectionType.Tuple | PRILATO.Common.WordAddin.SectionType.Deletable))
                    return PRILATO.Common.WordAddin.SectionType.Tuple;
                return SectionType;
            }
        }

        /// <summary>
        /// Only SectionInfo headers carry a type. Plain headers report null, which hides every
        /// flag-based command below.
        /// </summary>
        public SectionType? SectionType
        {
            get
            {
                var sec = Header as SectionInfo;
                if (sec != null)
                {
                    return sec.Type;
                }
                return null;
            }
        }

        Visibility visibility;
        public Visibility Visibility
        {
            get
            { return visibility; }
            set
            {
                if (visibility == value) return;
                visibility = value;
                RaisePropertyChanged(() => Visibility);
            }
        }

        bool isSuitable;
        public bool IsSuitable
        {
            get { return isSuitable; }
            set
            {
                if (isSuitable == value) return;
                isSuitable = value;
                RaisePropertyChanged(() => IsSuitable);
                // IsNotSuitable is derived from the same field and has no setter, so it is
                // announced here.
                RaisePropertyChanged(() => IsNotSuitable);
            }
        }

        /// <summary>
        /// Reads the header live, so a change surfaces in bindings only after Refresh.
        /// </summary>
        public bool IsDeleted
        { get { return Header.Deleted; } }

        public bool IsNotSuitable
        { get { return !isSuitable; } }

        /// <summary>
        /// Tuple and Normal sections are excluded first, whatever other flags they have; tuples
        /// have their own CanDelTuple. Example: Flexible|Deletable shows the command, while
        /// Tuple|Deletable, a deleted section or a non-section header hides it.
        /// </summary>
        public Visibility CanDelSection
        {
            get
            {
                if ((SectionType.HasValue && ((SectionType.Value & PRILATO.Common.WordAddin.SectionType.Tuple) > 0 || (SectionType.Value & PRILATO.Common.WordAddin.SectionType.Normal) > 0)))
                    return Visibility.Collapsed;
                var sec = Header as SectionInfo;
                if (sec == null || sec.Deleted)
                    return Visibility.Collapsed;
                if (SectionType.HasValue && ((SectionType.Value & PRILATO.Common.WordAddin.SectionType.Deletable) > 0))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Depends only on Deleted, so plain headers can show it as well.
        /// </summary>
        public Visibility CanRecoverSection
        {
            get
            {
                if (Header.Deleted)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This property also gates the IsSuitable lookup in the constructor.
        /// </summary>
        public Visibility FlexibleOperationVisible
        {
            get
            {
                if (IsDeleted) return Visibility.Collapsed;
                if (SectionType.HasValue && (SectionType.Value & PRILATO.Common.WordAddin.SectionType.Flexible) > 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Unlike the other commands, this ignores whether the header is deleted.
        /// </summary>
        public Visibility DeletableOperationvisible
        {
            get
            {
                if (SectionType.HasValue && (SectionType.Value & PRILATO.Common.WordAddin.SectionType.Deletable) > 0)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// For a non-deleted tuple, a Deletable tuple can always be removed; otherwise removal is
        /// offered unless TupleHelper.IsLastTuple reports true for its content control. The cast is
        /// not null because a SectionType value comes only from a SectionInfo.
        /// </summary>
        public Visibility CanDelTuple
        {
            get
            {
                if (Header.Deleted) return Visibility.Collapsed;
                if (SectionType.HasValue && (SectionType.Value & PRILATO.Common.WordAddin.SectionType.Tuple) > 0)
                {
                    if ((SectionType.Value & PRILATO.Common.WordAddin.SectionType.Deletable) > 0)
                        return Visibility.Visible;
                    else
                    {
                        if (TupleHelper.IsLastTuple((Header as SectionInfo).ContentControl))
                            return Visibility.Collapsed;
                        else
                            return Visibility.Visible;
                    }
                }
                return Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Any non-deleted tuple offers insertion, with no Deletable or last-tuple check.
        /// </summary>
        public Visibility CanInsertTuple
        {
            get
            {
                if (IsDeleted) return Visibility.Collapsed;
                if (SectionType.HasValue && (SectionType.Value & PRILATO.Common.WordAddin.SectionType.Tuple) > 0)
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sections of any other type always get a menu. Plain headers and sections that are
        /// exactly Normal get one only if they have switch options or can be recovered. Otherwise
        /// the result is Hidden, which, unlike Collapsed, keeps the element's layout space.
        /// </summary>
        public Visibility ContextMenuVisibility
        {
            get
            {
                if (SectionType == null || SectionType == PRILATO.Common.WordAddin.SectionType.Normal)
                {
                    if (SwitchableSections == null || SwitchableSections.Count == 0)
                    {
                        if (CanRecoverSection == Visibility.Visible)
                            return Visibility.Visible;
                        else
                            return Visibility.Hidden;
                    }
                    else
                        return Visibility.Visible;
                }
                else
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// Null when the header has no switch group or no alternative. The constructor is the only
        /// code here that sets it, and the setter raises no change notification.
        /// </summary>
        List<SwitchCase> switchableSections;
        public List<SwitchCase> SwitchableSections
        {
            get
            {
                return switchableSections;
            }
            set
            {
                switchableSections = value;
            }
        }

        /// <summary>
        /// Slot n is visible when the header is not deleted and at least n options exist. With
        /// three options, slots 1 to 3 show and slot 4 collapses; options beyond the fourth have no
        /// slot.
        /// </summary>
        public Visibility SwitchableSection1Visibility
        {
            get
            {
                if (IsDeleted) return Visibility.Collapsed;
                if (SwitchableSections == null)
                    return Visibility.Collapsed;
                else if (SwitchableSections.Count > 0)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility SwitchableSection2Visibility
        {
            get
            {
                if (IsDeleted) return Visibility.Collapsed;
                if (SwitchableSections == null)
                    return Visibility.Collapsed;
                else if (SwitchableSections.Count > 1)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility SwitchableSection3Visibility
        {
            get
            {
                if (IsDeleted) return Visibility.Collapsed;
                if (SwitchableSections == null)
                    return Visibility.Collapsed;
                else if (SwitchableSections.Count > 2)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility SwitchableSection4Visibility
        {
            get
            {
                if (IsDeleted) return Visibility.Collapsed;
                if (SwitchableSections == null)
                    return Visibility.Collapsed;
                else if (SwitchableSections.Count > 3)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Label lookups ignore deletion and return null for a missing slot.
        /// </summary>
        public string SwitchableSection1Label
        {
            get
            {
                if (SwitchableSections == null)
                    return null;
                else if (SwitchableSections.Count > 0)
                    return SwitchableSections[0].Label;
                else
                    return null;
            }
        }

        public string SwitchableSection2Label
        {
            get
            {
                if (SwitchableSections == null)
                    return null;
                else if (SwitchableSections.Count > 1)
                    return SwitchableSections[1].Label;
                else
                    return null;
            }
        }

        public string SwitchableSection3Label
        {
            get
            {
                if (SwitchableSections == null)
                    return null;
                else if (SwitchableSections.Count > 2)
                    return SwitchableSections[2].Label;
                else
                    return null;
            }
        }

        public string SwitchableSection4Label
        {
            get
            {
                if (SwitchableSections == null)
                    return null;
                else if (SwitchableSections.Count > 3)
                    return SwitchableSections[3].Label;
                else
                    return null;
            }
        }

        /// <summary>
        /// Reads the option's IsChecked when the property is read. Changes to a SwitchCase raise no
        /// change for this property, and Refresh does not include it.
        /// </summary>
        public bool SwitchableSection1Checked
        {
            get
            {
                if (SwitchableSections == null)
                    return false;
                else if (SwitchableSections.Count > 0)
                    return SwitchableSections[0].IsChecked;
                else
                    return false;
            }
        }

        public bool SwitchableSection2Checked
        {
            get
            {
                if (SwitchableSections == null)
                    return false;
                else if (SwitchableSections.Count > 1)
                    return SwitchableSections[1].IsChecked;
                else
                    return false;
            }
        }

        public bool SwitchableSection3Checked
        {
            get
            {
                if (SwitchableSections == null)
                    return false;
                else if (SwitchableSections.Count > 2)
                    return SwitchableSections[2].IsChecked;
                else
                    return false;
            }
        }

        public bool SwitchableSection4Checked
        {
            get
            {
                if (SwitchableSections == null)
                    return false;
                else if (SwitchableSections.Count > 3)
                    return SwitchableSections[3].IsChecked;
                else
                    return false;
            }
        }
    }
}
