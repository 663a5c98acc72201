using System;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Word shows a content control's id unsigned (ContentControl.ID), while w:sdt/w:id holds it as a
    /// signed Int32.
    /// </summary>
    public static class SdtIdHelper
    {
        /// <summary>"4294967295" gives -1; text that is not an unsigned number gives 0.</summary>
        public static int ConvertCCIdToSdtIdVal(string ccId)
        {
            uint id;
            return UInt32.TryParse(ccId, out id) ? (int)id : 0;
        }

        /// <summary>-1 gives "4294967295".</summary>
        public static string ConvertSdtIdValToCCId(int sdtIdVal)
        {
            return ((uint)sdtIdVal).ToString();
        }
    }
}
