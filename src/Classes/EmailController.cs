using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using MailKit.Net.Pop3;
using MimeKit;

namespace ReminderInbox.Classes
{
    /// <summary>
    /// Downloads the shared inbox over POP3 into the database and checks mail server settings.
    /// </summary>
    class EmailController
    {
        /// <summary>
        /// The start-up thread and the Inbox button can both download; one at a time, so no email
        /// is saved twice.
        /// </summary>
        static readonly object DownloadLock = new object();

        /// <summary>
        /// Downloads the new emails with the app's settings, database and folders. Runs on its own
        /// thread at start-up, so it touches no WPF controls and lets no exception out.
        /// </summary>
        public void Get_New_Emails_From_Web()
        {
            try
            {
                AppController App = MainWindow.Get_App_Controller();
                Download_New_Emails(App.Get_Email_Settings(), App.Database, App.Get_Email_Directory, App.Get_Attachment_Directory);
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Getting New Emails Error: " + Error.Message);
            }
        }

        /// <summary>
        /// Saves each message on the server whose UID the database doesn't know yet, and that has
        /// no archive file (a deleted email stays deleted), as an unread email, archives it as
        /// UID.eml and stores its attachments. Does nothing unless the settings are set.
        /// </summary>
        public void Download_New_Emails(DatabaseDataSet.EmailSettingsRow Settings, DatabaseController Database, string EmailFolder, string AttachmentFolder)
        {
            if (!Settings.SettingsSet)
            {
                return;
            }
            lock (DownloadLock)
            {
                Diagnostic.AddLog("Downloading New Emails Started");
                try
                {
                    List<Email> NewEmails = new List<Email>();
                    List<MimeMessage> Messages = new List<MimeMessage>();
                    using (Pop3Client Client = new Pop3Client())
                    {
                        Client.Connect(Settings.ServerReceive, Settings.PortReceive, Settings.UseSSL);
                        Client.Authenticate(Settings.UserName, Settings.Password);
                        IList<string> UIds = Client.GetMessageUids();
                        for (int i = 0; i < UIds.Count; i++)
                        {
                            string ArchiveFile = Path.Combine(EmailFolder, Safe_File_Name(UIds[i]) + ".eml");
                            if (Database.Get_Email_ID_From_UID(UIds[i]) != -1 || File.Exists(ArchiveFile))
                            {
                                continue;
                            }
                            MimeMessage Message = Client.GetMessage(i);
                            Message.WriteTo(ArchiveFile);

                            Email em = new Email { };
                            em.Email_UId = UIds[i];
                            em.Header = Message.Subject;
                            em.Message = Message.TextBody ?? Message.HtmlBody;
                            em.FromAddress = string.Join(", ", Message.From.Mailboxes.Select(c => c.Address));
                            em.CCAddress = string.Join(", ", Message.Cc.Mailboxes.Select(c => c.Address));
                            // A message without a Date header is dated when it is downloaded.
                            em.DateReceived = Message.Date == DateTimeOffset.MinValue ? (DateTime?)null : Message.Date.LocalDateTime;
                            em.IsRead = false;
                            em.HasAttachments = Message.Attachments.Any();
                            NewEmails.Add(em);
                            Messages.Add(Message);
                        }
                        Client.Disconnect(true);
                    }

                    Database.Save_New_Emails(NewEmails);

                    for (int i = 0; i < NewEmails.Count; i++)
                    {
                        if (NewEmails[i].HasAttachments)
                        {
                            Save_Attachments(Messages[i], Database.Get_Email_ID_From_UID(NewEmails[i].Email_UId), Database, AttachmentFolder);
                        }
                    }
                    Diagnostic.AddLog("Downloading New Emails Finished: " + NewEmails.Count.ToString() + " new");
                }
                catch (Exception Error)
                {
                    Diagnostic.AddLog("Downloading New Emails Error: " + Error.Message);
                }
            }
        }

        /// <summary>
        /// Writes each attachment as "EmailId_Name" into the attachment folder and records that name
        /// in EmailAttachments.
        /// </summary>
        private void Save_Attachments(MimeMessage Message, int EmailId, DatabaseController Database, string AttachmentFolder)
        {
            if (EmailId == -1)
            {
                Diagnostic.AddLog("Saving Attachments Error: the email was not saved");
                return;
            }
            int Number = 0;
            foreach (MimeEntity Attachment in Message.Attachments)
            {
                Number++;
                string Name = Attachment is MimePart ? ((MimePart)Attachment).FileName : null;
                string FileName = EmailId.ToString() + "_" + Safe_File_Name(string.IsNullOrEmpty(Name) ? "attachment" + Number.ToString() : Name);
                using (FileStream Stream = File.Create(Path.Combine(AttachmentFolder, FileName)))
                {
                    if (Attachment is MessagePart)
                    {
                        ((MessagePart)Attachment).Message.WriteTo(Stream);
                    }
                    else
                    {
                        ((MimePart)Attachment).Content.DecodeTo(Stream);
                    }
                }

                OleDbConnection Connection = new OleDbConnection();
                Connection.ConnectionString = Database.GetConnectionString;
                OleDbCommand Command = new OleDbCommand("insert into [EmailAttachments] ([Email_Id], [FileName]) values (?, ?);", Connection);
                Command.Parameters.AddWithValue("@Email_Id", EmailId);
                Command.Parameters.AddWithValue("@FileName", FileName);
                try
                {
                    Connection.Open();
                    Command.ExecuteNonQuery();
                }
                catch (Exception Error)
                {
                    Diagnostic.AddLog("Saving Attachment Error: " + Error.Message);
                }
                finally
                {
                    Connection.Close();
                }
            }
        }

        /// <summary>
        /// A name with the characters that a file name can't hold replaced by "_".
        /// </summary>
        private static string Safe_File_Name(string Name)
        {
            return string.Join("_", Name.Split(Path.GetInvalidFileNameChars()));
        }

        /// <summary>
        /// True when the POP3 server accepts the login. The sending server's values are not used:
        /// the settings page passes none, and mail is sent with System.Net.Mail.
        /// </summary>
        public bool Check_Connection_Settings(string UserName, string Password, int PortReceive, string ServerReceive, bool UseSSL, int PortSend, string ServerSend)
        {
            Diagnostic.AddLog("Checking Connection Settings Started");
            try
            {
                using (Pop3Client Client = new Pop3Client())
                {
                    Client.Connect(ServerReceive, PortReceive, UseSSL);
                    Client.Authenticate(UserName, Password);
                    Client.Disconnect(true);
                }
                Diagnostic.AddLog("Checking Connection Settings Finished");
                return true;
            }
            catch (Exception Error)
            {
                Diagnostic.AddLog("Checking Connection Settings Failed: " + Error.Message);
            }
            return false;
        }
    }
}
