/*
 * Keeps one shared Log4cbHelper, created once by the static constructor from the product ID, for
 * other code to log through.
 */
using System.Windows;
using IxlaLix.ReportSystem.Common;
using Log4cb;
using System.Windows.Controls;

namespace IxlaLix.ReportSystem.WordAddinCommon {
    public class LogHelperLocator {
        public static Log4cbHelper LogHelper;
        static LogHelperLocator() {
            LogHelper = new Log4cbHelper(ProductInfoHelper.ProductID, null);
        }

    }
}
