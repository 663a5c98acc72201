namespace PRILATO.Common.Sqlite
{
    public static class SQLHelper
    {
        /// <summary>
        /// SQL that creates the table with the given column as its primary key when the table does not
        /// exist yet; the model's other columns are added by the table's "Init" step or on creation.
        /// </summary>
        public static string AddPrimaryKeyColumnSql(string table, string column)
        {
            return "CREATE TABLE IF NOT EXISTS [" + table + "] ([" + column + "] PRIMARY KEY)";
        }
    }
}
