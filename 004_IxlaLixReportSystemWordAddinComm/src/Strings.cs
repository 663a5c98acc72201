namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Names and texts of the add-in library: document variable names, values the templates hold,
    /// element and template names the document fixes look for, and log and dialog texts.
    /// </summary>
    public static class Strings
    {
        /// <summary>Document variables (and custom properties) a report keeps.</summary>
        public const string FinacialStatement = "FinacialStatement";
        public const string ReportID = "ReportID";
        public const string DocID = "DocID";

        /// <summary>Statement choices: consolidated (合并) and parent company (母公司).</summary>
        public const string HeBing = "合并";
        public const string MS = "母公司";

        /// <summary>{0}: the report code.</summary>
        public const string NoConfigFoundLabelName = "未找到报告代码{0}对应的报告配置";
        public const string SHFCExceptionLabelName = "读取报告的财务报表类型出错";

        /// <summary>{0}: the default name of the report.</summary>
        public const string DocSavingDefaultNameFunc_Application_DocumentBeforeSaveEvent_ = "{0}.docx";

        /// <summary>The layering (分层情况) detail table's choice, and its list entries after the fix.</summary>
        public const string FCQKMingXi_EleName = "FenCengQingKuangMingXi";
        public const string XuanZe0Label = "请选择";
        public const string XuanZe1Label = "是";
        public const string XuanZe2Label = "否";

        /// <summary>The small and medium industrial enterprise detail template and its litigation question.</summary>
        public const string ZhongXiaoGongYeQiYeMingXi_TempName = "中小工业企业明细";
        public const string ShiFouCunZaiZhongDaSuSongZhongCaiShiXiang_EleName = "ShiFouCunZaiZhongDaSuSongZhongCaiShiXiang";
        /// <summary>A floating mark left in the choice's cell, and a label to drop from the linked paragraph.</summary>
        public const string FloatingChar = "\u25A1";
        public const string RemoveParagraphLabel = "（删除本段）";
        public const string EmptyString = "";
    }
}
