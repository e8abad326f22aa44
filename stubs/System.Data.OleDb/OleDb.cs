// STAND-IN for the Microsoft Access engine (provider Microsoft.ACE.OLEDB.12.0), which exists on
// Windows only. .NET's System.Data facade forwards every System.Data.OleDb type to an assembly of
// that name, so the tests load this one in its place and ReminderInbox's OleDb calls run unchanged.
// It hands the work to SQLite through Microsoft.Data.Sqlite: the Data Source (|DataDirectory|\
// Database.mdb) is a SQLite file, "?" markers bind by position, the Access SQL that the program
// uses and SQLite lacks is translated, and values come back typed as Access gives them, by each
// column's declared type. The database password is not checked. Only the members that the program
// calls are here; it is not part of the shipped program.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Integer = 3,
        Date = 7,
        Boolean = 11,
        VarWChar = 202,
    }

    public sealed class OleDbConnection : DbConnection
    {
        internal SqliteConnection Sqlite;

        public OleDbConnection() { }

        public OleDbConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString { get; set; } = "";
        public override string Database => "";
        public override string ServerVersion => "";
        public override ConnectionState State => Sqlite == null ? ConnectionState.Closed : ConnectionState.Open;

        /// <summary>The Data Source with |DataDirectory| resolved as the AppDomain resolves it.</summary>
        public override string DataSource
        {
            get
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
                string directory = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? AppContext.BaseDirectory;
                return ((string)builder["Data Source"]).Replace("|DataDirectory|", directory).Replace('\\', Path.DirectorySeparatorChar);
            }
        }

        public override void Open()
        {
            if (Sqlite != null)
            {
                throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
            }
            SqliteConnection connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = DataSource,
                Mode = SqliteOpenMode.ReadWrite,
                Pooling = false,
            }.ToString());
            connection.Open();
            Sqlite = connection;
        }

        public override void Close()
        {
            Sqlite?.Dispose();
            Sqlite = null;
        }

        public override void ChangeDatabase(string databaseName) => throw new NotSupportedException();
        /// <summary>
        /// BeginTransaction throws NotSupportedException in this stub, whereas the real
        /// OleDbConnection starts a transaction on the open connection.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => throw new NotSupportedException();
        protected override DbCommand CreateDbCommand() => new OleDbCommand("", this);
    }

    public sealed class OleDbCommand : DbCommand
    {
        readonly OleDbParameterCollection _parameters = new OleDbParameterCollection();

        public OleDbCommand() { }

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        // Results are never read back into rows on update, so a data adapter calls ExecuteNonQuery.
        public override UpdateRowSource UpdatedRowSource { get => UpdateRowSource.None; set { } }
        public new OleDbConnection Connection { get; set; }
        public new OleDbParameterCollection Parameters => _parameters;
        protected override DbConnection DbConnection { get => Connection; set => Connection = (OleDbConnection)value; }
        protected override DbParameterCollection DbParameterCollection => _parameters;
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Cancel and Prepare do nothing in this stub; the real OleDbCommand cancels or prepares
        /// the statement through the provider.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new OleDbParameter();

        public override int ExecuteNonQuery()
        {
            using (SqliteCommand command = To_Sqlite())
            {
                return command.ExecuteNonQuery();
            }
        }

        public override object ExecuteScalar()
        {
            using (DbDataReader reader = ExecuteDbDataReader(CommandBehavior.Default))
            {
                return reader.Read() ? reader.GetValue(0) : null;
            }
        }

        /// <summary>Reads the whole result, each column typed by its declared Access type.</summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // The behavior argument is ignored and the whole result is read into memory. The real
            // OleDbCommand honours flags such as CloseConnection and SingleRow and streams rows
            // from the provider.
            DataTable result = new DataTable();
            using (SqliteCommand command = To_Sqlite())
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    result.Columns.Add(reader.GetName(i), Access_Type(reader.GetDataTypeName(i)));
                }
                while (reader.Read())
                {
                    object[] values = new object[reader.FieldCount];
                    for (int i = 0; i < values.Length; i++)
                    {
                        Type type = result.Columns[i].DataType;
                        values[i] = reader.IsDBNull(i) ? DBNull.Value
                            : type == typeof(bool) ? reader.GetInt64(i) != 0
                            : type == typeof(int) ? (int)reader.GetInt64(i)
                            : type == typeof(DateTime) ? reader.GetDateTime(i)
                            : type == typeof(string) ? reader.GetString(i)
                            : reader.GetValue(i);
                    }
                    result.Rows.Add(values);
                }
            }
            return result.CreateDataReader();
        }

        static Type Access_Type(string declared)
        {
            declared = (declared ?? "").ToUpperInvariant();
            if (declared.Contains("YESNO") || declared.Contains("BIT")) return typeof(bool);
            if (declared.Contains("INT") || declared.Contains("COUNTER")) return typeof(int);
            if (declared.Contains("DATE")) return typeof(DateTime);
            if (declared.Contains("TEXT") || declared.Contains("MEMO") || declared.Contains("CHAR")) return typeof(string);
            return typeof(object);
        }

        /// <summary>The same statement in SQLite's dialect, its "?" markers bound in order.</summary>
        SqliteCommand To_Sqlite()
        {
            if (Connection?.Sqlite == null)
            {
                throw new InvalidOperationException("The command requires an open and available Connection.");
            }
            string sql = Regex.Replace(CommandText, @"^\s*delete\s+\*\s+from\b", "DELETE FROM", RegexOptions.IgnoreCase)
                .Replace("@@IDENTITY", "last_insert_rowid()");
            if (Regex.IsMatch(sql, @"^\s*create\s+table\b", RegexOptions.IgnoreCase))
            {
                sql = Regex.Replace(sql, @"\bCOUNTER\s+PRIMARY\s+KEY\b", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
                sql = Regex.Replace(sql, @"\bMEMO\b", "TEXT", RegexOptions.IgnoreCase);
            }
            int marker = 0;
            sql = Regex.Replace(sql, @"'[^']*'|\?", m => m.Value == "?" ? "@p" + ++marker : m.Value);

            SqliteCommand command = Connection.Sqlite.CreateCommand();
            command.CommandText = sql;
            command.CommandTimeout = CommandTimeout;
            for (int i = 0; i < marker && i < _parameters.Count; i++)
            {
                // Only each parameter's value is bound; its OleDbType, DbType, Direction and Size
                // are ignored, while the real provider converts each value by its OleDbType.
                command.Parameters.AddWithValue("@p" + (i + 1), _parameters[i].Value ?? DBNull.Value);
            }
            return command;
        }
    }

    public sealed class OleDbParameter : DbParameter
    {
        public OleDbParameter() { }

        public OleDbParameter(string name, OleDbType dataType, int size, string srcColumn)
        {
            ParameterName = name;
            OleDbType = dataType;
            Size = size;
            SourceColumn = srcColumn;
        }

        /// <summary>
        /// Setting OleDbType here leaves DbType untouched, and the reverse. In the real
        /// OleDbParameter the two are kept in step, and the type is inferred from Value when
        /// neither is set.
        /// </summary>
        public OleDbType OleDbType { get; set; } = OleDbType.VarWChar;
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = "";
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        /// <summary>
        /// ResetDbType does nothing in this stub; the real one clears the set type so that it is
        /// inferred from Value again.
        /// </summary>
        public override void ResetDbType() { }
    }

    public sealed class OleDbParameterCollection : DbParameterCollection
    {
        readonly List<OleDbParameter> _items = new List<OleDbParameter>();

        public new OleDbParameter this[int index] => _items[index];

        public OleDbParameter Add(OleDbParameter value)
        {
            _items.Add(value);
            return value;
        }

        public OleDbParameter AddWithValue(string parameterName, object value) => Add(new OleDbParameter { ParameterName = parameterName, Value = value });

        public override int Count => _items.Count;
        public override object SyncRoot => _items;
        public override int Add(object value) { Add((OleDbParameter)value); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains((OleDbParameter)value);
        public override bool Contains(string value) => IndexOf(value) != -1;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf((OleDbParameter)value);
        public override int IndexOf(string parameterName) => _items.FindIndex(p => p.ParameterName == parameterName);
        public override void Insert(int index, object value) => _items.Insert(index, (OleDbParameter)value);
        public override void Remove(object value) => _items.Remove((OleDbParameter)value);
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string parameterName) => _items[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => _items[index] = (OleDbParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => _items[IndexOf(parameterName)] = (OleDbParameter)value;
    }

    public sealed class OleDbDataAdapter : DbDataAdapter
    {
        public new OleDbCommand SelectCommand { get => (OleDbCommand)base.SelectCommand; set => base.SelectCommand = value; }
        public new OleDbCommand InsertCommand { get => (OleDbCommand)base.InsertCommand; set => base.InsertCommand = value; }
        public new OleDbCommand UpdateCommand { get => (OleDbCommand)base.UpdateCommand; set => base.UpdateCommand = value; }
        public new OleDbCommand DeleteCommand { get => (OleDbCommand)base.DeleteCommand; set => base.DeleteCommand = value; }

        public event OleDbRowUpdatedEventHandler RowUpdated;

        protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            => new OleDbRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);

        protected override void OnRowUpdated(RowUpdatedEventArgs value) => RowUpdated?.Invoke(this, (OleDbRowUpdatedEventArgs)value);
    }

    public delegate void OleDbRowUpdatedEventHandler(object sender, OleDbRowUpdatedEventArgs e);

    public sealed class OleDbRowUpdatedEventArgs : RowUpdatedEventArgs
    {
        public OleDbRowUpdatedEventArgs(DataRow dataRow, IDbCommand command, StatementType statementType, DataTableMapping tableMapping)
            : base(dataRow, command, statementType, tableMapping) { }

        public new OleDbCommand Command => (OleDbCommand)base.Command;
    }
}
