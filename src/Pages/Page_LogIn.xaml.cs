/*
 * Passes the password box's value to the app controller. On success it switches the main frame to
 * the issue list and shows the menu grid.
 */
using System.Windows;
using System.Windows.Controls;
using ReminderInbox.Classes;





namespace ReminderInbox.Pages
{
    /// <summary>
    /// Interaction logic for Page_LogIn.xaml
    /// </summary>
    public partial class Page_LogIn : Page
    {
        public Page_LogIn()
        {
            InitializeComponent();
        }


        private void Button_LogIn_Click(object sender, RoutedEventArgs e)
        {
            LogIn(); 
        }


        public void LogIn()
        {
            // Both the button and the Return key call this method. Success is read from the
            // controller's LoggedIn flag after the call.
            MainWindow.Get_App_Controller().LogIn(Textbox_LogIn.Password);
            
            if (MainWindow.Get_App_Controller().LoggedIn == true)
            {
                MainWindow.Get_Main_Frame().Content = new Pages.Page_IssuesList();
                MainWindow.Get_Menu_Grid().Visibility = Visibility.Visible;
            }
            else
            {
                MessageBox.Show("Log In Failed"); 
            }


        }

        private void Textbox_LogIn_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                LogIn(); 
            }
        }


       

    }
}
