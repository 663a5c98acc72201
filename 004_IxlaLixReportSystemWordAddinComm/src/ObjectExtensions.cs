namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Callable on a null receiver, and compares as object, so no overloaded == runs.
        /// </summary>
        public static bool IsNull(this object value)
        {
            return value == null;
        }
    }
}
