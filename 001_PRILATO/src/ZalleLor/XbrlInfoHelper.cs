using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.WordApi;

namespace ZalleLor
{
    /// <summary>
    /// The report information of a document of either generation: the XbrlInfo part of a report made with
    /// the report system, else the one of a report made with GarteLix (PRILATO.Common.XbrlInfo), else an
    /// empty one.
    /// </summary>
    internal static class XbrlInfoHelper
    {
        public static XbrlInfo GetXbrlInfo(Document doc)
        {
            var info = XbrlInfo.TryGet(doc);
            if (info != null)
                return info;
            info = new XbrlInfo();
            var newInfo = PRILATO.Common.XbrlInfo.TryGet(doc);
            if (newInfo != null)
            {
                info.ReportCode = newInfo.ReportCode;
                info.ReportYear = newInfo.ReportYear;
                info.Version = newInfo.Version;
                info.Template = newInfo.Template;
                info.ZhengQuanDaiMa = newInfo.ZhengQuanDaiMa;
                info.ZhengQuanJianChen = newInfo.ZhengQuanJianCheng;
                info.GongGaoRiQi = newInfo.GongGaoRiQi;
                info.ZhuBanQuanShang = newInfo.ZhuBanQuanShang;
                info.GongGaoBianHao = newInfo.GongGaoBianHao;
                info.GongGaoMingChen = newInfo.GongGaoMingCheng;
                info.GongGaoRen = newInfo.GongGaoRen;
            }
            return info;
        }
    }
}
