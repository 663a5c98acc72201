/*
 * Handles Word's selection-change event for documents that have an XBRL mapping. When the caret
 * leaves the previously selected mapped content control or table cell, that value is reformatted
 * and synced. Then ResetSelection works out which mapped item, tuple or section the new selection
 * belongs to and stores the item in the shared static PreSelection, which the next event checks
 * against and which is broadcast through the MvvmLight messenger. Enclosing tuples, and sections
 * that are deletable, flexible or switchable, get the floating menu; otherwise it is closed.
 * RegisterEvent must run before UnregisterEvent, because it sets the static wordApp.
 */
using PRILATO.Common;
using PRILATO.Common.Utils;
using static PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using GalaSoft.MvvmLight.Messaging;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLKernel;
using GarteLix.Addin.Messaging;
using Tuple = PRILATO.Common.XbrlMapping.Tuple;
using Section = PRILATO.Common.XbrlMapping.Section;
using Item = PRILATO.Common.XbrlMapping.Item;
using GlobalHelperModules = NetOffice.WordApi.GlobalHelperModules;

namespace GarteLix.Addin {
	internal class SelectionChangeHandler {
		/// <summary>
		/// Snapshot of a mapped selection. Value holds the control's or cell's Range.Text when
		/// selected, and FormatAndSync compares against it to spot edits.
		/// </summary>
		public class SelectionInfo : IDisposable {
			public Selection Selection;
			public Mapping Mapping;
			public Item ItemMapping;
			public Element Concept;
			public ContentControl SelectedContentControl;
			public Cell SelectedCell;
			public string Value;
			public Document WordDoc;

			/// <summary>
			/// Only the four COM proxies are released; Mapping, ItemMapping and Concept are left
			/// alone.
			/// </summary>
			public void Dispose() {
				Dispose(Selection);
				Dispose(SelectedContentControl);
				Dispose(SelectedCell);
				Dispose(WordDoc);
			}

			/// <summary>
			/// Tolerates null and swallows errors, so one proxy that is already released does not
			/// stop the others from being disposed.
			/// </summary>
			private void Dispose(NetOffice.COMObject obj) {
				if (obj != null) {
					try {
						obj.Dispose();
					}
					catch { }
				}
			}
		}

		/// <summary>
		/// Set by RegisterEvent; UnregisterEvent relies on it having been set there.
		/// </summary>
		static Application wordApp;

		/// <summary>
		/// Last mapped item selection. Written by ResetSelection and read by the next event to
		/// decide whether the caret left it; null when the selection is not on a mapped item with a
		/// known concept.
		/// </summary>
		static SelectionInfo PreSelection;

		/// <summary>
		/// Raised for every accepted selection change, before the old value is formatted.
		/// </summary>
		public static event Action<Selection> OnSelectionChanged;

		/// <summary>
		/// Raised by ResetSelection while it moves the caret itself, so the selection event caused
		/// by that move is ignored.
		/// </summary>
		public static bool TurnOff;

		public static void RegisterEvent() {
			LogHelper.LogDebugMsg("注册选区改变事件");
			wordApp = GlobalHelperModules.GlobalModule.Application;
			wordApp.WindowSelectionChangeEvent += Application_WindowSelectionChangeEvent;
		}

		public static void UnregisterEvent() {
			LogHelper.LogDebugMsg("取消注册选区改变事件");
			wordApp.WindowSelectionChangeEvent -= Application_WindowSelectionChangeEvent;
		}

