/*
 * Replaces a Word content control with a building block whose name is derived from a mapping
 * element's id, looked up against the template file named in the document's config. Switch
 * resolves the block first and throws if it is missing, so the control is deleted only once a
 * replacement has been found.
 */
using System;
using System.Linq;
using NetOffice.WordApi;
using System.IO;
using System.Linq.Expressions;
using PRILATO.Common.XbrlMapping;
using static PRILATO.Common.Utils.Logger;
using System.Windows;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using System.Runtime.CompilerServices;

namespace GarteLix.Addin
{
    class SwitchableSectionHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Switch(ContentControl currentControl, MappingElementBase switchTo)
        {
            using (new TurnOffContentControlAddFobidden())
            {
                using (Range currentRange = currentControl.Range)
                {
                    var wordDoc = currentRange.Document;

                    var mappingId = switchTo.Id;
                    // A failed lookup logs, then throws before any deletion, leaving the document
                    // unchanged.
                    var buildingBlock = GetBuildingBlockByMappingId(wordDoc, mappingId);
                    if (buildingBlock == null)
                    {
                        LogHelper.LogErrMsg("<<没有在模板中找到对应的对象，mappingId=%s>>", mappingId);
                        throw new Exception("<<在Word中切换表格时出错>>");
                    }

                    // currentRange was taken before the control is deleted, and the block is
                    // inserted into that same range.
                    using (new CustomRecord("SwitchableSectionHelper.Switch"))
                    {

                        //删掉当前的Controll
                        WordHelper.DeleteContentControl(currentControl);

                        //添加指定的
                        buildingBlock.Insert(currentRange);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static BuildingBlock GetBuildingBlockByMappingId(Document wordDoc, string mappingId)
        {
            // Every "DataSource." is removed, then only the last dot segment is kept:
            // "DataSource.Report.Table1" becomes "Report.Table1", then "Table1".
            var wordTemplateId = mappingId.Replace("DataSource.", "");
            if (wordTemplateId.Contains('.'))
            {
                wordTemplateId = wordTemplateId.Split(new char[] { '.' }).Last();//取name最后一个
            }

            var config = DocumentInfo.Get(wordDoc).Config;
            // The template path joins the DllPathHelper location, the template folder name and the
            // config's template file name.
            var templatePath = Path.Combine(DllPathHelper.GetDllLocation(),
                GarteLixHelper.TemplateFolderName,
                config.WordTemplateFileName);

            return WordHelper.GetBuildingBlock(wordDoc, wordTemplateId, templatePath);
        }
    }
}
