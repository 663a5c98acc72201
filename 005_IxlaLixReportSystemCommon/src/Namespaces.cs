// Namespaces some files import but take nothing from.
namespace IxlaLix.ReportSystem.Common.Models
{
}

namespace IxlaLix.ReportSystem.Common.Xbrl
{
}

namespace System.Data.SQLite
{
}
