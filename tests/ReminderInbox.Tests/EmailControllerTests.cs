/*
 * Runs the email controller against a real POP3 server started for the tests. Pop3Server writes a
 * dovecot config into a temp folder, starts dovecot and waits until its port accepts connections;
 * on disposal it stops the server and removes the folder. Deliver places messages directly into
 * the user's maildir. EmailControllerTests downloads those messages into the test database and
 * checks the saved rows, archive files and attachment files, while ConnectionCheckTests tries
 * logins. Both classes belong to the Database collection, so xUnit runs them one after the other
 * and their two servers never hold the port at the same time.
 */
using System.Diagnostics;
using System.Net.Sockets;
using MimeKit;
using ReminderInbox.Classes;
using Xunit;

namespace ReminderInbox.Tests
{
    /// <summary>
    /// Debian's dovecot-pop3d on 127.0.0.1:11110, user "team" with password "secret", from a config
    /// in a temp folder (dovecot 2.3, run as root).
    /// </summary>
    public sealed class Pop3Server : IDisposable
    {
        /// <summary>
        /// Both fixtures listen on this one port, which is why their test classes must not run in
        /// parallel.
        /// </summary>
        public const int Port = 11110;
        /// <summary>
        /// Holds the config, runtime files, log and mail, and is deleted in Dispose.
        /// </summary>
        public readonly string Folder = Directory.CreateTempSubdirectory("pop3").FullName;
        public string Maildir => Path.Combine(Folder, "mail", "team");
        string Config => Path.Combine(Folder, "dovecot.conf");

