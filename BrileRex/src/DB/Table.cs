/*
 * A table of the program's SQLite database (User.db beside the program). The database and its
 * tables are made from the schema shipped beside the program (User.sql) on first use.
 */
using System.IO;
using Mono.Data.Sqlite;

namespace DB
{
    public class Table
    {
        private string dbPath;
        private string schemaPath;
        private bool created;

        public Table(string dbPath, string schemaPath)
        {
            this.dbPath = dbPath;
            this.schemaPath = schemaPath;
        }

        /// <summary>
        /// Runs an UPDATE (or any statement) and returns the number of rows it changed.
        /// </summary>
        public int Update(string sql)
        {
            using (SqliteConnection conn = Open())
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Adds the phone's row unless it is there.
        /// </summary>
        public void Register(string phone)
        {
            using (SqliteConnection conn = Open())
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "INSERT OR IGNORE INTO User (PhoneNumber) VALUES (@phone)";
                cmd.Parameters.AddWithValue("@phone", phone);
                cmd.ExecuteNonQuery();
            }
        }

        private SqliteConnection Open()
        {
            SqliteConnection conn = new SqliteConnection("Data Source=" + dbPath);
            conn.Open();
            lock (this)
            {
                if (!created)
                {
                    using (SqliteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = File.ReadAllText(schemaPath);
                        cmd.ExecuteNonQuery();
                    }
                    created = true;
                }
            }
            return conn;
        }
    }
}
