// Namespaces some files import but take nothing from.
namespace IxlaLix.ReportSystem.Common.Entity
{
}

namespace IxlaLix.ReportSystem.Common.Helper
{
}

namespace IxlaLix.ReportSystem.Common.Api.ReportVersion
{
}

namespace IxlaLix.XBRL
{
}

namespace IxlaLix.ReportSystem.WordAddinCommon.Common
{
}

namespace IxlaLix.ReportSystem.WordAddinCommon.ViewModel
{
}

namespace XBRLKernel.Common
{
}

namespace DocumentFormat.Common
{
}

namespace ExcelTools
{
}

namespace BenMaster.Win_Office
{
}
