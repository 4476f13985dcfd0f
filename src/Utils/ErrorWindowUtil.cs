/*
 * Collects error messages from any thread in one shared list. ShowErrorMsg later shows them in a
 * single popup, one per line, and empties the list, so each popup lists only the errors since the
 * previous one.
 */
using System;
using System.Collections.Generic;

namespace GarmeRo.Utils
{
    class ErrorWindowUtil
    {
        #region Declarations
        private static readonly List<string> errorMsgs = new List<string>();
        #endregion

        #region AddErrorMsg
        public static void AddErrorMsg(string msg)
        {
            // The lock is needed because the install worker thread calls this method as well as
            // the UI thread.
            lock (errorMsgs)
            {
                errorMsgs.Add(msg);
            }
            Util.LogPrint("ErrorWindowUtil::" + msg);
        }
        #endregion

        #region ShowErrorMsg
        public static void ShowErrorMsg()
        {
            string msg;
            lock (errorMsgs)
            {
                msg = string.Join(Environment.NewLine, errorMsgs);
                errorMsgs.Clear();
            }
            ButtonUtil.Create_Popup(msg, "MS Shell Dlg");
        }
        #endregion
    }
}
