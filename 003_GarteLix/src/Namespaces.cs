// Namespaces some files import but take nothing from.
namespace IxlaLix.ReportTool.Service.UserMessages { }
namespace IxlaLix.ReportTool.Global { }
namespace IxlaLix.ReportTool.RibbonControl { }
namespace IxlaLix.ReportTool.Common { }
namespace IxlaLix.ReportTool.Data.Model.Share { }
namespace IxlaLix.ReportTool.FinancialStatements.Msg { }
namespace IxlaLix.CommonFunction { }
namespace IxlaLix.AutoUpgrade { }
namespace fsdk.XBRL.Formula { }
namespace GarteLix.ViewModel { }
namespace GarteLix.Modules.Share { }
