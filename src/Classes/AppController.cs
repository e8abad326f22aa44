/*
 * Central controller that the windows reach through MainWindow.Get_App_Controller(). It owns one
 * EmailController and one DatabaseController, keeps the logged-in user, and sends mail over SMTP
 * using the stored email settings. Building an instance creates the archive and attachment folders
 * under the current working directory, so the paths from the directory accessors exist once the
 * constructor returns. User stays null until a LogIn call succeeds. Send_Notifications and
 * Send_Email read the email settings again on every call and build a new SmtpClient from them, so
 * changed settings take effect on the next send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Net;
using System.Net.Mail;
using System.IO;

using System.Threading;
using ReminderInbox;
using System.Diagnostics;
using Microsoft.Win32;
using System.Text;
using System.Data;
using System.Data.OleDb;



namespace ReminderInbox.Classes
{
    class AppController
    {


        EmailController Email_Controller;
        DatabaseController Database_Controller;
        /// <summary>
        /// Set only by a successful LogIn. A later failed LogIn leaves it holding the previous
        /// match.
        /// </summary>
        DatabaseDataSet.UsersRow ActiveUser;
       


        /// <summary>
        /// Static, so every AppController shares it, and each new instance resets it to false even
        /// if another instance had logged in.
        /// </summary>
        static bool IsLoggedIn;

        /// <summary>
        /// Both folder paths are full paths, filled in by Create_Folders during construction.
        /// </summary>
        string EmailFolder = "";
        string AttachmentFolder = "";


        #region Constructors
        public AppController()
        {

            Email_Controller = new EmailController();
            Database_Controller = new DatabaseController();

            IsLoggedIn = false;

           
            Create_Folders();

        }
        #endregion

        /// <summary>
        /// Paths are fixed from the working directory at construction time. If the working
        /// directory changes later, these paths do not follow it. Folders that already exist are
        /// left as they are.
        /// </summary>
        private void Create_Folders()
        {

            string dir = System.IO.Directory.GetCurrentDirectory();

            EmailFolder = dir + "\\EmailArchive";
            AttachmentFolder = dir + "\\EmailAttachments";
            if (!System.IO.Directory.Exists(EmailFolder))
            {
                System.IO.Directory.CreateDirectory(EmailFolder);
            }
            if (!System.IO.Directory.Exists(AttachmentFolder))
            {
                System.IO.Directory.CreateDirectory(AttachmentFolder);
            }
        }
        public string Get_Email_Directory
        {
            get
            {
                return EmailFolder;
            }
        }


        /// <summary>
        /// Returns the first stored settings row. When none is stored, it returns a blank row from
        /// a new, separate table that is never saved, so callers always get a row rather than null.
        /// </summary>
        public DatabaseDataSet.EmailSettingsRow Get_Email_Settings()
        {
            DatabaseDataSet.EmailSettingsDataTable Settings_Table = Database_Controller.Get_EmailSettings();

            if (Settings_Table.Count > 0)
            {
                return Settings_Table.First();
            }
            else
            {
                return new DatabaseDataSet.EmailSettingsDataTable().NewEmailSettingsRow();
            }
        }

        #region Accessors

        public string Get_Attachment_Directory
        {

            get
            {
                return AttachmentFolder;
            }

        }

        public DatabaseController Database
        {
            get
            {
                return Database_Controller;
            }


        }

        public EmailController Email
        {
            get
            {
                return Email_Controller;
            }
        }

        public DatabaseDataSet.UsersRow User
        {
            get
            {
                return ActiveUser;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false straight away for a null or empty id, without reading the database.
        /// Otherwise it compares the id exactly against the LogIn column of the active users. If
        /// several users match, the first one becomes the active user.
        /// </summary>
        public bool LogIn(string UserId)
        {

            if (!String.IsNullOrEmpty(UserId))
            {
                try
                {
                    List<DatabaseDataSet.UsersRow> users_items = Database_Controller.Get_Active_Users().ToList<DatabaseDataSet.UsersRow>();

                    var logon_users = from items in users_items
                                      where items.LogIn == UserId
                                      select items;

                    if (logon_users.Count() > 0)
                    {
                        ActiveUser = logon_users.First();
                        IsLoggedIn = true;

                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception ex)
                {

                    // Any exception from reading the users is treated as a missing Access driver.
                    // The installer is started from the Install folder under the working
                    // directory, and the method still falls through to return false, so the caller
                    // has to try logging in again.
                    MessageBox.Show("Connection failed, Will try to install MS Access Drivers.");

                    string currentPath = System.IO.Directory.GetCurrentDirectory() + "/Install/";

                    Process.Start(currentPath + "AccessDatabaseEngine_x64.exe");


                }

            }


            return false;
        }

       

        /// <summary>
        /// Runs Get_New_Emails_From_Web on a new thread and returns at once. Nothing here waits for
        /// it or reports when it finishes.
        /// </summary>
        public void Download_Emails_Async()
        {

            Thread downloadThread = new Thread(Email_Controller.Get_New_Emails_From_Web);
            downloadThread.Start();

        }

        public bool LoggedIn
        {
            get
            {
                return IsLoggedIn;
            }
        }

        /// <summary>
        /// Sends one reminder mail for each open task whose reminder time has passed. After each
        /// send it clears the task's EmailReminder flag in memory and in the Notes table so the
        /// mail is not sent twice. It does nothing when the settings are not set, there are no open
        /// tasks, or no SMTP user name is stored.
        /// </summary>
        public void Send_Notifications()
        {


            DatabaseDataSet.EmailSettingsRow Settings = Get_Email_Settings();
            
            //Send email notifications for overdue items

            /* Format "11/20/13 12:00:00"*/
            if (Settings.SettingsSet)
            {

                //check tasks
                DatabaseDataSet.OpenIssuesDataTable Tasks = Database_Controller.Get_Open_Tasks();

                DatabaseDataSet.UsersDataTable Users = Database_Controller.Get_Users();


                //Setup command to reset email reminder
                System.Data.OleDb.OleDbDataAdapter oledbAdapter = new System.Data.OleDb.OleDbDataAdapter();
                // The command reuses the table adapter's connection object, whose connection
                // string is replaced with the one from the app-wide controller. The same command
                // is reused for every task.
                System.Data.OleDb.OleDbCommand command = new System.Data.OleDb.OleDbCommand();
                ReminderInbox.DatabaseDataSetTableAdapters.OpenIssuesTableAdapter tableadapter = new ReminderInbox.DatabaseDataSetTableAdapters.OpenIssuesTableAdapter();

                command.Connection = tableadapter.Connection;
                command.Connection.ConnectionString = MainWindow.Get_App_Controller().Database_Controller.GetConnectionString;

                oledbAdapter.UpdateCommand = command;


                if (Tasks.Count > 0 && !String.IsNullOrEmpty(Settings.UserName))
                {
                    foreach (DatabaseDataSet.OpenIssuesRow task in Tasks)
                    {

                        // ReminderDate is a string parsed with the current culture, in a form like
                        // "11/20/13 12:00:00"; an empty one, or one that does not parse, means no
                        // reminder and is skipped. -1 means the task has no assignee.
                        if (task.EmailReminder && string.IsNullOrEmpty(task.ReminderDate) == false && DateTime.TryParse(task.ReminderDate, out DateTime ReminderDate) && ReminderDate <= DateTime.Now && task.Assigned_User_Id != -1)
                        {
                            //Get users email address from assigned user; null when no user has that ID
                            DatabaseDataSet.UsersRow assigned_user = Users.Where(c => c.ID == task.Assigned_User_Id).FirstOrDefault();


                            // Tasks whose user is unknown or has no address are skipped without a
                            // message and keep their flag, so every call checks them again.
                            if (assigned_user != null && !String.IsNullOrEmpty(assigned_user.EmailAddress))
                            {
                                //send notification to assigned user
                            

                                    //send email

                                    try
                                    {


                                        
                                        SmtpClient client = new SmtpClient();

                                        client.Port = Settings.PortSend;
                                        client.Host = Settings.ServerSend;
                                        client.EnableSsl = Settings.UseSSL;

                                        client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                                        client.UseDefaultCredentials = false;

                                        client.Credentials = new System.Net.NetworkCredential(Settings.UserName, Settings.Password);


                                        //mailing
                                        string subject = "";
                                        // A 40-character note gives a 29-character subject, and a
                                        // note of 30 characters or fewer is used whole. The body
                                        // always carries the full note.
                                        if (task.Note.Length > 30)
                                        {
                                            subject = task.Note.Substring(0, 29);
                                        }
                                        else
                                        {
                                            subject = task.Note;
                                        }


                                        MailMessage mail = new MailMessage(Settings.EmailAddress, assigned_user.EmailAddress, "Reminder: " + subject, task.Note);

                                        mail.BodyEncoding = System.Text.Encoding.UTF8;

                                        mail.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;

                                        // 10000 ms, so each reminder send gives up after ten
                                        // seconds.
                                        client.Timeout = 10000;

                                        client.Send(mail);

                                        //reset reminder flag


                                        task.EmailReminder = false;
                                        // This reset runs only after Send returned. If Send
                                        // throws, the outer catch shows the error and the flag
                                        // stays set, so the task is tried again on the next call.
                                        try
                                        {
                                            //Reset reminder email flag
                                            command.CommandText = "update Notes set EmailReminder=false where ID=?;";
                                            command.Parameters.Clear();
                                            // OleDb binds parameters by position to the ?
                                            // placeholder, so the name given here is not used for
                                            // matching.
                                            command.Parameters.AddWithValue("@ID", task.ID);


                                            oledbAdapter.UpdateCommand.Connection.Open();
                                            oledbAdapter.UpdateCommand.ExecuteNonQuery();
                                            oledbAdapter.UpdateCommand.Connection.Close();

                                        }
                                        catch (Exception ex)
                                        {
                                            // Closed here too, so the next task's reset can open it.
                                            oledbAdapter.UpdateCommand.Connection.Close();
                                            Diagnostic.AddLog("Resetting Email Reminder Error: " + ex.Message);
                                        }



                                    
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure on one task shows a message box, and the loop
                                        // then carries on with the next task.
                                        MessageBox.Show(ex.Message);
                                    }


                                

                            }
                        }




                    }
                }

            }


        }
        /// <summary>
        /// Returns true only after the mail has been handed to the server. It returns false when
        /// the settings are not set, or when anything throws; errors are written to the diagnostic
        /// log rather than shown. An empty AttachmentPath means no attachment.
        /// </summary>
        public bool Send_Email(string To, string Subject, string Message, string AttachmentPath)
        {
            try
            {
                DatabaseDataSet.EmailSettingsRow EmailSettings = Get_Email_Settings();

                //test smtp server
                if (EmailSettings.SettingsSet == true)
                {
                    // No Timeout is set here, unlike the reminder mails, so SmtpClient's default
                    // of 100 seconds applies.
                    SmtpClient client = new SmtpClient();


                    client.Port = EmailSettings.PortSend;
                    client.Host = EmailSettings.ServerSend;
                    client.EnableSsl = EmailSettings.UseSSL;

                    client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
                    client.UseDefaultCredentials = false;

                    client.Credentials = new System.Net.NetworkCredential(EmailSettings.UserName, EmailSettings.Password);


                    // Commas in the To string let one message go to several addresses at once.
                    // Disposed when this block is left, sent or not, which releases the attached file.
                    using MailMessage mail = new MailMessage(EmailSettings.EmailAddress, To, Subject, Message);

                    //attach attachment
                    if (AttachmentPath != "")
                    {
                        Attachment file = new Attachment(AttachmentPath, "");

                        mail.Attachments.Add(file);

                    }
                    mail.BodyEncoding = System.Text.Encoding.UTF8;

                    mail.DeliveryNotificationOptions = DeliveryNotificationOptions.OnFailure;

                    client.Send(mail);

                
                    return true;
                }

            }
            catch (Exception ex)
            {
                Diagnostic.AddLog("Error sending email: " + ex.Message);
                return false;
            }
            return false;

        }
        #endregion



    }
}
