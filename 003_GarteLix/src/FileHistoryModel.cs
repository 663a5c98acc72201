/*
 * Wraps a stored FileHistory record as a bindable row for a file history list, raising a change
 * notification whenever a property gets a new value. The constructor always keeps the record and
 * copies its full path into FileName. Only when the record carries XbrlInfo does it go on to fill
 * in the report details: it finds the report configuration for the report code whose Word template
 * name matches, then copies the serial number, report date, year and symbol fields. The Year
 * setter enforces a 1970–3000 range by storing null for anything outside it.
 */
using IxlaLix.ReportSystem.Common;
using IxlaLix.ReportTool;
using IxlaLix.ReportTool.Common;
using IxlaLix.ReportTool.Data;
using IxlaLix.ReportTool.Data.Model;
using IxlaLix.ReportTool.FinancialStatements.Msg;
using IxlaLix.ReportTool.Service;
using fsdk.XBRL.Formula;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Qiniu.Conf;
using Qiniu.IO;
using Qiniu.RS;
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Windows;

namespace GarteLix
{
    public class FileHistoryModel : GalaSoft.MvvmLight.ObservableObject
    {

        string reportType;
        public string ReportType
        {
            get { return reportType; }
            set
            {
                // Each setter returns early on an equal value, so rebinding the same data raises
                // no property-changed event.
                if (reportType == value)
                    return;
                reportType = value;
                RaisePropertyChanged(() => ReportType);
            }
        }

        int? year;
        public int? Year
        {
            get { return year; }
            set
            {
                if (year == value)
                    return;
                // Out-of-range input is stored as null rather than rejected. For example, setting
                // 1900 leaves Year null and still raises a notification if the previous value was
                // not null.
                if (value == null || value < 1970 || value > 3000)
                    year = null;
                else
                    year = value;
                RaisePropertyChanged(() => Year);
            }
        }
        string sn;
        public string SN
        {
            get { return sn; }
            set
            {
                if (sn == value)
                    return;
                sn = value;
                RaisePropertyChanged(() => SN);
            }
        }
        DateTime? reportDate;
        public DateTime? ReportDate
        {
            get { return reportDate; }
            set
            {
                if (reportDate == value)
                    return;
                reportDate = value;
                RaisePropertyChanged(() => ReportDate);
            }
        }
        string fileName;
        public string FileName
        {
            get { return fileName; }
            set
            {
                if (fileName == value)
                    return;
                fileName = value;
                RaisePropertyChanged(() => FileName);
            }
        }

        bool isSelected;
        /// <summary>
        /// 行选中状态
        /// </summary>
        public bool Selected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                RaisePropertyChanged(() => Selected);
            }
        }

        bool isXbrl;
        public bool IsXbrl
        {
            get { return isXbrl; }
            set
            {
                if (isXbrl == value)
                    return;
                isXbrl = value;
                RaisePropertyChanged(() => IsXbrl);
            }
        }

        string symbolCode;
        public string SymbolCode
        {
            get { return symbolCode; }
            set
            {
                if (symbolCode == value)
                    return;
                symbolCode = value;
                RaisePropertyChanged(() => SymbolCode);
            }
        }

        string symbolName;
        public string SymbolName
        {
            get { return symbolName; }
            set
            {
                if (symbolName == value)
                    return;
                symbolName = value;
                RaisePropertyChanged(() => SymbolName);
            }
        }

        FileHistory fileInfo;
        public FileHistory FileInfo
        {
            get { return fileInfo; }
            // The setter is private and is used only by the constructor, so a row stays tied to
            // the record it was built from.
            private set { fileInfo = value; }
        }

        public FileHistoryModel(FileHistory file)
        {
            FileInfo = file;
            this.FileName = file.FileFullPath;
            // Without XbrlInfo the row keeps only FileInfo and FileName, and every other property
            // keeps its default.
            if (file.XbrlInfo == null) return;
            var reportConfigList = IxlaLix.ReportSystem.Common.Configuration.GetReportConfigsByCode(file.XbrlInfo.ReportCode);
            // Names are compared without directory or extension and ignoring case, so a template
            // "annual.docx" matches a configuration "C:\t\ANNUAL.DOTX". When several match, the
            // first one wins.
            IxlaLix.ReportSystem.Common.ReportConfig selectReportConfig = reportConfigList.FirstOrDefault(c => string.Equals(Path.GetFileNameWithoutExtension(c.WordTemplateFileName), Path.GetFileNameWithoutExtension(@file.XbrlInfo.WordTemplateName), StringComparison.OrdinalIgnoreCase));
            // If no configuration matches, IsXbrl stays false and ReportType stays null, but the
            // fields below are still copied.
            if (selectReportConfig != null)
            {
                this.IsXbrl = selectReportConfig.IsXBRL;
                ReportType = selectReportConfig.Name;
            }
            SN = file.XbrlInfo.SN;

            ReportDate = file.XbrlInfo.ReportDate;
            // A ReportYear of 0 or null counts as absent and the year of ReportDate is used
            // instead. A nonzero ReportYear outside the range becomes null through the setter, and
            // the date fallback is then not tried.
            if (file.XbrlInfo.ReportYear != 0 && file.XbrlInfo.ReportYear != null)
            {
                Year = file.XbrlInfo.ReportYear;
            }
            else if (this.ReportDate != null) Year = ReportDate.Value.Year;

            SymbolCode = file.XbrlInfo.SymbolCode;
            SymbolName = file.XbrlInfo.SymbolName;

        }
    }
}
