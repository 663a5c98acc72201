namespace PRILATO.Common.Sqlite
{
    /// <summary>
    /// One schema step: SQL to run, or the name "Init", which brings the table in line with its model
    /// class (creates it if missing, adds the model's missing columns). An empty step does nothing.
    /// </summary>
    public class UpdateAction
    {
        public UpdateAction(string version, string sql)
        {
            Version = version;
            Sql = sql;
        }

        public string Version { get; }
        public string Sql { get; }
    }

    /// <summary>Type argument under which the database-level updaters keep their steps.</summary>
    public sealed class Database
    {
    }
}
