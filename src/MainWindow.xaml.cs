/*
 * Hosts the app's single navigation frame and menu. It creates the shared AppController and
 * exposes it, the frame and the menu grid through static getters so pages can reach them without a
 * window reference. Menu buttons swap the frame's page, checking the current user's permission
 * flags before opening issue, note, settings or email screens.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ReminderInbox.Pages;

using ReminderInbox.Classes;
namespace ReminderInbox
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static so pages can reach the controller through Get_App_Controller; it is assigned only
        /// in the constructor, so it is null until a MainWindow has been built.
        /// </summary>
        static AppController _AppController;
        static Frame _FrameMain;
        static Grid _GridMenu;
        public MainWindow()
        {
            InitializeComponent();
            // Must be assigned before the next lines, because the email download below reaches the
            // controller through Get_App_Controller.
            _AppController = new AppController();
            _FrameMain = Frame_Main;
            _GridMenu = grid_menu;
            // The returned value is not awaited, so the constructor goes straight on to show the
            // login page.
            Get_App_Controller().Download_Emails_Async();
            Frame_Main.Content = new Pages.Page_LogIn();

            _AppController.Send_Notifications();
        }

        static internal AppController Get_App_Controller()
        {
            return _AppController;
        }
        static internal Frame Get_Main_Frame()
        {
            return _FrameMain;
        }
        static internal Grid Get_Menu_Grid()
        {
            return _GridMenu;
        }

        private void button_Issues_Click(object sender, RoutedEventArgs e)
        {
            
            Frame_Main.Content = new Pages.Page_IssuesList();
        }

        private void button_newIssue_Click(object sender, RoutedEventArgs e)
        {

            // Admins may create issues even without CanEditIssues.
            if (Get_App_Controller().User.CanEditIssues || Get_App_Controller().User.IsAdmin)
            {
                Frame_Main.Content = new Pages.Page_Issue(true);
            }
            else {
                MessageBox.Show("Your account settings do not allow you to create issues");
            }
        }

        private void Button_NewNote_Click(object sender, RoutedEventArgs e)
        {
            if (Get_App_Controller().User.CanEditNotes || Get_App_Controller().User.IsAdmin)
            {
                Frame_Main.Content = new Pages.Page_Note(true);
            }
            else
            {
                MessageBox.Show("Your account settings do not allow you to create notes");
            }
        }

        private void button_inbox_Click(object sender, RoutedEventArgs e)
        {
            Frame_Main.Content = new Pages.Page_Emails();
        }

        private void Button_Settings_Click(object sender, RoutedEventArgs e)
        {
            // Settings are admin-only; no edit flag grants access.
            if (Get_App_Controller().User.IsAdmin)
            {
                Get_Main_Frame().Content = new Pages.Page_Settings();
            }
            else
	        {
                MessageBox.Show("Your do not have admin rights to access this feature");
	        }
        }

        private void button_newEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only CanEditEmail is checked here, so IsAdmin alone does not open the send
                // window.
                if (Get_App_Controller().User.CanEditEmail)
                {
                    // Empty address, subject and body give a blank message, unlike the reply
                    // button on the emails page, which fills them in.
                    Windows.Window_SendEmail new_window_send_email = new Windows.Window_SendEmail("", "", "");
                    new_window_send_email.Show();
                }
                else
                {
                    MessageBox.Show("Your account does not have access to email");
                }
            }
            catch (Exception ex)
            {
                // Any exception while building or showing the window ends here with a generic
                // message; the exception details are not shown.
                MessageBox.Show("Email cannot be sent");
            }
            
        }
    }
}