        public Pop3Server()
        {
            // Mode rwxr-xr-x lets other users, such as the mail user that userdb assigns, enter
            // the folder and reach the maildir beneath it.
            File.SetUnixFileMode(Folder, (UnixFileMode)0b111_101_101);
            // The maildir needs new, cur and tmp subfolders before the server can read it.
            foreach (string sub in new[] { "new", "cur", "tmp" })
            {
                Directory.CreateDirectory(Path.Combine(Maildir, sub));
            }
            // This is an interpolated verbatim string, so each doubled brace becomes a literal
            // brace in the config. The config allows plain-text logins without SSL, gives any user
            // one static password, maps each user to a maildir under Folder and runs the login and
            // anvil services without chroot.
            File.WriteAllText(Config, $@"protocols = pop3
listen = 127.0.0.1
base_dir = {Folder}/run
state_dir = {Folder}/run
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain
auth_failure_delay = 0
first_valid_uid = 1
mail_location = maildir:{Folder}/mail/%u
log_path = {Folder}/dovecot.log
passdb {{
  driver = static
  args = password=secret
}}
userdb {{
  driver = static
  args = uid=mail gid=mail home={Folder}/mail/%u
}}
service pop3-login {{
  inet_listener pop3 {{
    port = {Port}
  }}
  chroot =
}}
service anvil {{
  chroot =
}}
");
            // Run waits for the started process to exit, so the loop below polls until the server
            // actually listens.
            Run("dovecot", "-c " + Config);
            // Tries to connect up to 50 times, 100 ms apart, which is about five seconds in all.
            // The first successful connection ends the constructor; if none succeeds, the
            // exception carries dovecot's log.
            for (int i = 0; i < 50; i++)
            {
                try
                {
                    using TcpClient client = new TcpClient("127.0.0.1", Port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("dovecot did not start: " + File.ReadAllText(Path.Combine(Folder, "dovecot.log")));
        }

        /// <summary>Delivers a message into the user's maildir.</summary>
        public void Deliver(MimeMessage message, string name)
        {
            // Writing into new makes the message appear to the server as newly arrived.
            message.WriteTo(Path.Combine(Maildir, "new", name));
            // Files written by the test process are handed to the mail user that dovecot's userdb
            // reads mail as.
            Run("chown", "-R mail:mail " + Path.Combine(Folder, "mail"));
        }

        static void Run(string program, string arguments)
        {
            using Process process = Process.Start(program, arguments);
            process.WaitForExit();
        }

        public void Dispose()
        {
            // Stops the server through its own config before the folder holding that config is
            // deleted.
            Run("doveadm", "-c " + Config + " stop");
            Directory.Delete(Folder, true);
        }
    }

    [Collection("Database")]
    public class EmailControllerTests : TestDatabase, IClassFixture<Pop3Server>
    {
        readonly Pop3Server Server;

        public EmailControllerTests(Pop3Server server)
        {
            Server = server;
        }

        /// <summary>
        /// Builds an unsaved settings row aimed at the local server and its test account. The set
        /// argument fills SettingsSet, which the download test switches off to show that unset
        /// settings download nothing.
        /// </summary>
        DatabaseDataSet.EmailSettingsRow Settings(bool set)
        {
            DatabaseDataSet.EmailSettingsRow settings = new DatabaseDataSet.EmailSettingsDataTable().NewEmailSettingsRow();
            settings.ServerReceive = "127.0.0.1";
            settings.PortReceive = Pop3Server.Port;
            settings.UseSSL = false;
            settings.UserName = "team";
            settings.Password = "secret";
            settings.SettingsSet = set;
            return settings;
        }

        [Fact]
        public void Download_saves_new_messages_archives_them_and_stores_attachments_once()
        {
            MimeMessage plain = new MimeMessage();
            plain.From.Add(new MailboxAddress("Ann", "ann@example.com"));
            plain.To.Add(MailboxAddress.Parse("team@example.com"));
            plain.Subject = "Printer";
            plain.Date = new DateTimeOffset(2026, 12, 1, 9, 30, 0, TimeSpan.Zero);
            plain.Body = new TextPart("plain") { Text = "It jams" };
            Server.Deliver(plain, "1.eml");

            MimeMessage withFile = new MimeMessage();
            withFile.From.Add(MailboxAddress.Parse("bob@example.com"));
            withFile.To.Add(MailboxAddress.Parse("team@example.com"));
            withFile.Cc.Add(MailboxAddress.Parse("carol@example.com"));
            withFile.Subject = "Invoice";
            BodyBuilder body = new BodyBuilder { TextBody = "See the file" };
            body.Attachments.Add("invoice.txt", "total 42"u8.ToArray());
            withFile.Body = body.ToMessageBody();
            Server.Deliver(withFile, "2.eml");

            string archive = Directory.CreateDirectory(Path.Combine(Folder, "EmailArchive")).FullName;
            string attachments = Directory.CreateDirectory(Path.Combine(Folder, "EmailAttachments")).FullName;
            EmailController controller = new EmailController();

            // With SettingsSet false, no email is saved.
            controller.Download_New_Emails(Settings(false), Database, archive, attachments);
            Assert.Empty(Database.Get_Unread_Emails());

            controller.Download_New_Emails(Settings(true), Database, archive, attachments);
            // The second download finds the same two messages on the server, and the count of two
            // below shows that they are not saved twice.
            controller.Download_New_Emails(Settings(true), Database, archive, attachments);

            List<Email> emails = Database.Get_Unread_Emails();
            Assert.Equal(2, emails.Count);
            Email first = emails.Single(e => e.Header == "Printer");
            Assert.Equal(("ann@example.com", "", "It jams", false, false), (first.FromAddress, first.CCAddress, first.Message.Trim(), first.IsRead, first.HasAttachments));
            // The message date is stored converted to local time.
            Assert.Equal(plain.Date.LocalDateTime, first.DateReceived);
            Email second = emails.Single(e => e.Header == "Invoice");
            Assert.Equal(("bob@example.com", "carol@example.com", "See the file", true), (second.FromAddress, second.CCAddress, second.Message.Trim(), second.HasAttachments));

            string fileName = (string)Assert.Single(Database.Get_Email_Attachments(second.Id).Tables[0].Rows.Cast<System.Data.DataRow>())["FileName"];
            // The stored name is the email ID, an underscore and the original file name, and the
            // file on disk holds the attachment's content.
            Assert.Equal(second.Id + "_invoice.txt", fileName);
            Assert.Equal("total 42", File.ReadAllText(Path.Combine(attachments, fileName)));
            // There is one archive file per message, and the single attachment was written once
            // even though the download ran twice.
            Assert.Equal(2, Directory.GetFiles(archive, "*.eml").Length);
            Assert.Single(Directory.GetFiles(attachments));

            // The Inbox's Delete button: the email stays on the server but is not downloaded again.
            Assert.Equal(1, Execute(new DatabaseDataSetTableAdapters.EmailsTableAdapter(), "delete * from emails where ID=?;", first.Id));
            // Running the download again after the delete does not bring the deleted message back,
            // so only the invoice remains unread.
            controller.Download_New_Emails(Settings(true), Database, archive, attachments);
            Assert.Equal("Invoice", Assert.Single(Database.Get_Unread_Emails()).Header);
        }
    }

    /// <summary>
    /// A server of its own: after a failed login, dovecot delays the next logins from the address.
    /// </summary>
    [Collection("Database")]
    public class ConnectionCheckTests : IClassFixture<Pop3Server>
    {
        [Fact]
        public void Connection_check_accepts_the_right_password_only()
        {
            EmailController controller = new EmailController();

            // The right password is tried first, so the server's delay after the failed login
            // below cannot affect it.
            Assert.True(controller.Check_Connection_Settings("team", "secret", Pop3Server.Port, "127.0.0.1", false, 0, ""));
            Assert.False(controller.Check_Connection_Settings("team", "wrong", Pop3Server.Port, "127.0.0.1", false, 0, ""));
        }
    }
}
