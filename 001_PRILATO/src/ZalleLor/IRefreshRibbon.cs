namespace ZalleLor
{
    /// <summary>
    /// What the add-in hands other add-ins (as the Object of its COMAddIns entry) to have its ribbon
    /// refreshed for the active document.
    /// </summary>
    public interface IRefreshRibbon
    {
        void Refresh();
    }
}
