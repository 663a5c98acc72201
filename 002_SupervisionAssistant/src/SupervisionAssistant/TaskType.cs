namespace SupervisionAssistant
{
    /// <summary>
    /// The kind of a stored task (TASK.TaskType holds it as an int). Verify and Check are written by the
    /// Word add-in that reads this program's Task.db.
    /// </summary>
    public enum TaskType
    {
        Download = 0,
        Upload = 1,
        Verify = 2,
        Check = 3
    }
}