		/// <summary>
		/// Order matters: the old snapshot is formatted before ResetSelection disposes and replaces
		/// it, and the message goes out last so it carries the new snapshot.
		/// </summary>
		static void Application_WindowSelectionChangeEvent(Selection sel) {
			using (new ProxyCountLogger("Application_WindowSelectionChangeEvent", ProxyCountLogger.Option.WhenCountIncreased)) {
				if (!WordAddinBase.Instance.Application.ScreenUpdating || TurnOff)
					return; // Word 在执行某操作时会产生中间过渡状态的“假”选区改变事件（特征：相关操作中 ScreenUpdating 会改为 False，操作完成后变回 True），应该予以忽略

				if (OnSelectionChanged != null) {
					OnSelectionChanged(sel); // 由外到内
				}

				using (new ProcessTimer(LogHelper, "Application_WindowSelectionChangeEvent")) {
					if (PreSelection != null) {
						bool outOfRange = false;
						// Only the new start position is tested. For a control spanning 100..120,
						// a caret at 120 still counts as inside and 121 counts as outside.
						int newStart = sel.Start;
						if (PreSelection.SelectedContentControl != null) {
							try {
								using (Range range = PreSelection.SelectedContentControl.Range) {
									if (newStart < range.Start || newStart > range.End)
										outOfRange = true;
								}
							}
							catch (Exception ex) {
								// VSTO 加载项宿主关闭过程中，可能会报错：“底层的复合对象已被释放，不应再访问该对象”
								LogHelper.LogErrMsg(ex);
							}
						}
						else if (PreSelection.SelectedCell != null) {
							try {
								using (Range range = PreSelection.SelectedCell.Range) {
									// Cells use >= on End, so for a cell spanning 50..60 a caret
									// at 60 already counts as having left it.
									if (newStart < range.Start || newStart >= range.End)
										outOfRange = true;
								}
							}
							catch (Exception ex) {
								// VSTO 加载项宿主关闭过程中，可能会报错：“底层的复合对象已被释放，不应再访问该对象”
								LogHelper.LogErrMsg(ex);
							}
						}

						// Formatting uses the old snapshot's proxies, which are still alive at
						// this point.
						if (outOfRange)
							FormatAndSync(PreSelection);
					}

					using (new ProcessTimer(LogHelper, "ResetSelection")) {
						ResetSelection(sel);
					}

					// Sent even when PreSelection is null, so listeners also learn that no mapped
					// item is selected.
					Messenger.Default.Send(new SelectedMappingChangedMessage() { SelectionInfo = PreSelection });
				}
			}
		}

