using NetOffice.WordApi;
using XBRLKernel;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// The control of the data verification task pane (XbrlValidationFunc.ShowValidationResult): it
    /// shows one validation's result and lets it go when the pane is hidden.
    /// </summary>
    public interface IDataVerificationResultTaskPane
    {
        void SetData(XbrlInstance instance, ValidationResult validationResult, Document wordDoc);

        void Release();
    }
}
