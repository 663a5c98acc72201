/*
 * Groups every change made between construction and Dispose into one named undo entry in Word, so
 * it is meant to wrap the edits in a using block.
 */
using static PRILATO.Common.Utils.Logger;
using NetOffice.WordApi;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// Prevent from infinite recursion.
    /// For example : delete or modification
    /// 用using将自身包起来，可以保证内部的修改不会触发多余操作，依靠的是自动调用修改Rng属性等，会触发Selection更改事件，
    /// 然后再回调修改方法，形成无限递归等。
    /// </summary>
    class CustomRecord : System.IDisposable
    {
        UndoRecord undoRecord;
        bool started;

        public CustomRecord(string name)
        {
            Application application = WordAddinBase.Instance.Application;

            //dont use record under wps
            int? version = WordHelper.GetVersionInt(application);
            // A null version still starts a record; only a known version below 14 skips it.
            if (version != null && version < 14)
                return;

            undoRecord = application.UndoRecord;
            try
            {
                undoRecord.StartCustomRecord(name);
                started = true;
            }
            catch (System.Exception ex) { LogHelper.LogErrMsg(ex); }
        }

        public void Dispose()
        {
            // EndCustomRecord runs only when StartCustomRecord succeeded, so a failed start never
            // ends a record it didn't open.
            if (started)
                undoRecord.EndCustomRecord();

            try
            {
                undoRecord.Dispose();
            }
            catch
            {
            }
        }
    }
}
