/*
 * Holds a Word revisions-markup level and a flag for showing revisions and comments. Both
 * properties only read and write their backing fields, with no checks or side effects.
 */
namespace IxlaLix.ReportSystem.WordAddinCommon
{
    using IxlaLix.ReportSystem.WordAddinCommon.Common;
    using IxlaLix.ReportSystem.WordAddinCommon.ViewModel;
    using NetOffice;
    using NetOffice.WordApi;
    using NetOffice.WordApi.Enums;
    using System.Drawing.Imaging;

    public class RevisionsMarkupInfo
    {
        /// <summary>
        /// Stays at the enum's zero value until it is set, because nothing here initialises it.
        /// </summary>
        private NetOffice.WordApi.Enums.WdRevisionsMarkup markup;
        /// <summary>
        /// Defaults to false until set.
        /// </summary>
        private bool showRevisionsAndComments;

        public NetOffice.WordApi.Enums.WdRevisionsMarkup Markup
        {
            get
            {
                return this.markup;
            }
            set
            {
                this.markup = value;
            }
        }

        public bool ShowRevisionsAndComments
        {
            get
            {
                return this.showRevisionsAndComments;
            }
            set
            {
                this.showRevisionsAndComments = value;
            }
        }
    }
}
