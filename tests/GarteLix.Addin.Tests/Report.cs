using System;
using System.IO;
using GarteLix.Addin;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using PRILATO.Common;
using Xunit;

namespace GarteLix.Addin.Tests
{
    /// <summary>
    /// A report as the add-in sees it: the program folder's config.xml (as shipped) and the template's mapping
    /// (InfoBaseDir/Annual/Annual.Mapping.1.0.xml, on the shipped taxonomy), and a Word
    /// document of the stand-in whose content controls carry the mapping ids as tags and whose XbrlInfo
    /// part names the report. Word is played as the host example does: a new Application, the add-in
    /// connected to it.
    /// </summary>
    internal sealed class Report
    {
        public const string Mapping = @"<?xml version='1.0' encoding='utf-8'?>
<cm:mapping xmlns='http://www.xbrl.org/2003/instance' xmlns:cm='urn:prilato:xbrl-mapping'
            xmlns:link='http://www.xbrl.org/2003/linkbase' xmlns:xlink='http://www.w3.org/1999/xlink'
            xmlns:iso4217='http://www.xbrl.org/2003/iso4217' xmlns:t='http://example.com/xbrl/test'>
  <link:schemaRef xlink:type='simple' xlink:href='http://example.com/xbrl/test.xsd'/>
  <cm:mappings Version='1.0' Key='Annual'>
    <cm:item id='item.CompanyName' Concept='t:CompanyName' ContextRef='D2020'/>
    <cm:item id='item.Assets' Concept='t:Assets' ContextRef='I2020' UnitRef='CNY' Decimals='2'/>
    <cm:item id='item.CurrentAssets' Concept='t:CurrentAssets' ContextRef='I2020' UnitRef='CNY' Decimals='2'/>
    <cm:item id='item.NonCurrentAssets' Concept='t:NonCurrentAssets' ContextRef='I2020' UnitRef='CNY' Decimals='2'/>
    <cm:item id='item.TotalAssets' Concept='t:Assets' ContextRef='I2020' UnitRef='CNY' Decimals='2'/>
    <cm:item id='item.HasNotes' Concept='t:ShareholderName' ContextRef='I2020' LinkTo='sec.Notes'/>
    <cm:section id='sec.Notes' Label='附注' Title='附注' Deletable='True'/>
  </cm:mappings>
  <cm:contexts>
    <context id='I2020'>
      <entity><identifier scheme='http://www.sse.com.cn'>000000</identifier></entity>
      <period><instant>2020-12-31</instant></period>
    </context>
    <context id='D2020'>
      <entity><identifier scheme='http://www.sse.com.cn'>000000</identifier></entity>
      <period><startDate>2020-01-01</startDate><endDate>2020-12-31</endDate></period>
    </context>
  </cm:contexts>
  <cm:units>
    <unit id='CNY'><measure>iso4217:CNY</measure></unit>
  </cm:units>
</cm:mapping>";

        public Application App { get; private set; }
        public GarteLixAddin Addin { get; private set; }
        public Document Doc { get; private set; }

        /// <summary>Writes the template's mapping into the program folder (beside the config.xml the add-in ships).</summary>
        public static void PrepareProgramFolder(string folder, string mapping = Mapping)
        {
            string ext = Directory.CreateDirectory(Path.Combine(folder, "InfoBaseDir", "Annual")).FullName;
            File.WriteAllText(Path.Combine(ext, "Annual.Mapping.1.0.xml"), mapping);
        }

        /// <summary>
        /// Writes a report document file with a Word of its own (no add-in): one paragraph
        /// "id：[control]" per (mapping id, text) pair, and the XbrlInfo of an annual report (code 03)
        /// of 2020 for stock 600000. Returns the file.
        /// </summary>
        public static string CreateFile(string file, params string[] idsAndTexts)
        {
            var app = new Application();
            try
            {
                Document doc = app.Documents.Add();
                new XbrlInfo
                {
                    ReportCode = "03", ReportType = ReportType.Regular, ReportYear = 2020, ZhengQuanDaiMa = "600000",
                    Version = "1.0", Template = "Annual.dotx", GongGaoMingCheng = "年度报告", GongGaoBianHao = "临2021-001"
                }.SaveToWord(doc);
                for (int i = 0; i < idsAndTexts.Length; i += 2)
                    AddControl(doc, idsAndTexts[i] + "：", idsAndTexts[i + 1]).Tag = idsAndTexts[i];
                doc.SaveAs2(file);
                return file;
            }
            finally
            {
                app.Quit();
            }
        }

        /// <summary>
        /// Plays Word as the host example does: a new Word, the add-in connected to it (its
        /// ConnectionError checked), the document file opened.
        /// </summary>
        public static Report Open(string file)
        {
            var report = new Report { App = new Application(), Addin = new GarteLixAddin() };
            report.Addin.Connect(report.App);
            Assert.Null(report.Addin.ConnectionError);
            report.Doc = report.App.Documents.Open(file);
            return report;
        }

        /// <summary>The document's first content control tagged with the mapping id.</summary>
        public ContentControl Control(string id)
        {
            return Doc.SelectContentControlsByTag(id)[1];
        }

        /// <summary>A paragraph "label[control]" at the end; the control shows its placeholder when text is null.</summary>
        public static ContentControl AddControl(Document doc, string label, string text)
        {
            int start = doc.Content.End + label.Length;
            doc.Content.InsertAfter(label + text + "\r");
            return doc.ContentControls.Add(WdContentControlType.wdContentControlText, doc.Range(start, start + (text ?? "").Length));
        }

        public void Quit()
        {
            App.Quit();
        }
    }
}