		/// <summary>
		/// Sorts the selection into three cases: a content control is selected, a single table cell
		/// is selected, or the caret lies inside nested controls. Only mapped items whose concept
		/// exists in the taxonomy become the new PreSelection. Any exception ends the method
		/// quietly.
		/// </summary>
		private static void ResetSelection(Selection sel) {
			try {
				if (PreSelection != null) {
					try {
						// The old snapshot's COM proxies are released before anything else, so
						// PreSelection never points at disposed objects.
						PreSelection.Dispose();
					}
					catch (Exception ex) {
						LogHelper.LogErrMsg(ex);
					}
					PreSelection = null;
				}

				Document doc = sel.Document;
				Mapping mapping = DocumentInfo.Get(doc).Mapping;
				if (mapping == null) {
					FloatingMenu.CloseMenu(doc);

					sel.Dispose();
					return;
				}

				bool shouldKeepSelection = false;

				using (Range range = sel.Range) {
					bool isCell = false;
					try {
						// isCell is true only for exactly one cell. Reading Cells outside a table
						// can throw, which leaves isCell false.
						if (range.Cells.Count == 1) {
							isCell = true;
						}
					}
					catch { /* 避免 System.Runtime.InteropServices.COMException (0x800A0186): 集合中没有所需名称的成员。 */ }

					ContentControl rangeParent = null;
					try {
						rangeParent = range.ParentContentControl;
					}
					catch { /* 避免 System.Runtime.InteropServices.COMException (0x800A0186): 集合中没有所需名称的成员。 */ }

					// Stops early when the selection is not a single cell, does not contain
					// exactly one control and has no parent control.
					if (!isCell && range.ContentControls.Count != 1 && rangeParent == null) {
						FloatingMenu.CloseMenu(doc);

						sel.Dispose();
						return;
					}

					// Fallbacks when the range holds no control: first an ancestor whose tag
					// starts with CHBX_, then the parent control if its range lies within the
					// selected first cell.
					ContentControl selectedContentControl = WordHelper.GetSelectedFirstContentControl(range);
					if (selectedContentControl == null) {
						ContentControl parentCC = WordHelper.GetParentControl(sel);
						if (parentCC != null) {
							ContentControl choiceGroup = TryGetAncestorCHBXWrappingCC(parentCC);
							if (choiceGroup != null) {
								selectedContentControl = choiceGroup;
							}
							else if (isCell && parentCC.Range.InRange(sel.Cells[1].Range)) {
								// 顶格选中表格内容控件（而未先选中控件的下一个段落标记）：sel.Range.Information[Information:父控件(nWrdInCell)] 不会变化：0 => -1
								// 顶格选中表格内容控件（而未先选中控件的下一个段落标记）然后点击除段间距以外的外观标签时（段前分页符10 => 不段前分页4）：sel.Range.Information[Information:父控件(nWrdInCell)] = -1，而 range.ContentControls.Count 和 sel.Cells.Count 均 = 1，非常难以区分，此情况下文件摘要窗口切标签会报错（导航任务窗格就不会，说不定它俩就是如此设计），还好 FormatAndSync(PreSelection); 会修复文档环境
								selectedContentControl = parentCC;
							}
						}
					}

					if (selectedContentControl != null) {
						// True when a menu was shown for an enclosing tuple or section; in that
						// case sel is kept instead of disposed below.
						shouldKeepSelection = GetWrappingSection(sel, mapping);

						Item itemMapping = mapping.GetMappingById(selectedContentControl.Tag) as Item;
						if (itemMapping == null) {
							// When the tag maps to no item, the first check-box control inside a
							// CHBX_ control takes its place and is looked up by its own tag.
							if (selectedContentControl.Tag != null && selectedContentControl.Tag.StartsWith("CHBX_")) {
								using (ContentControls ccs = selectedContentControl.Range.ContentControls) {
									foreach (ContentControl cc in ccs) {
										if (cc.Type == WdContentControlType.wdContentControlCheckBox) {
											// 如果 range 内部是一个复选框控件
											selectedContentControl = cc;
											WordHelper.ResetParentObject(selectedContentControl, sel);
											itemMapping = mapping.GetMappingById(selectedContentControl.Tag) as Item;
											break;
										}
									}
								}
							}
						}

						if (itemMapping != null) {
							Element concept = mapping.Taxonomy.GetElement(itemMapping.Concept);
							if (concept != null) {
								PreSelection = new SelectionInfo() {
									ItemMapping = itemMapping,
									Mapping = mapping,
									Concept = concept,
									SelectedContentControl = selectedContentControl,
									Value = selectedContentControl.Range.Text,
									Selection = sel,
									WordDoc = doc
								};

								// Re-parenting the proxies lets DisposeChildInstances on sel and
								// doc free their other children while keeping the control and
								// document that PreSelection holds.
								selectedContentControl.ParentObject.RemoveChildObject(selectedContentControl);
								doc.ParentObject.RemoveChildObject(doc);
								sel.DisposeChildInstances();
								doc.DisposeChildInstances();
								sel.AddChildObject(selectedContentControl);
								selectedContentControl.ParentObject = sel;
							}
							else {
								if (!shouldKeepSelection)
									sel.Dispose();
							}
						}
						else {
							if (!shouldKeepSelection)
								sel.Dispose();
						}
					}
					else if (isCell) {
						try {
							// A single-cell selection outside any table is treated like an
							// unmapped selection.
							if (!range.Tables.Any()) {
								FloatingMenu.CloseMenu(doc);

								sel.Dispose();
								return;
							}
						}
						catch {
							FloatingMenu.CloseMenu(doc);

							sel.Dispose();
							return;
						}

						Placeholder phMapping = null;
						Tuple tupleMapping = null;
						Item itemMapping = null;
						ContentControl tupleCC = null;
						Cell phCell = null;

						Table table = range.Tables[1];
						Cell cell = range.Cells[1];
						int colIdx = cell.ColumnIndex;
						int rowIdx = cell.RowIndex;
						// In non-uniform tables the column index is adjusted through the cache so
						// it can be compared with the adjusted columns of PlaceholderY controls
						// below.
						int adjColIdx = colIdx;
						UnuniformedTableCache utCache = null;
						if (!table.Uniform) {
							utCache = UnuniformedTableCache.Get(doc);
							UnuniformedTableCache.TableCache tableCache = utCache.GetTableCache(table);
							adjColIdx = tableCache.GetAdjColIndex(rowIdx, colIdx);
						}
						using (new ProcessTimer(LogHelper, "InnerTimer-GetItemInCell")) {
							Range rowRange = cell.Range;
							// The whole row is scanned for a placeholder label cell and for a
							// tuple that starts in this row.
							rowRange.Expand(WdUnits.wdRow);
							using (ContentControls ccsInRow = rowRange.ContentControls) {
								foreach (ContentControl cc in ccsInRow) {
									string tag = cc.Tag;
									if (tag != null) {
										if (tag.StartsWith(MappingElementType.Placeholder.ToString())) {
											// 不推荐 TARGET 为 Row 但 Label_Column 却在表格首列之外的结构
											using (Cells cells = cc.Range.Cells) {
												if (cells.Count == 1) {
													Cell ccCell = cells[1];
													// Only a placeholder in the same row and in a column
													// left of the selected cell counts as the row label.
													if (ccCell.RowIndex == rowIdx && ccCell.ColumnIndex < colIdx) {
														phMapping = mapping.GetMappingById(tag) as Placeholder; // 理论上同行的占位符都一样，见 FilePanel.TaxonomyRender.cs RenderTable()
														phCell = ccCell;
														WordHelper.ResetParentObject(ccCell, range); // 在单元格上右击时，由于选区未变化，不会触发 ResetSelection 函数中的善后工作
													}
												}
											}
										}
										else if (tag.StartsWith(MappingElementType.Tuple.ToString())) {
											// 不推荐一个表格行表示两个及以上元组的结构，此处不考虑内部没有项目的元组
											if (rowIdx == (int)cc.Range.Information(WdInformation.wdStartOfRangeRowNumber)) {
												Tuple tuple = mapping.GetMappingById(tag) as Tuple;
												if (tuple != null) {
													tupleMapping = tuple;
													tupleCC = cc;
													tupleCC.ParentObject.RemoveChildObject(tupleCC); // 防止 floatingMenu 被误 Dispose
													tupleCC.DisposeChildInstances();
												}
											}
										}
									}
								}
							}

							// Candidate items come from the tuple or, failing that, from the
							// placeholder's parent.
							IList<MappingElementBase> children = null;
							if (tupleMapping != null) {
								children = tupleMapping.Children;
							}
							else if (phMapping != null && phMapping.Parent != null) {
								children = phMapping.Parent.Children;
							}

							// children 不为空则已找到父元组 or 占位符
							if (children != null) {
								Range tableRange = table.Range;

								foreach (MappingElementBase child in children) {
									if (child is Item item) {
										// 支持 TARGET 为 Column 且 Label_Row 在表格行之外的结构
										if (phMapping != null && item.PlaceholderX != phMapping.Id) {
											continue;
										}

										// Column match: for example, a selected cell at adjusted
										// column 3 matches an item whose PlaceholderY control sits
										// in column 3 of the same table.
										if (!string.IsNullOrEmpty(item.PlaceholderY)) {
											ContentControls ccs = doc.SelectContentControlsByTag(item.PlaceholderY);
											foreach (ContentControl cc in ccs) {
												using (Range rng = cc.Range) {
													int refColIdx = rng.Cells[1].ColumnIndex;
													if (utCache != null) {
														refColIdx = utCache.GetAdjustedColIndex(cc, refColIdx);
													}
													if (rng.InRange(tableRange) && refColIdx == adjColIdx) {
														itemMapping = item;
														// This leaves only the loop over controls; the check
														// below ends the loop over children.
														break;
													}
												}
											}
										}
										else {
											// 如果标签行是项目控件在本行前面列
											if (phCell != null && colIdx == phCell.ColumnIndex + 1) {
												itemMapping = item;
											}
										}
									}

									if (itemMapping != null) {
										break;
									}
								}
							}
						}

						if (tupleMapping != null) {
							int selStart = sel.Start;
							int selEnd = sel.End;
							int ccEnd = tupleCC.Range.End;
							// A collapsed caret past the tuple's end is moved one step left.
							// TurnOff is raised so the event this move causes is ignored, and
							// finally clears it even if the move fails.
							if (selStart == selEnd && selStart > ccEnd) {
								TurnOff = true;
								try {
									sel.MoveLeft();
								}
								finally {
									TurnOff = false;
								}
							}

							FloatingMenu.ShowMenu(tupleCC, tupleMapping);
						}
						else {
							shouldKeepSelection = GetWrappingSection(sel, mapping);
						}

						if (itemMapping != null) {
							Element concept = mapping.Taxonomy.GetElement(itemMapping.Concept);
							// Unknown concept: no snapshot is stored and the menu state set above
							// stays.
							if (concept == null) {
								try {
									if (!shouldKeepSelection)
										sel.Dispose();
								}
								catch { }
								return;
							}

							PreSelection = new SelectionInfo() {
								ItemMapping = itemMapping,
								Concept = concept,
								Mapping = mapping,
								SelectedCell = cell,
								Value = cell.Range.Text,
								Selection = sel,
								WordDoc = doc
							};

							// Same re-parenting as for controls, so the kept cell and document
							// survive the child disposal.
							cell.ParentObject.RemoveChildObject(cell);
							doc.ParentObject.RemoveChildObject(doc);
							sel.DisposeChildInstances();
							sel.AddChildObject(cell);
							cell.ParentObject = sel;
							cell.DisposeChildInstances();
							doc.DisposeChildInstances();
						}
						else {
							try {
								if (!shouldKeepSelection)
									sel.Dispose();
							}
							catch { }
						}
					}
					else {
						// Walks outward through parent controls and stops at the first tuple or
						// section. Each mapped item found on the way replaces PreSelection, so the
						// outermost item below that tuple or section wins.
						ContentControl parentCC = WordHelper.GetParentControl(sel);
						Tuple tupleMapping = null;
						Section sectionMapping = null;
						ContentControl tupleCC = null;
						ContentControl sectionCC = null;
						bool outerCCFound = false;

						while (parentCC != null) {
							MappingElementBase elemMapping = mapping.GetMappingById(parentCC.Tag);

							if (elemMapping is Tuple tuple) {
								tupleMapping = tuple;
								tupleCC = parentCC;
								break;
							}

							if (elemMapping is Section sec) {
								sectionMapping = sec;
								sectionCC = parentCC;
								break;
							}

							if (elemMapping is Item item) {
								Element concept = mapping.Taxonomy.GetElement(item.Concept);
								if (concept != null) {
									PreSelection = new SelectionInfo() {
										ItemMapping = item,
										Mapping = mapping,
										Concept = concept,
										SelectedContentControl = parentCC,
										Selection = sel,
										WordDoc = doc
									};

									WordHelper.ResetParentObject(parentCC, sel);
									outerCCFound = true;
								}
							}

							parentCC = parentCC.ParentContentControl;
						}

						// A tuple always gets the menu. A section gets it only when deletable,
						// flexible, or when both SwitchGroup and SwitchCase are set, since &&
						// binds tighter than ||.
						if (tupleMapping != null) {
							tupleCC.ParentObject.RemoveChildObject(tupleCC); // 防止 floatingMenu 被误 Dispose
							FloatingMenu.ShowMenu(tupleCC, tupleMapping);
						}
						else if (sectionMapping != null
							&& (sectionMapping.Deletable || sectionMapping.Flexible || !string.IsNullOrEmpty(sectionMapping.SwitchGroup) && !string.IsNullOrEmpty(sectionMapping.SwitchCase))) {
							sectionCC.ParentObject.RemoveChildObject(sectionCC); // 防止 floatingMenu 被误 Dispose
							FloatingMenu.ShowMenu(sectionCC, sectionMapping);
						}
						else {
							// sel is kept when a wrapping menu was shown or an item snapshot now
							// holds it.
							if (!GetWrappingSection(sel, mapping) && !outerCCFound) {
								try {
									sel.Dispose();
								}
								catch { }
							}
						}
					}
				}
			}
			catch { }
		}

