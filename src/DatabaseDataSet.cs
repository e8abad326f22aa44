/*
 * Maps the tables and queries of an Access database to typed DataTables and reads and saves them
 * over OleDb. Each table class builds its columns from a "Name type" spec through Add_Columns, and
 * each row class reads its columns through Get_Value, so a database null reads as an empty value.
 * The adapters share TableAdapterBase. GetData selects exactly the table's own columns into a new
 * table, and Update writes added and modified rows back and copies each new database ID into its
 * row. Insert and Delete run single statements through Execute. Each adapter owns one connection,
 * made on first use, whose connection string must be set before the first query.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Linq;

namespace ReminderInbox
{
    /// <summary>
    /// Typed DataSet over Database.mdb (schema in Database.sql), laid out as the DataSet designer
    /// lays it out, with the tables and members that the program uses.
    /// </summary>
    public partial class DatabaseDataSet : DataSet
    {
        /// <summary>
        /// Adds the columns of Spec ("Name type, ...", type int, text, bool or date) to a table. ID
        /// auto-numbers from -1 downwards, so added rows stay unique until the database numbers them.
        /// </summary>
        internal static void Add_Columns(DataTable Table, string Spec)
        {
            // Items are split on commas, so no column name may contain one. A trailing comma
            // yields an empty item, which then fails on Parts[1] with IndexOutOfRangeException.
            foreach (string Item in Spec.Split(','))
            {
                // Name and type must be separated by exactly one space. " IsActive bool" trims to
                // "IsActive bool" and splits into {"IsActive", "bool"}. With two spaces Parts[1]
                // would be empty and the column would become text.
                string[] Parts = Item.Trim().Split(' ');
                // Only int, bool and date are recognised; "text" and any other word fall through
                // to string.
                Type ColumnType = Parts[1] == "int" ? typeof(int) : Parts[1] == "bool" ? typeof(bool) : Parts[1] == "date" ? typeof(DateTime) : typeof(string);
                // Columns are added in spec order, which is also the order of the SELECT and
                // INSERT column lists built in TableAdapterBase. A repeated name makes Columns.Add
                // throw DuplicateNameException.
                DataColumn Column = Table.Columns.Add(Parts[0], ColumnType);
                if (ColumnType == typeof(bool))
                {
                    // Flag columns default to false, so a new row never holds DBNull in them and
                    // the INSERT built by Update_Table sends false rather than null.
                    Column.DefaultValue = false;
                }
            }
            // Every spec must contain an ID column; without one Columns["ID"] is null and the next
            // line throws NullReferenceException.
            DataColumn ID = Table.Columns["ID"];
            ID.AutoIncrement = true;
            // A seed and step of -1 number the first new row -1, the next -2 and so on. These stay
            // apart from the IDs that Fill loads as long as those are positive, and Read_New_ID
            // later replaces each with the ID the database assigns.
            ID.AutoIncrementSeed = -1;
            ID.AutoIncrementStep = -1;
            // With ID as primary key, the table rejects a second row with the same ID
            // (ConstraintException) and supports Rows.Find by ID.
            Table.PrimaryKey = new DataColumn[] { ID };
        }

        /// <summary>
        /// Reads a column; a database null reads as the empty value of its type ("", false, 0,
        /// DateTime.MinValue).
        /// </summary>
        internal static T Get_Value<T>(DataRow Row, string Column)
        {
            // Reads the current version of the row. On a row in the Deleted state the indexer
            // throws DeletedRowInaccessibleException, and an unknown column name throws
            // ArgumentException.
            object Value = Row[Column];
            if (Value == DBNull.Value)
            {
                // Because a null and the empty value read the same, a caller cannot tell a stored
                // 0 or "" from a database null. Writing the value back through a setter then
                // stores it instead of null.
                return typeof(T) == typeof(string) ? (T)(object)"" : default(T);
            }
            // The value is unboxed, not converted, so T must be the column's exact DataType;
            // Get_Value<long> on an int column throws InvalidCastException.
            return (T)Value;
        }

        public partial class UsersDataTable : TypedTableBase<UsersRow>
        {
            /// <summary>
            /// TableName is what Update_Table puts after INSERT INTO and UPDATE, so it must match
            /// the database table's name; every table class below follows this pattern.
            /// </summary>
            public UsersDataTable()
            {
                TableName = "Users";
                Add_Columns(this, "ID int, Name text, LogIn text, EmailAddress text, Department text, IsActive bool, IsAdmin bool, CanEditEmail bool, CanEditIssues bool, CanEditNotes bool, DateCreated date");
            }
            /// <summary>
            /// The cast holds because NewRow creates its rows through NewRowFromBuilder below. The
            /// row stays detached until it is passed to AddUsersRow.
            /// </summary>
            public UsersRow NewUsersRow() { return (UsersRow)NewRow(); }
            /// <summary>
            /// Adding puts the row in the Added state, so the next Update inserts it.
            /// </summary>
            public void AddUsersRow(UsersRow row) { Rows.Add(row); }
            /// <summary>
            /// Both NewRow and Fill create rows through this override, so every row in the table is
            /// a UsersRow and the typed properties work on rows from GetData.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new UsersRow(builder); }
            /// <summary>
            /// Tells DataTable the row class that this table holds.
            /// </summary>
            protected override Type GetRowType() { return typeof(UsersRow); }
        }

        public partial class UsersRow : DataRow
        {
            /// <summary>
            /// Only the table's NewRowFromBuilder creates these rows, from the builder that
            /// DataTable passes in.
            /// </summary>
            internal UsersRow(DataRowBuilder rb) : base(rb) { }
            /// <summary>
            /// Getters read through Get_Value, and setters store the given value as it is. An ID
            /// set here must therefore not equal another row's ID, which the primary key rejects.
            /// </summary>
            public int ID { get { return Get_Value<int>(this, "ID"); } set { this["ID"] = value; } }
            public string Name { get { return Get_Value<string>(this, "Name"); } set { this["Name"] = value; } }
            public string LogIn { get { return Get_Value<string>(this, "LogIn"); } set { this["LogIn"] = value; } }
            public string EmailAddress { get { return Get_Value<string>(this, "EmailAddress"); } set { this["EmailAddress"] = value; } }
            public string Department { get { return Get_Value<string>(this, "Department"); } set { this["Department"] = value; } }
            public bool IsActive { get { return Get_Value<bool>(this, "IsActive"); } set { this["IsActive"] = value; } }
            public bool IsAdmin { get { return Get_Value<bool>(this, "IsAdmin"); } set { this["IsAdmin"] = value; } }
            public bool CanEditEmail { get { return Get_Value<bool>(this, "CanEditEmail"); } set { this["CanEditEmail"] = value; } }
            public bool CanEditIssues { get { return Get_Value<bool>(this, "CanEditIssues"); } set { this["CanEditIssues"] = value; } }
            public bool CanEditNotes { get { return Get_Value<bool>(this, "CanEditNotes"); } set { this["CanEditNotes"] = value; } }
            public DateTime DateCreated { get { return Get_Value<DateTime>(this, "DateCreated"); } set { this["DateCreated"] = value; } }
        }

        public partial class EmailSettingsDataTable : TypedTableBase<EmailSettingsRow>
        {
            public EmailSettingsDataTable()
            {
                TableName = "EmailSettings";
                Add_Columns(this, "ID int, UserName text, Password text, ServerReceive text, PortReceive int, ServerSend text, PortSend int, UseSSL bool, EmailAddress text, SettingsSet bool");
            }
            /// <summary>
            /// Rows.Count includes rows marked Deleted until their changes are accepted, so Count
            /// can exceed the number of live settings rows.
            /// </summary>
            public int Count { get { return Rows.Count; } }
            public EmailSettingsRow NewEmailSettingsRow() { return (EmailSettingsRow)NewRow(); }
            public void AddEmailSettingsRow(EmailSettingsRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new EmailSettingsRow(builder); }
            protected override Type GetRowType() { return typeof(EmailSettingsRow); }
        }

        public partial class EmailSettingsRow : DataRow
        {
            internal EmailSettingsRow(DataRowBuilder rb) : base(rb) { }
            public int ID { get { return Get_Value<int>(this, "ID"); } set { this["ID"] = value; } }
            public string UserName { get { return Get_Value<string>(this, "UserName"); } set { this["UserName"] = value; } }
            public string Password { get { return Get_Value<string>(this, "Password"); } set { this["Password"] = value; } }
            public string ServerReceive { get { return Get_Value<string>(this, "ServerReceive"); } set { this["ServerReceive"] = value; } }
            /// <summary>
            /// A null port reads as 0 through Get_Value, as does every other null int column.
            /// </summary>
            public int PortReceive { get { return Get_Value<int>(this, "PortReceive"); } set { this["PortReceive"] = value; } }
            public string ServerSend { get { return Get_Value<string>(this, "ServerSend"); } set { this["ServerSend"] = value; } }
            public int PortSend { get { return Get_Value<int>(this, "PortSend"); } set { this["PortSend"] = value; } }
            public bool UseSSL { get { return Get_Value<bool>(this, "UseSSL"); } set { this["UseSSL"] = value; } }
            public string EmailAddress { get { return Get_Value<string>(this, "EmailAddress"); } set { this["EmailAddress"] = value; } }
            public bool SettingsSet { get { return Get_Value<bool>(this, "SettingsSet"); } set { this["SettingsSet"] = value; } }
        }

        public partial class IssuesDataTable : TypedTableBase<IssuesRow>
        {
            public IssuesDataTable()
            {
                TableName = "Issues";
                // This table has no NewRow or AddRow helpers; new issues reach the database
                // through IssuesTableAdapter.Insert.
                Add_Columns(this, "ID int, Header text, Message text, DateCreated date, Email_Id int, UserName text, Category_Id int, SubCategory_Id int, Phase_Id int, Priority int, Guid text, User_Id int");
            }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new IssuesRow(builder); }
            protected override Type GetRowType() { return typeof(IssuesRow); }
        }

        public partial class IssuesRow : DataRow
        {
            internal IssuesRow(DataRowBuilder rb) : base(rb) { }
            public int ID { get { return Get_Value<int>(this, "ID"); } set { this["ID"] = value; } }
            public string Header { get { return Get_Value<string>(this, "Header"); } set { this["Header"] = value; } }
            public string Message { get { return Get_Value<string>(this, "Message"); } set { this["Message"] = value; } }
            public DateTime DateCreated { get { return Get_Value<DateTime>(this, "DateCreated"); } set { this["DateCreated"] = value; } }
            public int Email_Id { get { return Get_Value<int>(this, "Email_Id"); } set { this["Email_Id"] = value; } }
            public string UserName { get { return Get_Value<string>(this, "UserName"); } set { this["UserName"] = value; } }
            public int Category_Id { get { return Get_Value<int>(this, "Category_Id"); } set { this["Category_Id"] = value; } }
            public int SubCategory_Id { get { return Get_Value<int>(this, "SubCategory_Id"); } set { this["SubCategory_Id"] = value; } }
            public int Phase_Id { get { return Get_Value<int>(this, "Phase_Id"); } set { this["Phase_Id"] = value; } }
            public int Priority { get { return Get_Value<int>(this, "Priority"); } set { this["Priority"] = value; } }
            /// <summary>
            /// Guid is a text column, so it is read and written as a string, not as System.Guid.
            /// Inside these row classes the name Guid refers to this property.
            /// </summary>
            public string Guid { get { return Get_Value<string>(this, "Guid"); } set { this["Guid"] = value; } }
            public int User_Id { get { return Get_Value<int>(this, "User_Id"); } set { this["User_Id"] = value; } }
        }

        public partial class NotesDataTable : TypedTableBase<NotesRow>
        {
            public NotesDataTable()
            {
                TableName = "Notes";
                // ReminderDate is declared text, not date, so it is read and written as a string
                // and sent to the database as VarWChar. Its format is left entirely to the code
                // that sets it.
                Add_Columns(this, "ID int, Issue_Id int, Note text, DateCreated date, IsComplete bool, EmailReminder bool, ReminderDate text, Category_Id int, SubCategory_Id int, User_Id int, UserName text, Assigned_User_Id int, Assigned_User_Name text, Guid text");
            }
            public NotesRow NewNotesRow() { return (NotesRow)NewRow(); }
            public void AddNotesRow(NotesRow row) { Rows.Add(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new NotesRow(builder); }
            protected override Type GetRowType() { return typeof(NotesRow); }
        }

        public partial class NotesRow : DataRow
        {
            internal NotesRow(DataRowBuilder rb) : base(rb) { }
            public int ID { get { return Get_Value<int>(this, "ID"); } set { this["ID"] = value; } }
            public int Issue_Id { get { return Get_Value<int>(this, "Issue_Id"); } set { this["Issue_Id"] = value; } }
            public string Note { get { return Get_Value<string>(this, "Note"); } set { this["Note"] = value; } }
            public DateTime DateCreated { get { return Get_Value<DateTime>(this, "DateCreated"); } set { this["DateCreated"] = value; } }
            public bool IsComplete { get { return Get_Value<bool>(this, "IsComplete"); } set { this["IsComplete"] = value; } }
            public bool EmailReminder { get { return Get_Value<bool>(this, "EmailReminder"); } set { this["EmailReminder"] = value; } }
            public string ReminderDate { get { return Get_Value<string>(this, "ReminderDate"); } set { this["ReminderDate"] = value; } }
            public int Category_Id { get { return Get_Value<int>(this, "Category_Id"); } set { this["Category_Id"] = value; } }
            public int SubCategory_Id { get { return Get_Value<int>(this, "SubCategory_Id"); } set { this["SubCategory_Id"] = value; } }
            public int User_Id { get { return Get_Value<int>(this, "User_Id"); } set { this["User_Id"] = value; } }
            public string UserName { get { return Get_Value<string>(this, "UserName"); } set { this["UserName"] = value; } }
            public int Assigned_User_Id { get { return Get_Value<int>(this, "Assigned_User_Id"); } set { this["Assigned_User_Id"] = value; } }
            public string Assigned_User_Name { get { return Get_Value<string>(this, "Assigned_User_Name"); } set { this["Assigned_User_Name"] = value; } }
            public string Guid { get { return Get_Value<string>(this, "Guid"); } set { this["Guid"] = value; } }
        }

        public partial class CategoriesDataTable : TypedTableBase<CategoriesRow>
        {
            public CategoriesDataTable()
            {
                TableName = "Categories";
                Add_Columns(this, "ID int, Category text, IsActive bool");
            }
            public CategoriesRow NewCategoriesRow() { return (CategoriesRow)NewRow(); }
            public void AddCategoriesRow(CategoriesRow row) { Rows.Add(row); }
            /// <summary>
            /// Rows.Remove takes the row out of the table without marking it Deleted, so a later
            /// Update sends nothing for it. Removing it from the database needs
            /// CategoriesTableAdapter.Delete.
            /// </summary>
            public void RemoveCategoriesRow(CategoriesRow row) { Rows.Remove(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new CategoriesRow(builder); }
            protected override Type GetRowType() { return typeof(CategoriesRow); }
        }

        public partial class CategoriesRow : DataRow
        {
            internal CategoriesRow(DataRowBuilder rb) : base(rb) { }
            public int ID { get { return Get_Value<int>(this, "ID"); } set { this["ID"] = value; } }
            public string Category { get { return Get_Value<string>(this, "Category"); } set { this["Category"] = value; } }
            public bool IsActive { get { return Get_Value<bool>(this, "IsActive"); } set { this["IsActive"] = value; } }
        }

        public partial class SubCategoriesDataTable : TypedTableBase<SubCategoriesRow>
        {
            public SubCategoriesDataTable()
            {
                TableName = "SubCategories";
                Add_Columns(this, "ID int, SubCategory text");
            }
            public SubCategoriesRow NewSubCategoriesRow() { return (SubCategoriesRow)NewRow(); }
            public void AddSubCategoriesRow(SubCategoriesRow row) { Rows.Add(row); }
            /// <summary>
            /// As with RemoveCategoriesRow, the database row goes away only through
            /// SubCategoriesTableAdapter.Delete.
            /// </summary>
            public void RemoveSubCategoriesRow(SubCategoriesRow row) { Rows.Remove(row); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new SubCategoriesRow(builder); }
            protected override Type GetRowType() { return typeof(SubCategoriesRow); }
        }

        public partial class SubCategoriesRow : DataRow
        {
            internal SubCategoriesRow(DataRowBuilder rb) : base(rb) { }
            public int ID { get { return Get_Value<int>(this, "ID"); } set { this["ID"] = value; } }
            public string SubCategory { get { return Get_Value<string>(this, "SubCategory"); } set { this["SubCategory"] = value; } }
        }

        public partial class StatusDataTable : TypedTableBase<StatusRow>
        {
            public StatusDataTable()
            {
                TableName = "Status";
                // StatusTableAdapter has only GetData, so this table is read and never saved.
                Add_Columns(this, "ID int, Status text");
            }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new StatusRow(builder); }
            protected override Type GetRowType() { return typeof(StatusRow); }
        }

        public partial class StatusRow : DataRow
        {
            internal StatusRow(DataRowBuilder rb) : base(rb) { }
            public int ID { get { return Get_Value<int>(this, "ID"); } set { this["ID"] = value; } }
            public string Status { get { return Get_Value<string>(this, "Status"); } set { this["Status"] = value; } }
        }

        /// <summary>
        /// The emails not yet read (query over Emails).
        /// </summary>
        public partial class UnreadEmailsDataTable : TypedTableBase<UnreadEmailsRow>
        {
            public UnreadEmailsDataTable()
            {
                TableName = "UnreadEmails";
                // These are the Emails columns that are read. Other columns of Emails, such as the
                // Email_UId written by EmailsTableAdapter.Insert, are not selected.
                Add_Columns(this, "ID int, CCAddress text, DateReceived date, FromAddress text, HasAttachments bool, Header text, IsRead bool, Message text");
            }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new UnreadEmailsRow(builder); }
            protected override Type GetRowType() { return typeof(UnreadEmailsRow); }
        }

        public partial class UnreadEmailsRow : DataRow
        {
            internal UnreadEmailsRow(DataRowBuilder rb) : base(rb) { }
            public int ID { get { return Get_Value<int>(this, "ID"); } set { this["ID"] = value; } }
            public string CCAddress { get { return Get_Value<string>(this, "CCAddress"); } set { this["CCAddress"] = value; } }
            public DateTime DateReceived { get { return Get_Value<DateTime>(this, "DateReceived"); } set { this["DateReceived"] = value; } }
            public string FromAddress { get { return Get_Value<string>(this, "FromAddress"); } set { this["FromAddress"] = value; } }
            public bool HasAttachments { get { return Get_Value<bool>(this, "HasAttachments"); } set { this["HasAttachments"] = value; } }
            public string Header { get { return Get_Value<string>(this, "Header"); } set { this["Header"] = value; } }
            public bool IsRead { get { return Get_Value<bool>(this, "IsRead"); } set { this["IsRead"] = value; } }
            public string Message { get { return Get_Value<string>(this, "Message"); } set { this["Message"] = value; } }
        }

        /// <summary>
        /// The emails already read (query over Emails).
        /// </summary>
        public partial class ReadEmailsDataTable : TypedTableBase<ReadEmailsRow>
        {
            public ReadEmailsDataTable()
            {
                TableName = "ReadEmails";
                // These are the same columns as UnreadEmails; the two tables differ only in the
                // IsRead filter their adapters use.
                Add_Columns(this, "ID int, CCAddress text, DateReceived date, FromAddress text, HasAttachments bool, Header text, IsRead bool, Message text");
            }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new ReadEmailsRow(builder); }
            protected override Type GetRowType() { return typeof(ReadEmailsRow); }
        }

        public partial class ReadEmailsRow : DataRow
        {
            internal ReadEmailsRow(DataRowBuilder rb) : base(rb) { }
            public int ID { get { return Get_Value<int>(this, "ID"); } set { this["ID"] = value; } }
            public string CCAddress { get { return Get_Value<string>(this, "CCAddress"); } set { this["CCAddress"] = value; } }
            public DateTime DateReceived { get { return Get_Value<DateTime>(this, "DateReceived"); } set { this["DateReceived"] = value; } }
            public string FromAddress { get { return Get_Value<string>(this, "FromAddress"); } set { this["FromAddress"] = value; } }
            public bool HasAttachments { get { return Get_Value<bool>(this, "HasAttachments"); } set { this["HasAttachments"] = value; } }
            public string Header { get { return Get_Value<string>(this, "Header"); } set { this["Header"] = value; } }
            public bool IsRead { get { return Get_Value<bool>(this, "IsRead"); } set { this["IsRead"] = value; } }
            public string Message { get { return Get_Value<string>(this, "Message"); } set { this["Message"] = value; } }
        }

        /// <summary>
        /// The notes not yet complete (query over Notes), for the email reminders.
        /// </summary>
        public partial class OpenIssuesDataTable : TypedTableBase<OpenIssuesRow>
        {
            public OpenIssuesDataTable()
            {
                TableName = "OpenIssues";
                // Only these five Notes columns are selected, and OpenIssuesTableAdapter has only
                // GetData, so rows here are never saved back.
                Add_Columns(this, "ID int, Note text, EmailReminder bool, ReminderDate text, Assigned_User_Id int");
            }
            /// <summary>
            /// As in EmailSettingsDataTable, Rows.Count also counts rows marked Deleted.
            /// </summary>
            public int Count { get { return Rows.Count; } }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new OpenIssuesRow(builder); }
            protected override Type GetRowType() { return typeof(OpenIssuesRow); }
        }

        public partial class OpenIssuesRow : DataRow
        {
            internal OpenIssuesRow(DataRowBuilder rb) : base(rb) { }
            public int ID { get { return Get_Value<int>(this, "ID"); } set { this["ID"] = value; } }
            public string Note { get { return Get_Value<string>(this, "Note"); } set { this["Note"] = value; } }
            public bool EmailReminder { get { return Get_Value<bool>(this, "EmailReminder"); } set { this["EmailReminder"] = value; } }
            public string ReminderDate { get { return Get_Value<string>(this, "ReminderDate"); } set { this["ReminderDate"] = value; } }
            public int Assigned_User_Id { get { return Get_Value<int>(this, "Assigned_User_Id"); } set { this["Assigned_User_Id"] = value; } }
        }
    }
}

namespace ReminderInbox.DatabaseDataSetTableAdapters
{
    /// <summary>
    /// The part every table adapter shares: its connection and the OleDbDataAdapter commands over
    /// its table's columns, in Access SQL with "?" parameters in order.
    /// </summary>
    public abstract class TableAdapterBase : Component
    {
        private OleDbConnection _connection;

        internal OleDbConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    _connection = new OleDbConnection();
                }
                return _connection;
            }
        }

        /// <summary>
        /// Fills Table with its columns from the given source ("[Table]" and any condition).
        /// </summary>
        protected T Get_Table<T>(T Table, string Source) where T : DataTable
        {
            OleDbDataAdapter Adapter = new OleDbDataAdapter();
            // For Categories this builds "SELECT [ID], [Category], [IsActive] FROM [Categories]".
            // Source is appended as it is, so it must be a bracketed table name plus any WHERE
            // clause. Selecting exactly the table's own columns keeps Fill from adding columns.
            Adapter.SelectCommand = new OleDbCommand("SELECT " + string.Join(", ", Column_Names(Table, true)) + " FROM " + Source, Connection);
            // Fill opens the connection if it is closed and closes it again afterwards. It adds
            // each result row as Unchanged and matches result columns to table columns by name.
            Adapter.Fill(Table);
            return Table;
        }

        /// <summary>
        /// Saves the added rows (reading back the ID that the database gave each) and the modified
        /// rows, by ID.
        /// </summary>
        protected int Update_Table(DataTable Table)
        {
            // ID is left out because the database assigns it on insert; in an update it serves
            // only as the key in the WHERE clause.
            List<string> Columns = Column_Names(Table, false);
            OleDbDataAdapter Adapter = new OleDbDataAdapter();
            // For Categories this gives "INSERT INTO [Categories] ([Category], [IsActive]) VALUES
            // (?, ?)". The parameters that Table_Command adds follow the same column order, which
            // the positional markers require.
            Adapter.InsertCommand = Table_Command(Table, "INSERT INTO [" + Table.TableName + "] (" + string.Join(", ", Columns) +
                ") VALUES (" + string.Join(", ", Columns.Select(c => "?")) + ")", false);
            // For Categories this gives "UPDATE [Categories] SET [Category] = ?, [IsActive] = ?
            // WHERE [ID] = ?", with the ID parameter added last to match the final marker. No
            // DeleteCommand is set, so a table holding rows in the Deleted state makes Update
            // throw InvalidOperationException.
            Adapter.UpdateCommand = Table_Command(Table, "UPDATE [" + Table.TableName + "] SET " + string.Join(", ", Columns.Select(c => c + " = ?")) +
                " WHERE [ID] = ?", true);
            // RowUpdated fires after each row's command and before that row's changes are
            // accepted. That is the point at which Read_New_ID must swap the negative ID for the
            // real one.
            Adapter.RowUpdated += Read_New_ID;
            // Update skips Unchanged rows and opens and closes the connection if it was closed. It
            // accepts each saved row and returns the number of rows affected. An UPDATE that
            // affects no row throws DBConcurrencyException.
            return Adapter.Update(Table);
        }

        /// <summary>
        /// Runs a statement with the given values as its parameters, in order.
        /// </summary>
        protected int Execute(string Sql, params object[] Values)
        {
            OleDbCommand Command = new OleDbCommand(Sql, Connection);
            foreach (object Value in Values)
            {
                // Values bind by position, and "?" is only a label. A null becomes DBNull, and a
                // DateTime? argument arrives boxed as either null or a plain DateTime.
                OleDbParameter Parameter = Command.Parameters.AddWithValue("?", Value ?? DBNull.Value);
                if (Value is DateTime)
                {
                    // AddWithValue would infer the timestamp type for a DateTime; Date is used for
                    // the reason given in Parameter_Type.
                    Parameter.OleDbType = OleDbType.Date;
                }
            }
            // The earlier state is kept so that a connection the caller already opened stays open.
            // Only one found Closed is closed again, even when the statement throws.
            ConnectionState PreviousState = Connection.State;
            if (PreviousState != ConnectionState.Open)
            {
                Connection.Open();
            }
            try
            {
                // Returns the number of rows affected; for the Delete methods, 0 means no row
                // matched all the given values.
                return Command.ExecuteNonQuery();
            }
            finally
            {
                if (PreviousState == ConnectionState.Closed)
                {
                    Connection.Close();
                }
            }
        }

        /// <summary>
        /// Returns the column names in table order, each in brackets. For Categories with WithID
        /// true this is [ID], [Category], [IsActive].
        /// </summary>
        private static List<string> Column_Names(DataTable Table, bool WithID)
        {
            return Table.Columns.Cast<DataColumn>().Where(c => WithID || c.ColumnName != "ID").Select(c => "[" + c.ColumnName + "]").ToList();
        }

        private OleDbCommand Table_Command(DataTable Table, string Sql, bool ByID)
        {
            OleDbCommand Command = new OleDbCommand(Sql, Connection);
            foreach (DataColumn Column in Table.Columns)
            {
                if (Column.ColumnName != "ID")
                {
                    // Each parameter takes its value from the row's column through SourceColumn,
                    // in table order and without ID; a size of 0 leaves the length to the value.
                    Command.Parameters.Add(new OleDbParameter(Column.ColumnName, Parameter_Type(Column.DataType), 0, Column.ColumnName));
                }
            }
            if (ByID)
            {
                // The WHERE uses the row's Original ID, the one loaded or last accepted. The
                // UPDATE therefore finds the stored row even if the current ID was changed in
                // memory.
                OleDbParameter ID = new OleDbParameter("Original_ID", OleDbType.Integer, 0, "ID");
                ID.SourceVersion = DataRowVersion.Original;
                Command.Parameters.Add(ID);
            }
            return Command;
        }

        /// <summary>
        /// Maps the four column types that Add_Columns creates; any other type, which here is only
        /// string, is sent as VarWChar.
        /// </summary>
        private static OleDbType Parameter_Type(Type ColumnType)
        {
            // Access refuses the default timestamp type for times with fractions of a second.
            return ColumnType == typeof(int) ? OleDbType.Integer : ColumnType == typeof(bool) ? OleDbType.Boolean :
                ColumnType == typeof(DateTime) ? OleDbType.Date : OleDbType.VarWChar;
        }

        private static void Read_New_ID(object sender, OleDbRowUpdatedEventArgs e)
        {
            // Only inserts that succeeded are handled. Updates, and rows whose insert failed or
            // was skipped, keep their IDs.
            if (e.StatementType == StatementType.Insert && e.Status == UpdateStatus.Continue)
            {
                // @@IDENTITY gives the last ID inserted on this connection, so it must run on
                // e.Command's connection, which the adapter still holds open here.
                OleDbCommand Identity = new OleDbCommand("SELECT @@IDENTITY", e.Command.Connection);
                // Overwrites the current ID, for example -1 becomes 57, before the adapter accepts
                // the row. The Original ID and any later UPDATE then use 57. A returned ID that
                // another row in the table already holds fails the primary key.
                e.Row["ID"] = Convert.ToInt32(Identity.ExecuteScalar());
            }
        }
    }

    public partial class UsersTableAdapter : TableAdapterBase
    {
        /// <summary>
        /// Each call returns a new table filled with every row of Users; nothing from an earlier
        /// table is merged into it.
        /// </summary>
        public DatabaseDataSet.UsersDataTable GetData() { return Get_Table(new DatabaseDataSet.UsersDataTable(), "[Users]"); }
        /// <summary>
        /// Saves the table's added and modified rows through Update_Table and returns the number of
        /// rows affected.
        /// </summary>
        public int Update(DatabaseDataSet.UsersDataTable dataTable) { return Update_Table(dataTable); }
    }

    public partial class EmailSettingsTableAdapter : TableAdapterBase
    {
        public DatabaseDataSet.EmailSettingsDataTable GetData() { return Get_Table(new DatabaseDataSet.EmailSettingsDataTable(), "[EmailSettings]"); }
        public int Update(DatabaseDataSet.EmailSettingsDataTable dataTable) { return Update_Table(dataTable); }
    }

    public partial class IssuesTableAdapter : TableAdapterBase
    {
        public DatabaseDataSet.IssuesDataTable GetData() { return Get_Table(new DatabaseDataSet.IssuesDataTable(), "[Issues]"); }
        public int Update(DatabaseDataSet.IssuesDataTable dataTable) { return Update_Table(dataTable); }

        /// <summary>
        /// Writes one issue straight to the database, not through IssuesDataTable. The values bind
        /// in the order of the column list, and the new ID is not returned.
        /// </summary>
        public int Insert(string Header, string Message, DateTime DateCreated, int Email_Id, string UserName, int Category_Id, int SubCategory_Id, int Phase_Id, int Priority, string Guid, int User_Id)
        {
            return Execute("INSERT INTO [Issues] ([Header], [Message], [DateCreated], [Email_Id], [UserName], [Category_Id], [SubCategory_Id], [Phase_Id], [Priority], [Guid], [User_Id]) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                Header, Message, DateCreated, Email_Id, UserName, Category_Id, SubCategory_Id, Phase_Id, Priority, Guid, User_Id);
        }
    }

    public partial class NotesTableAdapter : TableAdapterBase
    {
        public DatabaseDataSet.NotesDataTable GetData() { return Get_Table(new DatabaseDataSet.NotesDataTable(), "[Notes]"); }
        public int Update(DatabaseDataSet.NotesDataTable dataTable) { return Update_Table(dataTable); }
    }

    public partial class CategoriesTableAdapter : TableAdapterBase
    {
        public DatabaseDataSet.CategoriesDataTable GetData() { return Get_Table(new DatabaseDataSet.CategoriesDataTable(), "[Categories]"); }
        public int Update(DatabaseDataSet.CategoriesDataTable dataTable) { return Update_Table(dataTable); }

        /// <summary>
        /// Deletes only when all three stored values equal the given ones. A different Category or
        /// IsActive matches nothing, and so does a Category that is null in the database, which
        /// Get_Value reads as "". In those cases the method returns 0 without an error.
        /// </summary>
        public int Delete(int Original_ID, string Original_Category, bool Original_IsActive)
        {
            return Execute("DELETE FROM [Categories] WHERE [ID] = ? AND [Category] = ? AND [IsActive] = ?", Original_ID, Original_Category, Original_IsActive);
        }
    }

    public partial class SubCategoriesTableAdapter : TableAdapterBase
    {
        public DatabaseDataSet.SubCategoriesDataTable GetData() { return Get_Table(new DatabaseDataSet.SubCategoriesDataTable(), "[SubCategories]"); }
        public int Update(DatabaseDataSet.SubCategoriesDataTable dataTable) { return Update_Table(dataTable); }

        /// <summary>
        /// As in CategoriesTableAdapter.Delete, the row must match on both ID and SubCategory, and
        /// a null SubCategory never matches.
        /// </summary>
        public int Delete(int Original_ID, string Original_SubCategory)
        {
            return Execute("DELETE FROM [SubCategories] WHERE [ID] = ? AND [SubCategory] = ?", Original_ID, Original_SubCategory);
        }
    }

    public partial class StatusTableAdapter : TableAdapterBase
    {
        public DatabaseDataSet.StatusDataTable GetData() { return Get_Table(new DatabaseDataSet.StatusDataTable(), "[Status]"); }
    }

    public partial class EmailsTableAdapter : TableAdapterBase
    {
        /// <summary>
        /// A null DateReceived is stored as null; any other value binds as Date through Execute.
        /// </summary>
        public int Insert(string CCAddress, DateTime? DateReceived, string Email_UId, string FromAddress, bool HasAttachments, string Header, bool IsRead, string Message)
        {
            return Execute("INSERT INTO [Emails] ([CCAddress], [DateReceived], [Email_UId], [FromAddress], [HasAttachments], [Header], [IsRead], [Message]) VALUES (?, ?, ?, ?, ?, ?, ?, ?)",
                CCAddress, DateReceived, Email_UId, FromAddress, HasAttachments, Header, IsRead, Message);
        }
    }

    public partial class UnreadEmailsTableAdapter : TableAdapterBase
    {
        /// <summary>
        /// Selects only rows whose IsRead is False; a row with a null IsRead appears in neither
        /// this table nor ReadEmails.
        /// </summary>
        public DatabaseDataSet.UnreadEmailsDataTable GetData() { return Get_Table(new DatabaseDataSet.UnreadEmailsDataTable(), "[Emails] WHERE [IsRead] = False"); }
    }

    public partial class ReadEmailsTableAdapter : TableAdapterBase
    {
        /// <summary>
        /// The counterpart of UnreadEmailsTableAdapter, selecting the rows whose IsRead is True.
        /// </summary>
        public DatabaseDataSet.ReadEmailsDataTable GetData() { return Get_Table(new DatabaseDataSet.ReadEmailsDataTable(), "[Emails] WHERE [IsRead] = True"); }
    }

    public partial class OpenIssuesTableAdapter : TableAdapterBase
    {
        /// <summary>
        /// Selects Notes whose IsComplete is False, with only the columns of OpenIssuesDataTable;
        /// notes with a null IsComplete are left out.
        /// </summary>
        public DatabaseDataSet.OpenIssuesDataTable GetData() { return Get_Table(new DatabaseDataSet.OpenIssuesDataTable(), "[Notes] WHERE [IsComplete] = False"); }
    }
}
