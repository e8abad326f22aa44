using System.Data.OleDb;
using System.Reflection;
using ReminderInbox.Classes;
using Xunit;

namespace ReminderInbox.Tests
{
    /// <summary>
    /// DataDirectory is process-wide, so every class that uses the database runs in this
    /// collection, one test at a time.
    /// </summary>
    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection { }

    /// <summary>
    /// Gives each test a fresh DataDirectory whose Database.mdb is made from src/Database.sql,
    /// one statement at a time, through the OleDb stand-in.
    /// </summary>
    public abstract class TestDatabase : IDisposable
    {
        protected readonly string Folder = Directory.CreateTempSubdirectory("reminderinbox").FullName;
        internal readonly DatabaseController Database = new DatabaseController();

        protected TestDatabase()
        {
            AppDomain.CurrentDomain.SetData("DataDirectory", Folder);
            File.WriteAllBytes(Path.Combine(Folder, "Database.mdb"), new byte[0]);
            using OleDbConnection connection = new OleDbConnection(Database.GetConnectionString);
            connection.Open();
            string schema = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Database.sql"));
            foreach (string statement in schema.Split(';').Where(s => s.Trim() != ""))
            {
                new OleDbCommand(statement, connection).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A table adapter's connection, pointed at the database as the callers do. The adapters name
        /// the real OleDb types, which the compiler can't match to the stand-in, so it is reached by
        /// reflection; at run time they are the stand-in's.
        /// </summary>
        internal OleDbConnection Connection(DatabaseDataSetTableAdapters.TableAdapterBase adapter)
        {
            OleDbConnection connection = (OleDbConnection)typeof(DatabaseDataSetTableAdapters.TableAdapterBase)
                .GetProperty("Connection", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(adapter);
            connection.ConnectionString = Database.GetConnectionString;
            return connection;
        }

        /// <summary>Runs a statement on a table adapter's connection, as the pages do.</summary>
        internal int Execute(DatabaseDataSetTableAdapters.TableAdapterBase adapter, string sql, params object[] values)
        {
            OleDbConnection connection = Connection(adapter);
            OleDbCommand command = new OleDbCommand { Connection = connection, CommandText = sql };
            foreach (object value in values)
            {
                command.Parameters.AddWithValue("@Value", value);
            }
            connection.Open();
            try
            {
                return command.ExecuteNonQuery();
            }
            finally
            {
                connection.Close();
            }
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