		/// <summary>
		/// Returns the control itself or its nearest ancestor whose tag starts with CHBX_, or null
		/// when none does.
		/// </summary>
		private static ContentControl TryGetAncestorCHBXWrappingCC(ContentControl contentControl) {
			if (contentControl.Tag != null && contentControl.Tag.StartsWith("CHBX_")) {
				return contentControl;
			}

			ContentControl parentCC = contentControl.ParentContentControl;
			while (parentCC != null) {
				if (parentCC.Tag != null && parentCC.Tag.StartsWith("CHBX_")) {
					return parentCC;
				}
				parentCC = parentCC.ParentContentControl;
			}

			return null;
		}

		/// <summary>
		/// Starts at the first control in the selection, or the parent control, and climbs until a
		/// tuple or a qualifying section is found. Null tags and other mappings are skipped. Shows
		/// the menu and returns true on a match; otherwise closes the menu and returns false.
		/// </summary>
		private static bool GetWrappingSection(Selection sel, Mapping mapping) {
			Range range = sel.Range;
			ContentControl wrappingCC = WordHelper.GetSelectedFirstContentControl(range);
			if (wrappingCC == null) wrappingCC = WordHelper.GetParentControl(sel);
			MappingElementBase mapping_ = null;
			ContentControl wrappingCC_ = null;
			while (mapping_ == null && wrappingCC != null) {
				string tag = wrappingCC.Tag;
				if (tag != null) {
					MappingElementBase tempMapping = mapping.GetMappingById(tag);
					if (tempMapping != null) {
						if (tempMapping.ElementType == MappingElementType.Tuple) {
							mapping_ = tempMapping;
							wrappingCC_ = wrappingCC;
						}
						else if (tempMapping is Section sectionMapping
							&& (sectionMapping.Deletable || sectionMapping.Flexible || !string.IsNullOrEmpty(sectionMapping.SwitchGroup) && !string.IsNullOrEmpty(sectionMapping.SwitchCase))) {
							mapping_ = sectionMapping;
							wrappingCC_ = wrappingCC;
						}
					}
				}
				if (mapping_ == null) wrappingCC = wrappingCC.ParentContentControl;
			}

			if (mapping_ != null) {
				// Detached so that later disposal of the selection's children does not release the
				// control the menu uses.
				wrappingCC_.ParentObject.RemoveChildObject(wrappingCC_);
				FloatingMenu.ShowMenu(wrappingCC_, mapping_);
				return true;
			}
			else {
				FloatingMenu.CloseMenu(sel.Document);
				return false;
			}
		}

