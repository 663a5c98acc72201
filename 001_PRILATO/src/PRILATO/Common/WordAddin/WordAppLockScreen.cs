/*
 * Shows Word's wait cursor and turns off screen updating while a batch of work runs, then puts
 * both settings back. It is meant for a using block.
 */
using PRILATO.Common.Utils;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;

namespace PRILATO.Common.WordAddin
{

    class WordAppLockScreen : IDisposable
    {
        NetOffice.WordApi.System system;
        WdCursorType oriCursorType;
        bool oriScreenUpdating;


        public WordAppLockScreen()
        {
            var app = WordAddinBase.Instance.Application;
            system = app.System;
            // The previous values are saved, so nested uses unwind correctly: an inner lock saves
            // the outer one's settings and restores them, and the outer one then restores the
            // original state.
            oriCursorType = system.Cursor;
            oriScreenUpdating = app.ScreenUpdating;

            system.Cursor = WdCursorType.wdCursorWait;
            app.ScreenUpdating = false;
        }



        /// <summary>
        /// Restores exactly the saved settings and does not check whether other code changed them
        /// in between.
        /// </summary>
        public void Dispose()
        {
            var app = WordAddinBase.Instance.Application;
            system.Cursor = oriCursorType;
            app.ScreenUpdating = oriScreenUpdating;
        }
    }
}
