/*
 * Compose window that prefills To, subject and message from its constructor. The user can add
 * recipients from the active users or their own address, attach one file, and send through the app
 * controller's Send_Email. Recipients build up in the To box as one comma-separated string, which
 * is passed on unchanged. _FilePath stays empty until a file is picked, and Send_Email reads an
 * empty path as no attachment. A successful send hides the window rather than closing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Net.Mail;
using ReminderInbox;
using System.Diagnostics;

namespace ReminderInbox.Windows
{
    /// <summary>
    /// Interaction logic for Window_SendEmail.xaml
    /// </summary>
    public partial class Window_SendEmail : Window
    {

        string _To = null;
        string _Subject = null;
        string _Message = null;
        /// <summary>
        /// An empty string, not null, means no attachment. The constructor sets it, and only
        /// picking a file changes it.
        /// </summary>
        string _FilePath = null;
        public Window_SendEmail(string To,string Subject,string Message)
        {
            InitializeComponent();

            //Need to fill combo box with active users
            List<DatabaseDataSet.UsersRow> users_items = MainWindow.Get_App_Controller().Database.Get_Active_Users();
            combobox_users.ItemsSource = users_items;
            combobox_users.DisplayMemberPath = "Name";


            _FilePath = "";

            _To = To;
            _Subject = Subject;
            _Message = Message;

            textbox_To.Text = _To;
            textbox_subject.Text = _Subject;
            textbox_message.Text = _Message;
        }

        /// <summary>
        /// Does nothing at all when the logged-in user lacks CanEditEmail. To and subject must both
        /// be non-empty; the message may be empty. The fields are read again from the text boxes,
        /// so edits made after construction are what gets sent.
        /// </summary>
        private void button_send_Click(object sender, RoutedEventArgs e)
        {
            //check security
            if (MainWindow.Get_App_Controller().User.CanEditEmail == true)
            {

                _To = textbox_To.Text;
                _Message = textbox_message.Text;
                _Subject = textbox_subject.Text;

                //check to address is provided
                if (_To != null && !String.IsNullOrEmpty(_To) && !String.IsNullOrEmpty(_Subject))
                {

                    try
                    {

                        // Send_Email reports failure by returning false rather than throwing, so
                        // the window hides only when the mail went out.
                        if (MainWindow.Get_App_Controller().Send_Email(_To, _Subject, _Message, _FilePath))
                        {
                            this.Hide();
                        }
                        else
                        {
                            MessageBox.Show("Failed to send email");
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Failed to send email");
                    }

                    
                    

                }
                else
                {
                    MessageBox.Show("Please fill in the required fields");
                }

                
            }
        }

        private void combobox_users_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_users.SelectedIndex != -1)
            {

                DatabaseDataSet.UsersRow user = (DatabaseDataSet.UsersRow)combobox_users.SelectedItem;

                if (!String.IsNullOrEmpty(user.EmailAddress))
                {

                    if (String.IsNullOrEmpty(textbox_To.Text))
                    {
                        //emtpy add to it
                        textbox_To.Text = user.EmailAddress;
                    }
                    else
                    {
                        if (!textbox_To.Text.TrimEnd().EndsWith(","))
                        {
                            textbox_To.Text += ", ";
                            
                        }
                        textbox_To.Text += user.EmailAddress;
                    }
                }
                else
                {
                    MessageBox.Show("User does not have email address on file");
                }

            }
        }

        /// <summary>
        /// Uses the same append rule as the user list, but with the logged-in user's address. The
        /// address goes into the To list, since the message has no separate copy field. A user
        /// without an address on file is skipped without a message.
        /// </summary>
        private void checkbox_ccSelf_Checked(object sender, RoutedEventArgs e)
        {
            if (checkbox_ccSelf.IsChecked.Value)
            {

                //check for empty email address
                if (!String.IsNullOrEmpty(MainWindow.Get_App_Controller().User.EmailAddress))
                {

                    if (String.IsNullOrEmpty(textbox_To.Text))
                    {
                        //emtpy add to it
                        textbox_To.Text = MainWindow.Get_App_Controller().User.EmailAddress;
                    }
                    else
                    {
                        if (!textbox_To.Text.TrimEnd().EndsWith(","))
                        {
                            textbox_To.Text += ", ";

                        }
                        textbox_To.Text += MainWindow.Get_App_Controller().User.EmailAddress;
                    }
                
                }
            }
        }

        private void button_OpenAttachment_Click(object sender, RoutedEventArgs e)
        {
           
            if (combobox_attachments.SelectedIndex != -1)
            {

            

                try
                {
                    string AttachmentPath = "";
                    // A selected item that contains a backslash is treated as a full path. Any
                    // other item is treated as a file name inside the attachment folder.
                    if (((string)combobox_attachments.SelectedItem).Contains("\\"))
                    {
                        AttachmentPath = (string)combobox_attachments.SelectedItem;
                    }
                    else
                    {
                        AttachmentPath = MainWindow.Get_App_Controller().Get_Attachment_Directory + "\\" + (string)combobox_attachments.SelectedItem;
                    }
                    Process.Start(AttachmentPath);
                }
                catch (Exception ex)
                {
                    // Errors from opening the file, such as a missing file, are shown in a message
                    // box rather than thrown.
                    MessageBox.Show(ex.Message);
                }
            }
        }

        private void button_SaveAttachment_Click(object sender, RoutedEventArgs e)
        {

            // Uses the Windows Forms dialog, so DialogResult.OK marks a confirmed choice.
            // Cancelling leaves the list and _FilePath as they were.
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();


            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Only one file is sent, so the file just chosen replaces any listed before it and
                // is the one selected.
                combobox_attachments.Items.Clear();
                combobox_attachments.Items.Add(dialog.FileName);
                combobox_attachments.SelectedIndex = 0;
                // This path is what the send button passes to Send_Email.
                _FilePath = dialog.FileName;
            }
        }
    }
}