		/// <summary>
		/// Resolves decimals, format and unit from the item, concept and document settings, then
		/// reformats the stored cell or control; a cell takes precedence. Blank text, "0", or text
		/// made only of underscores after trimming (e.g. " __ ") is skipped.
		/// </summary>
		public static void FormatAndSync(SelectionInfo selInfo) {
			try {
				ItemFormat? usedConceptFormat = null;
				ItemUnit? usedConceptUnit = null;
				int? usedDecimals = null;

				CustomFormatSettings cfs = DocumentInfo.Get(selInfo.WordDoc).FormatSettings;
				ItemFormatHelper.GetDecimalsAndFormat(selInfo.ItemMapping, selInfo.Concept, cfs,
					out usedDecimals,
					out usedConceptFormat,
					out usedConceptUnit);

				if (selInfo.SelectedCell != null) {
					string cellValue = WordHelper.GetCellValue(selInfo.SelectedCell);
					if (string.IsNullOrEmpty(cellValue))
						return;

					string trimmedCellValue = cellValue.Trim();
					if (string.IsNullOrEmpty(trimmedCellValue) || trimmedCellValue == "0")
						return;

					if (trimmedCellValue.Trim('_').Length == 0)
						return;

					string displayStr;
					if (ItemFormatHelper.TryFormatToDisplay(cellValue, selInfo.Concept, selInfo.Mapping.Taxonomy,
						usedDecimals,
						usedConceptFormat,
						out displayStr)) {
						// Changed text is written back and synced with the new display string.
						if (cellValue != displayStr) {
							WordHelper.SetCellValue(selInfo.SelectedCell, displayStr, true, true);
							ConsistenceHelper.Sync(selInfo.WordDoc, selInfo.ItemMapping, displayStr);
						}
						else {
							// Unchanged formatting still syncs when Range.Text differs from Value,
							// both read the same way, meaning the user edited it.
							string newCellValue = selInfo.SelectedCell.Range.Text;
							if (newCellValue != selInfo.Value) {
								ConsistenceHelper.Sync(selInfo.WordDoc, selInfo.ItemMapping, displayStr);
							}
						}
					}
					else {
						// The failing cell is reselected so the user lands on the bad value when
						// the message appears.
						selInfo.SelectedCell.Select();
						PRILATO.Common.WordAddin.MessageBoxHelper.Show("格式不正确，请检查！");
					}
				}
				else if (selInfo.SelectedContentControl != null) {
					string value = selInfo.SelectedContentControl.Range.Text;
					if (string.IsNullOrEmpty(value))
						return;

					string trimmedValue = value.Trim();
					if (string.IsNullOrEmpty(trimmedValue) || trimmedValue == "0")
						return;

					if (trimmedValue.Trim('_').Length == 0)
						return;

					string displayStr;
					if (ItemFormatHelper.TryFormatToDisplay(value, selInfo.Concept, selInfo.Mapping.Taxonomy,
						usedDecimals,
						usedConceptFormat,
						out displayStr)) {
						if (value != displayStr) {
							selInfo.SelectedContentControl.Range.Text = displayStr;
							ConsistenceHelper.Sync(selInfo.WordDoc, selInfo.ItemMapping, displayStr);
						}
						else {
							string newValue = selInfo.SelectedContentControl.Range.Text;
							if (newValue != selInfo.Value) {
								ConsistenceHelper.Sync(selInfo.WordDoc, selInfo.ItemMapping, displayStr);
							}
						}
					}
					else {
						// The control's range is reselected before the warning, as for cells.
						selInfo.SelectedContentControl.Range.Select();
						PRILATO.Common.WordAddin.MessageBoxHelper.Show("格式不正确，请检查！");
					}
				}
			}
			catch (Exception ex) {
				// Errors are logged and not rethrown, so the selection event continues.
				LogHelper.LogErrMsg(ex);
			}
		}
	}
}
