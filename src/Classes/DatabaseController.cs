/*
 * Reads and writes the application's Access database, using typed table adapters from the
 * generated DatabaseDataSet for whole-table reads and inserts, and hand-built OleDb commands for
 * lookups by key and for updating an email's read flag. Every adapter and connection is pointed at
 * the one connection-string constant before use. Most adapters sit in fields and are created on
 * first call, while the user, email-settings, open-issue and issue-saving paths build a new
 * adapter each time. Each public method catches every exception, writes a line to the Diagnostic
 * log, and returns an empty table, empty list, empty DataSet, default Email, -1, false or null
 * instead of throwing, so callers must test for these results. Some user and settings reads also
 * show a message box when they fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Data;
using System.Data.OleDb;
using System.Net.Mail;
using System.Net.Mime;
using ReminderInbox;
using ReminderInbox.DatabaseDataSetTableAdapters;


namespace ReminderInbox.Classes
{
    /// <summary>
    /// Handles all external database reading and writing.
    /// </summary>
    class DatabaseController
    {
        /// <summary>
        /// Shared by every adapter and command in this class. ADO.NET resolves |DataDirectory| at
        /// connection time, so the .mdb file is located relative to the running application rather
        /// than by a fixed path. Because the string includes the Jet database password key,
        /// anything that reads GetConnectionString receives the password too.
        /// </summary>
        const string ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;" +
                                "Data Source=|DataDirectory|\\Database.mdb;" + // Windows
                                "Persist Security Info=True;" +
                                "Jet OLEDB:Database Password=DATABASE_PASSWORD";

        /// <summary>
        /// A null field means the adapter has not been created yet. The lazily created adapters are
        /// reused by every later call on the same DatabaseController instance.
        /// </summary>
        EmailsTableAdapter EmailAdapter;
        /// <summary>
        /// Get_Users and Get_Active_Users overwrite this field on every call, so it only ever holds
        /// the most recently created adapter.
        /// </summary>
        UsersTableAdapter UserAdapter;
        /// <summary>
        /// Get_Issues and Get_Issue_From_Id create this adapter only when it is null, but
        /// Save_New_Issue always replaces it, so later reads use the adapter that Save_New_Issue
        /// built.
        /// </summary>
        IssuesTableAdapter IssueAdapter;
        NotesTableAdapter NotesAdapter;
        /// <summary>
        /// Get_EmailSettings replaces this adapter on every call instead of reusing it.
        /// </summary>
        EmailSettingsTableAdapter EmailSettingsAdapter;
        UnreadEmailsTableAdapter UnreadEmailsAdapter;
        ReadEmailsTableAdapter ReadEmailsAdapter;
        CategoriesTableAdapter CategoryAdapter;
        SubCategoriesTableAdapter SubCategoryAdapter;
        StatusTableAdapter StatusAdapter;

        /// <summary>
        /// Gets the issues
        /// </summary>
        public DatabaseDataSet.IssuesDataTable Get_Issues()
        {
            Diagnostic.AddLog("Getting Issues Started");
            // Lazy creation is needed because each new adapter must have its connection string
            // replaced before its first query. Otherwise it would not use the shared constant.
            if (IssueAdapter == null)
            {
                IssueAdapter = new IssuesTableAdapter();
                IssueAdapter.Connection.ConnectionString = ConnectionString;
            }

            try
            {
                Diagnostic.AddLog("Getting Issues Finished");
                // GetData opens the connection, fills a new IssuesDataTable with every row its
                // query returns, and closes the connection again.
                return IssueAdapter.GetData();
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Loading Issues Error: " + Error.Message);
            }
            // On any failure the caller gets an empty table with the correct schema rather than
            // null, so bound grids show zero rows instead of breaking.
            return new DatabaseDataSet.IssuesDataTable();
        }

        /// <summary>
        /// Gets the notes
        /// </summary>
        public DatabaseDataSet.NotesDataTable Get_Notes()
        {
            Diagnostic.AddLog("Getting Notes Started");
            if (NotesAdapter == null)
            {
                NotesAdapter = new NotesTableAdapter();
                NotesAdapter.Connection.ConnectionString = ConnectionString;
            }

            try
            {
                Diagnostic.AddLog("Getting Notes Finished");
                return NotesAdapter.GetData();
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Loading Notes Error: " + Error.Message);
            }
            return new DatabaseDataSet.NotesDataTable();
        }

        /// <summary>
        /// Gets categories
        /// </summary>
        public DatabaseDataSet.CategoriesDataTable Get_Categories()
        {
            Diagnostic.AddLog("Getting Categories Started");
            if (CategoryAdapter == null)
            {
                CategoryAdapter = new CategoriesTableAdapter();
                CategoryAdapter.Connection.ConnectionString = ConnectionString; 
            }

            try
            {
                Diagnostic.AddLog("Getting Categories Finished");
                return CategoryAdapter.GetData();
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Loading Categories Error: " + Error.Message);
            }
            return new DatabaseDataSet.CategoriesDataTable();
        }

        /// <summary>
        /// Gets sub-categories
        /// </summary>
        public DatabaseDataSet.SubCategoriesDataTable Get_SubCategories()
        {
            // Unlike the other readers, this method writes to the log only when loading fails.
            if (SubCategoryAdapter == null)
            {
                SubCategoryAdapter = new SubCategoriesTableAdapter();
                SubCategoryAdapter.Connection.ConnectionString = ConnectionString;
            }

            try
            {
                return SubCategoryAdapter.GetData();
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Loading Sub-Categories Error: " + Error.Message);
            }
            return new DatabaseDataSet.SubCategoriesDataTable();
        }

        /// <summary>
        /// Gets the statuses
        /// </summary>
        public DatabaseDataSet.StatusDataTable Get_Statuses()
        {
            Diagnostic.AddLog("Getting Statuses Started");
            if (StatusAdapter == null)
            {
                StatusAdapter = new StatusTableAdapter();
                StatusAdapter.Connection.ConnectionString = ConnectionString;
            }

            try
            {
                Diagnostic.AddLog("Getting Statuses Finished");
                return StatusAdapter.GetData();
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Loading Status Error: " + Error.Message);
            }
            return new DatabaseDataSet.StatusDataTable();
        }

        /// <summary>
        /// Gets connection string
        /// </summary>
        public string GetConnectionString
        {
            // Each read of this property appends a line to the diagnostic log, so polling it in a
            // loop makes the log grow.
            get
            {
                Diagnostic.AddLog("Getting Connection String");
                return ConnectionString;
            }
        }

        /// <summary>
        /// Save emails
        /// </summary>
        public bool Save_New_Emails(List<Email> NewEmails)
        {
            if (EmailAdapter == null)
            {
                EmailAdapter = new EmailsTableAdapter();
                EmailAdapter.Connection.ConnectionString = ConnectionString;
            }

            // Starts as true and becomes false as soon as any single insert fails. An empty list
            // therefore returns true without inserting anything, although the adapter is still
            // created.
            bool Saved = true;
            try
            {
                Diagnostic.AddLog("Saving New Emails: Started");
                // If NewEmails is null, reading Count throws. The outer catch then logs the error
                // and the method returns false.
                if (NewEmails.Count > 0)
                {
                    foreach (var Email in NewEmails)
                    {
                        // Each insert has its own try so one failing email is logged and skipped
                        // while the rest are still saved; the method then returns false.
                        try
                        {
                            // Arguments must match the order of the generated Insert: CC, date
                            // received, UId, from, has-attachments, header, is-read, message.
                            // Email.Id is not passed in.
                            EmailAdapter.Insert(Email.CCAddress, Email.DateReceived, Email.Email_UId, Email.FromAddress, Email.HasAttachments, Email.Header, Email.IsRead, Email.Message);
                        }
                        catch (Exception Error)
                        {
                            Diagnostic.AddLog("Saving New Emails Error: " + Error.Message);
                            Saved = false;
                        }
                    }
                }
                Diagnostic.AddLog("Saving New Emails: Complete");
                return Saved;
            }
            catch (Exception Error)
            {
                // Reached only for errors outside the per-email inserts, such as a null list.
                Diagnostic.AddLog("Saving New Emails Error: " + Error.Message);
                return false;
            }
        }

        /// <summary>
        /// Gets active users
        /// </summary>
        public List<DatabaseDataSet.UsersRow> Get_Active_Users()
        {
            Diagnostic.AddLog("Getting Active Users Started");
            // A fresh adapter is built on every call, replacing whatever the field held before.
            UserAdapter = new UsersTableAdapter();
            UserAdapter.Connection.ConnectionString = ConnectionString;
            try
            {
                // Every user row is loaded, and then the rows are filtered in memory to those
                // whose IsActive is true. The result is a detached list of UsersRow objects, not a
                // table.
                List<DatabaseDataSet.UsersRow> FilteredUsers = (from c in UserAdapter.GetData() where c.IsActive == true select c).ToList();
                Diagnostic.AddLog("Getting Active Users Finished");
                return FilteredUsers;
            }
            catch (Exception e)
            {
                Diagnostic.AddLog("Getting Active users Error: " + e.Message);
                // Shows a modal box that blocks until the user dismisses it, so this method
                // expects to run on the UI thread.
                MessageBox.Show("Error: Could not get data.");
            }
            return new List<DatabaseDataSet.UsersRow>();
        }

        /// <summary>
        /// Gets all users
        /// </summary>
        public DatabaseDataSet.UsersDataTable Get_Users()
        {
            Diagnostic.AddLog("Getting Users Started");
            // As in Get_Active_Users, the field is replaced by a new adapter on each call.
            UserAdapter = new UsersTableAdapter();
            UserAdapter.Connection.ConnectionString = ConnectionString;
            try
            {
                DatabaseDataSet.UsersDataTable Users = UserAdapter.GetData();
                Diagnostic.AddLog("Getting Users Finished");
                return Users;
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Getting Users Failed: " + Error.Message);
                MessageBox.Show("Error: Could not get data.");
            }
            return new DatabaseDataSet.UsersDataTable();
        }

        /// <summary>
        /// Gets email settings
        /// </summary>
        public DatabaseDataSet.EmailSettingsDataTable Get_EmailSettings()
        {
            Diagnostic.AddLog("Getting Email Settings Started");
            // A new settings adapter is made on every call rather than reused.
            EmailSettingsAdapter = new EmailSettingsTableAdapter();
            EmailSettingsAdapter.Connection.ConnectionString = ConnectionString;
            try
            {
                DatabaseDataSet.EmailSettingsDataTable Data = EmailSettingsAdapter.GetData();
                Diagnostic.AddLog("Getting Email Settings Finished");
                return Data;
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Getting Email Settings Error: " + Error.Message);
                // Failure to read settings is shown to the user as well as logged, like the user
                // readers above.
                MessageBox.Show("Error: Could not connect get data.");
            }
            return new DatabaseDataSet.EmailSettingsDataTable();
        }

        /// <summary>
        /// Gets the unread emails
        /// </summary>
        public List<Email> Get_Unread_Emails()
        {
            // The list is created before the try block. If reading fails after some rows have been
            // copied, the catch path returns those rows as a partial list.
            List<Email> UnreadEmails = new List<Email> { };
            Diagnostic.AddLog("Getting Un-Read Emails Started");
            if (UnreadEmailsAdapter == null)
            {
                UnreadEmailsAdapter = new UnreadEmailsTableAdapter();
                UnreadEmailsAdapter.Connection.ConnectionString = ConnectionString;
            }
            try
            {
                // Which emails count as unread is decided by the UnreadEmailsTableAdapter's own
                // query. This method copies every row that query returns.
                DatabaseDataSet.UnreadEmailsDataTable emails = UnreadEmailsAdapter.GetData();

                if (emails.Rows.Count > 0)
                {
                    foreach (DatabaseDataSet.UnreadEmailsRow row in emails.Rows)
                    {
                        // Email_UId is not copied from the row, so these Email objects keep that
                        // property's default value.
                        Email em = new Email { };
                        em.CCAddress = row.CCAddress;
                        em.DateReceived = row.DateReceived;
                        em.FromAddress = row.FromAddress;
                        em.HasAttachments = row.HasAttachments;
                        em.Header = row.Header;
                        // The database ID is what Change_Emails_To_Read and Get_Email_Attachments
                        // use later to find this email again.
                        em.Id = row.ID;
                        em.Message = row.Message;
                        em.IsRead = row.IsRead;
                        UnreadEmails.Add(em);
                    }
                }
                Diagnostic.AddLog("Getting Un-Read Emails Finished");
                return UnreadEmails;
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Getting New Emails Error: " + Error.Message);
            }
            return UnreadEmails;
        }

        /// <summary>
        /// Gets read emails
        /// </summary>
        public List<Email> Get_Read_Emails()
        {
            // As in Get_Unread_Emails, a failure partway through returns the rows copied so far.
            List<Email> ReadEmails = new List<Email> { };
            Diagnostic.AddLog("Getting Read Emails Started");
            if (ReadEmailsAdapter == null)
            {
                ReadEmailsAdapter = new ReadEmailsTableAdapter();
                ReadEmailsAdapter.Connection.ConnectionString = ConnectionString;
            }
            try
            {
                // The ReadEmailsTableAdapter query selects which rows appear here. The mapping
                // below is the same as for unread emails and also leaves Email_UId unset.
                DatabaseDataSet.ReadEmailsDataTable emails = ReadEmailsAdapter.GetData();

                if (emails.Rows.Count > 0)
                {
                    foreach (DatabaseDataSet.ReadEmailsRow row in emails.Rows)
                    {
                        Email em = new Email { };
                        em.CCAddress = row.CCAddress;
                        em.DateReceived = row.DateReceived;
                        em.FromAddress = row.FromAddress;
                        em.HasAttachments = row.HasAttachments;
                        em.Header = row.Header;
                        em.Id = row.ID;
                        em.Message = row.Message;
                        em.IsRead = row.IsRead;
                        ReadEmails.Add(em);
                    }
                }
                Diagnostic.AddLog("Getting Read Emails Finished");
                return ReadEmails;
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Getting Read Emails Error: " + Error.Message);
            }
            return ReadEmails;
        }

        /// <summary>
        /// Changes an email to read
        /// </summary>
        public bool Change_Emails_To_Read(Email EmailToSave)
        {
            // Writes the email's current IsRead value to its row, so this method can mark an email
            // unread as well as read.
            OleDbDataAdapter OleDBAdapter = new OleDbDataAdapter();
            OleDbCommand OleDbCom = new OleDbCommand();
            OleDbConnection OleDbConn = new OleDbConnection();
            OleDbConn.ConnectionString = ConnectionString;
            OleDbCom.Connection = OleDbConn;
            // Both values are a bool and an int turned into text. For IsRead true and Id 42, the
            // command becomes "Update Emails Set IsRead=True Where Id=42;", since Access accepts
            // True and False as boolean literals.
            OleDbCom.CommandText = "Update Emails Set IsRead=" + EmailToSave.IsRead.ToString() + " Where Id=" + EmailToSave.Id.ToString() + ";";
            // The adapter only holds the command. The command is run directly through
            // ExecuteNonQuery below, not through the adapter's Update.
            OleDBAdapter.UpdateCommand = OleDbCom;
            try
            {
                // The connection is opened and closed by hand; if ExecuteNonQuery throws, the catch
                // closes it.
                OleDBAdapter.UpdateCommand.Connection.Open();
                // ExecuteNonQuery returns the number of rows changed, which is written to the log.
                // If no row has that Id the count is 0, yet the method still returns true.
                Diagnostic.AddLog("Changing Email to Read: " + OleDBAdapter.UpdateCommand.ExecuteNonQuery().ToString() + "Rows saved");
                OleDBAdapter.UpdateCommand.Connection.Close();
                return true;
            }
            catch (Exception Error)
            {
                // Closing the connection here releases it when opening or executing failed. Close
                // on a connection that never opened does not throw.
                OleDbConn.Close();
                Diagnostic.AddLog("Changing Email to Read Failed: " + Error.Message);
            }
            return false;
        }

        /// <summary>
        /// Gets email attachments
        /// </summary>
        public DataSet Get_Email_Attachments(int EmailId)
        {
            Diagnostic.AddLog("Getting email attachments Started");
            // Builds an untyped query because the attachments are read by email ID and returned as
            // a plain DataSet rather than a generated table.
            System.Data.OleDb.OleDbDataAdapter oleDBAdapter = new System.Data.OleDb.OleDbDataAdapter();
            System.Data.DataSet oleDS = new System.Data.DataSet();
            System.Data.OleDb.OleDbCommand oleDbCom = new System.Data.OleDb.OleDbCommand();
            System.Data.OleDb.OleDbConnection oleDbConn = new System.Data.OleDb.OleDbConnection();
            oleDbConn.ConnectionString = ConnectionString;
            oleDbCom.Connection = oleDbConn;
            // EmailId is an int, so the text holds only digits. For example, 7 gives "Select *
            // from EmailAttachments where Email_Id=7;".
            oleDbCom.CommandText = "Select * from EmailAttachments where Email_Id=" + EmailId.ToString() + ";";
            oleDBAdapter.SelectCommand = oleDbCom;
            oleDS = new System.Data.DataSet();
            try
            {
                // Fill opens the closed connection, puts the rows into a new table at
                // oleDS.Tables[0], and closes the connection again. No matching rows gives an
                // empty table, not an error.
                oleDBAdapter.Fill(oleDS);
                Diagnostic.AddLog("Getting email attachments Finished");
                return oleDS;
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Getting Email Attachments Failed: " + Error.Message);
            }
            return new System.Data.DataSet();
        }

        /// <summary>
        /// Gets the notes from an Issue ID
        /// </summary>
        public DataSet Get_Notes_For_Issue(string IssueId)
        {
            Diagnostic.AddLog("Getting Notes For Issue Started");
            System.Data.OleDb.OleDbDataAdapter oleDBAdapter = new System.Data.OleDb.OleDbDataAdapter();
            System.Data.DataSet oleDS = new System.Data.DataSet();
            System.Data.OleDb.OleDbCommand oleDbCom = new System.Data.OleDb.OleDbCommand();
            System.Data.OleDb.OleDbConnection oleDbConn = new System.Data.OleDb.OleDbConnection();
            oleDbConn.ConnectionString = ConnectionString;
            oleDbCom.Connection = oleDbConn;
            // OleDb binds ? placeholders by position, not by name. The parameter name added below
            // is ignored, and the order of AddWithValue calls must match the order of the
            // placeholders.
            oleDbCom.CommandText = "Select * from Notes where Issue_Id=?;";
            // A null IssueId is sent as DBNull. Because "= NULL" matches nothing in SQL, that
            // returns an empty table.
            oleDbCom.Parameters.AddWithValue("@IssueId", (object)IssueId ?? DBNull.Value);
            oleDBAdapter.SelectCommand = oleDbCom;
            oleDS = new System.Data.DataSet();
            try
            {
                oleDBAdapter.Fill(oleDS);
                Diagnostic.AddLog("Getting Notes For Issue Finished");
                return oleDS;
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Getting Notes For Issue Failed: " + Error.Message);
            }
            return new System.Data.DataSet();
        }

        /// <summary>
        /// Saves a new issue
        /// </summary>
        public bool Save_New_Issue(string Header, string Message, int EmailId, string DueDate, string Uniqueid, int CategoryId, int SubCategoryId, int Priority, int status)
        {
            Diagnostic.AddLog("Saving New Issue Started");
            try
            {
                // Replaces any lazily created issue adapter, so later Get_Issues calls reuse this
                // one.
                IssueAdapter = new IssuesTableAdapter();
                IssueAdapter.Connection.ConnectionString = ConnectionString; 
                // The created time is the local DateTime.Now, and the user name and ID come from
                // the app controller's current user. The argument order follows the adapter's
                // Insert, which puts status before priority, the reverse of this method's
                // parameters. A null Uniqueid or a missing current user throws here and makes the
                // method return false.
                IssueAdapter.Insert(Header, Message, DateTime.Now, EmailId, MainWindow.Get_App_Controller().User.Name, CategoryId, SubCategoryId, status, Priority,Uniqueid.ToString(), MainWindow.Get_App_Controller().User.ID);
                Diagnostic.AddLog("Saving new Issue Finished");
                return true;
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Saving New Issue Error:" + Error.Message);
            }
            return false;
        }

        /// <summary>
        /// Gets issue id from guid
        /// </summary>
        public int Get_Issue_Id_From_Guid(string Guid)
        {
            // Returns the ID of the first issue whose Guid column equals the argument, or -1 when
            // none matches or the query fails.
            Diagnostic.AddLog("Getting Issue Id From Guid Started");
            System.Data.OleDb.OleDbDataAdapter oleDBAdapter = new System.Data.OleDb.OleDbDataAdapter();
            System.Data.OleDb.OleDbCommand oleDbCom = new System.Data.OleDb.OleDbCommand();
            System.Data.OleDb.OleDbConnection oleDbConn = new System.Data.OleDb.OleDbConnection();
            oleDbConn.ConnectionString = ConnectionString;
            oleDbCom.Connection = oleDbConn;
            oleDbCom.CommandText = "Select * from Issues where Guid=?;";
            // The null-to-DBNull mapping makes a null Guid match no row, so the result is -1.
            oleDbCom.Parameters.AddWithValue("@Guid", (object)Guid ?? DBNull.Value);
            oleDBAdapter.SelectCommand = oleDbCom;
            System.Data.DataSet oleDS = new System.Data.DataSet();
            try
            {
                oleDBAdapter.Fill(oleDS);
                // Both checks are needed because a table with no rows still exists after Fill, and
                // indexing Rows[0] on it would throw.
                if (oleDS.Tables.Count > 0)
                {
                    if (oleDS.Tables[0].Rows.Count > 0)
                    {
                        Diagnostic.AddLog("Getting Issue Id From Guid Finished");
                        // The ID cell is turned into text and parsed back into an int. For
                        // example, a cell holding 15 gives "15" and then 15.
                        return int.Parse(oleDS.Tables[0].Rows[0]["ID"].ToString());
                    }
                }
                return -1;
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Getting Issue Id From Guid Failed: " + Error.Message);
            }
            return -1;
        }

        /// <summary>
        /// Gets note id from guid
        /// </summary>
        public int Get_Note_Id_From_Guid(string Guid)
        {
            // Same lookup as Get_Issue_Id_From_Guid, applied to the Notes table.
            Diagnostic.AddLog("Getting Note Id From Guid Started");
            System.Data.OleDb.OleDbDataAdapter oleDBAdapter = new System.Data.OleDb.OleDbDataAdapter();
            System.Data.OleDb.OleDbCommand oleDbCom = new System.Data.OleDb.OleDbCommand();
            System.Data.OleDb.OleDbConnection oleDbConn = new System.Data.OleDb.OleDbConnection();
            oleDbConn.ConnectionString = ConnectionString;
            oleDbCom.Connection = oleDbConn;
            oleDbCom.CommandText = "Select * from Notes where Guid=?;";
            oleDbCom.Parameters.AddWithValue("@Guid", (object)Guid ?? DBNull.Value);
            oleDBAdapter.SelectCommand = oleDbCom;
            System.Data.DataSet oleDS = new System.Data.DataSet();
            try
            {
                oleDBAdapter.Fill(oleDS);
                if (oleDS.Tables.Count > 0)
                {
                    if (oleDS.Tables[0].Rows.Count > 0)
                    {
                        Diagnostic.AddLog("Getting Note Id From Guid Finished");
                        return int.Parse(oleDS.Tables[0].Rows[0]["ID"].ToString());
                    }
                }
                return -1;
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Getting Note Id From Guid: " + Error.Message);
            }
            return -1;
        }

        /// <summary>
        /// Gets an email Id from an email uid
        /// </summary>
        public int Get_Email_ID_From_UID(string Email_UID)
        {
            // Finds the first email whose Email_UId equals the argument and returns its ID. It
            // returns -1 when there is no match, the argument is null, or the query fails.
            Diagnostic.AddLog("Getting Email Id From Guid Started");
            System.Data.OleDb.OleDbDataAdapter oleDBAdapter = new System.Data.OleDb.OleDbDataAdapter();
            System.Data.OleDb.OleDbCommand oleDbCom = new System.Data.OleDb.OleDbCommand();
            System.Data.OleDb.OleDbConnection oleDbConn = new System.Data.OleDb.OleDbConnection();
            oleDbConn.ConnectionString = ConnectionString;
            oleDbCom.Connection = oleDbConn;
            oleDbCom.CommandText = "Select * from Emails where Email_UId=?;";
            oleDbCom.Parameters.AddWithValue("@Email_UId", (object)Email_UID ?? DBNull.Value);
            oleDBAdapter.SelectCommand = oleDbCom;
            System.Data.DataSet oleDS = new System.Data.DataSet();
            try
            {
                oleDBAdapter.Fill(oleDS);
                if (oleDS.Tables.Count > 0)
                {
                    if (oleDS.Tables[0].Rows.Count > 0)
                    {
                        Diagnostic.AddLog("Getting Email Id From Guid Finished");
                        return int.Parse(oleDS.Tables[0].Rows[0]["ID"].ToString());
                    }
                }
                return -1;
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Getting Email Id From Guid: " + Error.Message);
            }
            return -1;
        }

        /// <summary>
        /// Gets email from an Id
        /// </summary>
        public Email Get_Email_From_ID(string Email_ID)
        {
            // The ID is passed as a string parameter, so the provider must convert it to the
            // column's type when comparing.
            Diagnostic.AddLog("Getting Email From ID Started");
            System.Data.OleDb.OleDbDataAdapter oleDBAdapter = new System.Data.OleDb.OleDbDataAdapter();
            System.Data.OleDb.OleDbCommand oleDbCom = new System.Data.OleDb.OleDbCommand();
            System.Data.OleDb.OleDbConnection oleDbConn = new System.Data.OleDb.OleDbConnection();
            oleDbConn.ConnectionString = ConnectionString;
            oleDbCom.Connection = oleDbConn;
            oleDbCom.CommandText = "Select * from Emails where ID=?;";
            oleDbCom.Parameters.AddWithValue("@ID", (object)Email_ID ?? DBNull.Value);
            oleDBAdapter.SelectCommand = oleDbCom;
            System.Data.DataSet oleDS = new System.Data.DataSet();
            try
            {
                oleDBAdapter.Fill(oleDS);
                if (oleDS.Tables.Count > 0)
                {
                    if (oleDS.Tables[0].Rows.Count > 0)
                    {
                        // The inner try keeps errors in building the Email separate from errors in
                        // the query. Either kind ends with a default Email being returned.
                        try
                        {

                            Email em = new Email { };
                            em.Id = int.Parse(oleDS.Tables[0].Rows[0]["ID"].ToString());
                            // A DBNull cell turns into "" under ToString, so both DBNull and empty
                            // text map to "" here and in the three text fields below.
                            if (!String.IsNullOrEmpty(oleDS.Tables[0].Rows[0]["Email_UId"].ToString()))
                            {
                                em.Email_UId = oleDS.Tables[0].Rows[0]["Email_UId"].ToString();
                            }
                            else
                            {
                                em.Email_UId = "";
                            }
                            if (!String.IsNullOrEmpty(oleDS.Tables[0].Rows[0]["Header"].ToString()))
                            {
                                em.Header = oleDS.Tables[0].Rows[0]["Header"].ToString();
                            }
                            else
                            {
                                em.Header = "";
                            }
                            if (!String.IsNullOrEmpty(oleDS.Tables[0].Rows[0]["Message"].ToString()))
                            {
                                em.Message = oleDS.Tables[0].Rows[0]["Message"].ToString();
                            }
                            else
                            {
                                em.Message = "";
                            }
                            if (!String.IsNullOrEmpty(oleDS.Tables[0].Rows[0]["FromAddress"].ToString()))
                            {
                                em.FromAddress = oleDS.Tables[0].Rows[0]["FromAddress"].ToString();
                            }
                            else
                            {
                                em.FromAddress = "";
                            }
                            if (oleDS.Tables[0].Rows[0]["DateReceived"] != null)
                            {
                                // DateTime.Parse reads the cell's text using the current culture.
                                // If the text cannot be parsed, the inner catch logs the error and
                                // a default Email is returned.
                                em.DateReceived = DateTime.Parse(oleDS.Tables[0].Rows[0]["DateReceived"].ToString());
                            }
                            else
                            {
                                em.DateReceived = DateTime.MinValue;
                            }
                            if (oleDS.Tables[0].Rows[0]["IsRead"] != null)
                            {
                                // bool.Parse accepts the "True" or "False" text that a boolean
                                // cell produces. Any other text throws and goes to the inner
                                // catch.
                                em.IsRead = bool.Parse(oleDS.Tables[0].Rows[0]["IsRead"].ToString());
                            }
                            else
                            {
                                em.IsRead = false;
                            }
                            if (oleDS.Tables[0].Rows[0]["HasAttachments"] != null)
                            {
                                em.HasAttachments = bool.Parse(oleDS.Tables[0].Rows[0]["HasAttachments"].ToString());
                            }
                            else
                            {
                                em.HasAttachments = false;
                            }
                            Diagnostic.AddLog("Getting Email From ID Finished");
                            return em;
                        }
                        catch (Exception Error)
                        {
                            Diagnostic.AddLog("Getting Email From ID Error: " + Error.Message);
                        }
                    }
                }
                // No matching row, or a failed mapping, gives an Email with every property at its
                // default. The caller can tell this apart from a real email only by inspecting its
                // fields.
                return new Email { };
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Getting Email By Id Failed: " + Error.Message);
            }
            return new Email { };
        }



        /// <summary>
        /// Gets all unfinished issues from the database
        /// </summary>
        /// <returns>The open issues</returns>
        public DatabaseDataSet.OpenIssuesDataTable Get_Open_Tasks()
        {
            // A new OpenIssues adapter is built on every call and not stored. The adapter's own
            // query decides which issues count as open.
            Diagnostic.AddLog("Getting Open Tasks Started");
            try
            {
                OpenIssuesTableAdapter Adapter = new OpenIssuesTableAdapter();
                Adapter.Connection.ConnectionString = ConnectionString;
                Diagnostic.AddLog("Getting Open Tasks Finished");
                return Adapter.GetData();
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Getting Open Tasks Error: " + Error.Message);
            }
            return new DatabaseDataSet.OpenIssuesDataTable();
        }

        /// <summary>
        /// Gets an issue from an Id
        /// </summary>
        public DatabaseDataSet.IssuesRow Get_Issue_From_Id(int Id)
        {
            Diagnostic.AddLog("Getting Issue from Id");
            if (IssueAdapter == null)
            {
                IssueAdapter = new IssuesTableAdapter();
                IssueAdapter.Connection.ConnectionString = ConnectionString;
            }

            try
            {
                // Loads every issue and then picks the first one with a matching ID in memory. If
                // none matches, First throws InvalidOperationException, which is logged here as a
                // loading error.
                return (from c in IssueAdapter.GetData() where c.ID == Id select c).First();
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Loading Issues Error: " + Error.Message);
            }
            // No issue has this Id, or the load failed: callers check for null.
            return null;
        } 
    }
}
