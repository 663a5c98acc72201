/*
 * Shows a wait cursor and freezes Word's screen updating for a using block, restoring both on
 * disposal.
 */
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class WordAppLockScreen : IDisposable
    {

        Application wordApp;
        NetOffice.WordApi.System system;
        WdCursorType oriCursorType;
        bool oriScreenUpdating;

        public WordAppLockScreen()
        {
            wordApp = NetOffice.WordApi.GlobalHelperModules.GlobalModule.Application;
            system = wordApp.System;
            // Originals are saved first so Dispose puts back what was there, not fixed defaults.
            oriCursorType = system.Cursor;
            oriScreenUpdating = wordApp.ScreenUpdating;
            system.Cursor = WdCursorType.wdCursorWait;
            wordApp.ScreenUpdating = false;
        }

        public void Dispose()
        {
            system.Cursor = oriCursorType;
            wordApp.ScreenUpdating = oriScreenUpdating;
            // Forces a redraw so edits made while updating was off appear at once.
            wordApp.ScreenRefresh();
            try
            {
                wordApp.Dispose();
            }
            catch
            {

            }
        }
    }
}
