// Namespaces some files import but take nothing from.
namespace PRILATO.Common.Terminal { }
namespace PRILATO.Common.Net { }
namespace PRILATO.Common.Extension { }
namespace PRILATO.Common.DBHelper { }
namespace PRILATO.Common.Utils.IO { }
namespace PRILATO.Common.Utils.Http { }
namespace PRILATO.DTechPlatforms.WpfControls { }
namespace PRILATOClientMiniAppShell.Common { }
namespace SupervisionAssistant.DBRepositories { }
namespace SupervisionAssistant.HttpRequestModels { }
