/*
 * Carries the pair of content controls that together form one yes/no checkbox, and derives a
 * three-state answer from them.
 */
using NetOffice.WordApi;
using System;

namespace PRILATO.Common.WordAddin
{
    class CheckBoxStatusChangedEventArgs : EventArgs
    {
        public CheckBoxStatusChangedEventArgs(ContentControl ccTrue, ContentControl ccFalse)
        {
            CCTrue = ccTrue;
            CCFalse = ccFalse;
        }

        /// <summary>
        /// True : checked; False : unchecked; Null : N/A
        /// </summary>
        public bool? CheckStatus
        {
            get
            {
                // Either control missing, or neither one checked, gives null; if both are checked,
                // CCTrue wins and the result is true.
                if (CCTrue == null || CCFalse == null)
                    return null;

                if (CCTrue.Checked)
                    return true;
                else if (CCFalse.Checked)
                    return false;
                else
                    return null;
            }
        }

        public ContentControl CCTrue { get; private set; }
        public ContentControl CCFalse { get; private set; }
    }
}
