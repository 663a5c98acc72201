namespace PRILATO.Common.WordAddin.Model
{
    /// <summary>Raised by CheckBoxHandler when a checkbox pair changes state.</summary>
    internal delegate void CheckBoxStatusChangedEvent(CheckBoxStatusChangedEventArgs args);
}
