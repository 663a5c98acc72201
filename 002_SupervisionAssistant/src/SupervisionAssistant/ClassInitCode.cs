namespace SupervisionAssistant
{
    /// <summary>The schema scripts of this program's tables.</summary>
    public static class ClassInitCode
    {
        /// <summary>Creates the Task table with the columns of TASK.</summary>
        public static string TaskTableScript()
        {
            return @"CREATE TABLE [Task](
    [Id] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL,
    [FileId] varchar(100) NOT NULL,
    [CreateTime] varchar(50) NOT NULL,
    [TaskType] INTEGER NOT NULL,
    [FileName] varchar(260) NOT NULL,
    [LocalFullPath] varchar(1024) NOT NULL,
    [MD5] varchar(50),
    [ProgressPercentage] INTEGER NOT NULL DEFAULT 0,
    [ReportSN] varchar(100),
    [ReportCode] varchar(100),
    [UserId] varchar(100) NOT NULL,
    [Token] varchar(1024) NOT NULL,
    [BaseUrl] varchar(1024) NOT NULL,
    [EditFlag] varchar(20) NOT NULL);";
        }
    }
}
