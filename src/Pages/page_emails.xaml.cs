/*
 * Lists emails from the database in a grid and lets the user read one, open its attachments,
 * toggle its read flag, delete it, reply, or turn it into an issue. Selecting a row stores it in
 * SelectedEmail, which every action button then uses. EmailList holds the list the grid shows, so
 * a deleted email can be removed locally before the grid is refreshed. The Inbox button fetches
 * mail from the web and reloads unread emails, while the read-emails button switches the grid to
 * emails already read.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace ReminderInbox.Pages
{
    /// <summary>
    /// Interaction logic for page_emails.xaml
    /// </summary>
    public partial class Page_Emails : Page
    {
        /// <summary>
        /// Set only by the grid's selection handler, so it keeps the last selected email until
        /// another row is chosen, even across list reloads.
        /// </summary>
        Classes.Email SelectedEmail;

        List<Classes.Email> EmailList;
        public Page_Emails()
        {
            InitializeComponent();
            // The page starts on unread emails; if there are none, ItemsSource and EmailList are
            // left unset and the grid stays empty.
            List<Classes.Email> _EmailList = MainWindow.Get_App_Controller().Database.Get_Unread_Emails();
            combobox_attachments.IsEnabled = false;
            if (_EmailList.Count > 0)
            {
                EmailList = _EmailList;
                datagrid_Emails.ItemsSource = EmailList;
            }
        }

        private void datagrid_Emails_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // Disabled first so it stays off unless an attachment list is actually loaded below.
            combobox_attachments.IsEnabled = false;
            // SelectedIndex is -1 when the selection is cleared, for instance when ItemsSource is
            // set to null during a reload; the text boxes then keep the previous email's content.
            if (datagrid_Emails.SelectedIndex != -1)
            {
                SelectedEmail = (Classes.Email)datagrid_Emails.SelectedItem;

                textbox_CC.Text = SelectedEmail.CCAddress;
                textbox_From.Text = SelectedEmail.FromAddress;
                textbox_message.Text = SelectedEmail.Message;
                textbox_subject.Text = SelectedEmail.Header;

                if (SelectedEmail.HasAttachments)
                {
                    System.Data.DataSet EmailAttachments = MainWindow.Get_App_Controller().Database.Get_Email_Attachments(SelectedEmail.Id);
                    // A DataSet with no tables leaves the combo box disabled and its items
                    // unchanged.
                    if (EmailAttachments.Tables.Count > 0)
	                   {
                        combobox_attachments.IsEnabled = true;
                        List<string> AttachmentsList = new List<string>();
		                 foreach ( System.Data.DataRow row in EmailAttachments.Tables[0].Rows)
                           {
                           // Only file names are kept; the open button later rebuilds the full
                           // path by joining the name to the attachment directory.
                           AttachmentsList.Add((string)row["FileName"]);
                           }
		                combobox_attachments.ItemsSource = AttachmentsList;
                        // Preselects the first attachment so the open button works without the
                        // user choosing one.
                        combobox_attachments.SelectedIndex = 0;
	                    }

                }
                else
                {
                    combobox_attachments.ItemsSource = null;
                }

            }
        }

        private void button_Done_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedEmail != null)
            {
               // Toggles the flag: an unread email becomes read and a read one becomes unread, and
               // the same database call saves either state. The in-memory flag is changed before
               // the save and stays changed if the save reports failure.
               if (SelectedEmail.IsRead == false)
                {
                    SelectedEmail.IsRead = true;
                    bool _result = MainWindow.Get_App_Controller().Database.Change_Emails_To_Read(SelectedEmail);
                    if (_result)
                    {
                        // Refresh redraws rows from the same list so the new IsRead shows; the
                        // email stays in the current list until it is reloaded, even though it no
                        // longer matches the unread or read filter.
                        datagrid_Emails.Items.Refresh();
                    }
                    else
                    {
                        MessageBox.Show(Classes.Diagnostic.GetLog());
                    }

                }
                else if (SelectedEmail.IsRead == true)
                {
                    SelectedEmail.IsRead = false;
                    bool _result = MainWindow.Get_App_Controller().Database.Change_Emails_To_Read(SelectedEmail);
                    if (_result)
                    {
                        datagrid_Emails.Items.Refresh();
                    }
                    else
                    {
                        MessageBox.Show(Classes.Diagnostic.GetLog());
                    }
                    
                }
            }

        }

        public void Refresh()
        {
            datagrid_Emails.Items.Refresh();
        }

        private void button_newissue_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no row has been selected yet.
            if (SelectedEmail != null)
            {
                MainWindow.Get_Main_Frame().Content = new Page_Issue(this, SelectedEmail);
            }
        }

        private void Button_Inbox_Click(object sender, RoutedEventArgs e)
        {
            // Runs to completion before unread emails are read from the database, so the reload
            // comes after the fetch.
            MainWindow.Get_App_Controller().Email.Get_New_Emails_From_Web();
            List<Classes.Email> _EmailList = MainWindow.Get_App_Controller().Database.Get_Unread_Emails();

            // Cleared first so an empty result shows an empty grid instead of the previous list;
            // EmailList still keeps the old list in that case.
            datagrid_Emails.ItemsSource = null;
            if (_EmailList.Count > 0)
            {
                EmailList = _EmailList;
                datagrid_Emails.ItemsSource = _EmailList;
            }
        }

        private void Button_ReadEmails_Click(object sender, RoutedEventArgs e)
        {
            datagrid_Emails.ItemsSource = null;
            List<Classes.Email> _EmailList = MainWindow.Get_App_Controller().Database.Get_Read_Emails();
            // Unlike the inbox reload, the list is assigned even when it is empty.
            EmailList = _EmailList;
            datagrid_Emails.ItemsSource = _EmailList;
        }

        private void button_OpenAttachment_Click(object sender, RoutedEventArgs e)
        {
            if (combobox_attachments.SelectedIndex != -1)
            {
                try
                {
                    // The trailing separator matters: without it the prefix test below would also
                    // accept a sibling directory whose name starts with the same text.
                    string AttachmentDirectory = System.IO.Path.GetFullPath(MainWindow.Get_App_Controller().Get_Attachment_Directory + "\\");
                    string FullPathToFile = System.IO.Path.GetFullPath(MainWindow.Get_App_Controller().Get_Attachment_Directory + "\\" + (string)combobox_attachments.SelectedItem);
                    // Rejects names that resolve outside the attachment directory, and an empty
                    // name that resolves to the directory itself (equal length). Example:
                    // directory C:\att\ with name ..\a.txt resolves to C:\a.txt, which fails the
                    // prefix test.
                    if (!FullPathToFile.StartsWith(AttachmentDirectory, StringComparison.OrdinalIgnoreCase) || FullPathToFile.Length == AttachmentDirectory.Length)
                    {
                        MessageBox.Show("Attachment cannot be opened");
                        return;
                    }
                    // Opens the file with the program registered for its type; failures such as a
                    // missing file reach the catch and show the exception message.
                    System.Diagnostics.Process.Start(FullPathToFile);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
           }
        }

        private void button_Delete_Click(object sender, RoutedEventArgs e)
        {
            
            
            // The check uses the grid index, but the ID comes from SelectedEmail, which the
            // selection handler sets for that same row.
            if (datagrid_Emails.SelectedIndex != -1)
            {
                OleDbDataAdapter IssuesDataAdapter = new OleDbDataAdapter();
                OleDbCommand Adaptercommand = new OleDbCommand();
                // The table adapter supplies only a connection object; its connection string is
                // then replaced with the one from the database class.
                DatabaseDataSetTableAdapters.EmailsTableAdapter connection = new DatabaseDataSetTableAdapters.EmailsTableAdapter();
                Adaptercommand.Connection = connection.Connection;
                Adaptercommand.Connection.ConnectionString = MainWindow.Get_App_Controller().Database.GetConnectionString;
                // OleDb binds ? placeholders by position, so the parameter name given below does
                // not matter; the single value fills the one placeholder.
                Adaptercommand.CommandText = "delete * from emails where ID=?;";
                Adaptercommand.Parameters.AddWithValue("ID", SelectedEmail.Id);
                IssuesDataAdapter.DeleteCommand = Adaptercommand;
                                try
                {
                    Adaptercommand.Connection.Open();
                    IssuesDataAdapter.DeleteCommand.ExecuteNonQuery();
                    Adaptercommand.Connection.Close();
                    // The email is removed from the local list only after the delete ran without
                    // an exception, and Refresh redraws the grid from that same list.
                    EmailList.Remove(SelectedEmail);
                    datagrid_Emails.Items.Refresh();
                }
                catch (Exception ex)
                {

                    // Close is called here too, so a delete that fails after Open does not leave
                    // the connection open.
                    Adaptercommand.Connection.Close();
                    MessageBox.Show("Error: Failed to delete email");
                }
      
            }
        }


        private void button_reply_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedEmail != null)
            {
                if (MainWindow.Get_App_Controller().User.CanEditEmail)
                {
                    // The reply goes to the sender, prefixes the subject with "Re: " and places
                    // the original message below a dashed separator, leaving the top free for new
                    // text.
                    Windows.Window_SendEmail WindowSendEmail = new Windows.Window_SendEmail(SelectedEmail.FromAddress, "Re: " + SelectedEmail.Header, Environment.NewLine + "-------------------------------" + Environment.NewLine + SelectedEmail.Message);
                    WindowSendEmail.Show();
                }
                else 
                {
                    MessageBox.Show("Your account does not access to email");
                }

            }
        }
    }
}
