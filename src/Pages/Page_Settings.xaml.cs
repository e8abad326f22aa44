/*
 * Runs the settings page. The constructor loads categories, sub-categories, email settings and
 * users from the app controller's database into typed tables held in fields, and binds each grid
 * to a list snapshot of its table. A grid's selection handler copies the chosen row into a field
 * and into the form controls. The matching save handler either edits that row or, when nothing is
 * selected, creates a new one; it then writes the table back through a new table adapter pointed
 * at the controller's connection string, and clears the form and the selection. Deleting a
 * category or sub-category also sets the matching Issues and Notes references to -1. Every step is
 * logged through Diagnostic.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ReminderInbox.Classes;
using ReminderInbox.DatabaseDataSetTableAdapters;

namespace ReminderInbox.Pages
{
    /// <summary>
    /// Interaction logic for Page_Settings.xaml
    /// </summary>
    public partial class Page_Settings : Page
    {

        #region "Variables"

        /// <summary>
        /// Row picked in the categories grid. While it is null, the save button adds a new category
        /// instead of editing one; the save and delete handlers reset it to null once they finish.
        /// </summary>
        DatabaseDataSet.CategoriesRow _SelectedCategory = null;
        /// <summary>
        /// Row picked in the sub-categories grid. Null means the save button adds a new
        /// sub-category.
        /// </summary>
        DatabaseDataSet.SubCategoriesRow _SelectedSubCategory = null;
        /// <summary>
        /// Typed tables loaded once in the constructor. The grids show ToList copies of them, so a
        /// row added to or removed from a table appears only after ItemsSource is assigned again.
        /// </summary>
        DatabaseDataSet.CategoriesDataTable categories = null;
        DatabaseDataSet.SubCategoriesDataTable subcategories = null;
        DatabaseDataSet.EmailSettingsDataTable _EmailSettings = null;
        /// <summary>
        /// The single email settings row this page edits. It is the table's first row, or a new row
        /// added in the constructor when the table is empty.
        /// </summary>
        DatabaseDataSet.EmailSettingsRow _EmailRow = null;
        /// <summary>
        /// Row picked in the users grid. Null means the save button creates a new user.
        /// </summary>
        DatabaseDataSet.UsersRow _SelectedUser = null;
        DatabaseDataSet.UsersDataTable Users = null;
        #endregion
        
        #region "Methods"

        /// <summary>
        /// Initialize Pages
        /// </summary>
        public Page_Settings()
        {
            InitializeComponent();
            // Logs come first, so the log shows the page was created even if a load call below
            // throws.
            Diagnostic.AddLog("Setting Page Created");
            categories = MainWindow.Get_App_Controller().Database.Get_Categories();
            subcategories = MainWindow.Get_App_Controller().Database.Get_SubCategories();
            _EmailSettings = MainWindow.Get_App_Controller().Database.Get_EmailSettings();
            Users = MainWindow.Get_App_Controller().Database.Get_Users();

            // ToList copies the current row objects into a separate list. Later edits to those
            // rows show after Items.Refresh, but added or removed rows need a new ItemsSource.
            datagrid_categories.ItemsSource = categories.ToList();
            DataGrid_Subcategories.ItemsSource = subcategories.ToList();
            datagrid_users.ItemsSource = Users.ToList();

            //Get Email Settings
            if (_EmailSettings.Count > 0)
            {
                Diagnostic.AddLog("Setting page, Getting Email Settings");
                // Only the first row is used. Any further rows in the table are never read or
                // written by this page.
                _EmailRow = _EmailSettings.First();
                if (_EmailRow != null)
                {
                    // If reading a column throws, for example because it holds a database null,
                    // filling stops at that point and the error is only logged. Boxes after the
                    // failing one keep their empty text.
                    try
                    {
                        textbox_EmailAccount.Text = _EmailRow.UserName;
                        textbox_emailpassword.Text = _EmailRow.Password;
                        textbox_receivingport.Text = _EmailRow.PortReceive.ToString();
                        textbox_receivingserver.Text = _EmailRow.ServerReceive;

                        textbox_sendingport.Text = _EmailRow.PortSend.ToString();
                        textbox_sendingserver.Text = _EmailRow.ServerSend;
                        textbox_emailaddress.Text = _EmailRow.EmailAddress;

                        checkbox_useSSL.IsChecked = _EmailRow.UseSSL;

                    }
                    catch (Exception ex)
                    {
                        Diagnostic.AddLog("Setting page, Getting Email Settings Error: "+ex.Message);
                    }
                }
            }
            else
            {
                Diagnostic.AddLog("Setting page, Creating New email Setting");
                try
                {
                    // The new row goes only into the in-memory table. It reaches the database when
                    // the save button runs the adapter update, and its fields stay unset until
                    // then, even though the boxes below are prefilled.
                    _EmailRow = _EmailSettings.NewEmailSettingsRow();
                    _EmailSettings.AddEmailSettingsRow(_EmailRow);
                    textbox_EmailAccount.Text = "username@gmail.com";
                    textbox_emailpassword.Text = "Your Gmail Password";
                    textbox_receivingport.Text = "995";
                    textbox_receivingserver.Text = "pop.gmail.com";

                    textbox_sendingport.Text = "465";
                    textbox_sendingserver.Text = "smtp.gmail.com";
                    checkbox_useSSL.IsChecked = true;
                }
                catch (Exception ex)
                {
                    Diagnostic.AddLog("Setting page, Creating New email Setting Error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Setting Page Selection Changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TabItem_Categories.IsSelected)
            {
            }
        }

        /// <summary>
        /// Category Selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void datagrid_categories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The save and delete handlers clear the selection (SelectedIndex -1), which raises
            // this event again. This guard makes that call do nothing, so the just-cleared form is
            // not filled back in.
            if (datagrid_categories.SelectedIndex != -1)
            {
                Diagnostic.AddLog("Setting page, Category Selected");
                button_Save_Category.Content = "Save Category";
                // The grid's items are the CategoriesRow objects from the ToList snapshot, so the
                // cast gets back the same row object that sits in the table.
                _SelectedCategory = (DatabaseDataSet.CategoriesRow)datagrid_categories.SelectedItem;
                textbox_category.Text = _SelectedCategory.Category;
                checkbox_IsActiveCategory.IsChecked = _SelectedCategory.IsActive;
            }
        }

        /// <summary>
        /// Save Category Added
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_Save_Category_Click(object sender, RoutedEventArgs e)
        {
            // Edit path, taken when a row is selected and the name box is not empty. Unlike the
            // add path there is no duplicate-name check here, so a name clash is left to the
            // database and reported by the catch.
            if (_SelectedCategory != null && !string.IsNullOrEmpty(textbox_category.Text))
            {
                Diagnostic.AddLog("Setting page, Saving Category Started");
                try
                {
                    _SelectedCategory.Category = textbox_category.Text;
                    _SelectedCategory.IsActive = checkbox_IsActiveCategory.IsChecked.Value;
                    DatabaseDataSetTableAdapters.CategoriesTableAdapter adapt = new DatabaseDataSetTableAdapters.CategoriesTableAdapter();
                    adapt.Connection.ConnectionString = MainWindow.Get_App_Controller().Database.GetConnectionString;
                    // Update writes every pending change in the whole categories table, not only
                    // this row.
                    adapt.Update(categories);
                    _SelectedCategory = null;
                    datagrid_categories.SelectedIndex = -1;
                    // The grid's list still holds the same row object, so a refresh is enough to
                    // show the edited values.
                    datagrid_categories.Items.Refresh();
                    textbox_category.Text = "";
                    button_Save_Category.Content = "Add Category";
                    Diagnostic.AddLog("Setting page, Saving Category Finished");
                }
                catch (Exception ex)
                {
                    Diagnostic.AddLog("Setting page, Saving Category Error: " + ex.Message);
                    MessageBox.Show("Count not save category, make sure it is not a duplicate");
                }
            }
            else if (!string.IsNullOrEmpty(textbox_category.Text))
            {
                Diagnostic.AddLog("Setting page, Creating new category Started");
                try
                {
                    // The name must match exactly, including letter case. For example, if 'Work'
                    // exists, 'work' is still accepted as a new category.
                    if (categories.Where(c => c.Category == textbox_category.Text).Count() == 0)
                    {
                        _SelectedCategory = categories.NewCategoriesRow();
                        _SelectedCategory.Category = textbox_category.Text;
                        _SelectedCategory.IsActive = checkbox_IsActiveCategory.IsChecked.Value;
                        categories.AddCategoriesRow(_SelectedCategory);
                        DatabaseDataSetTableAdapters.CategoriesTableAdapter adapt = new DatabaseDataSetTableAdapters.CategoriesTableAdapter();
                        adapt.Connection.ConnectionString = MainWindow.Get_App_Controller().Database.GetConnectionString;
                        adapt.Update(categories);
                        // ItemsSource is assigned again because the earlier ToList snapshot does
                        // not contain the row just added.
                        datagrid_categories.ItemsSource = categories.ToList();
                        datagrid_categories.SelectedIndex = -1;
                        _SelectedCategory = null;
                        textbox_category.Text = "";
                        checkbox_IsActiveCategory.IsChecked = false;
                        button_Save_Category.Content = "Add Category";
                        Diagnostic.AddLog("Setting page, Creating new category Finished");
                    }
                    else
                    {
                        MessageBox.Show("This category has already been created");
                    }
                }
                catch (Exception ex)
                {
                    Diagnostic.AddLog("Setting page, Creating new category Error: " + ex.Message);
                    // RejectChanges removes the row added above, which is still in the Added
                    // state, and undoes any other unsaved change in the table. This keeps the
                    // table matching the database.
                    categories.RejectChanges();
                    _SelectedCategory = null;
                    MessageBox.Show("Could not add category");
                }
            }
        }

        /// <summary>
        /// Delete Category Selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_Delete_Category_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no category is selected.
            if (_SelectedCategory != null)
            {
                try
                {
                    Diagnostic.AddLog("Setting page, Deleting Category Started");
                    DatabaseDataSetTableAdapters.CategoriesTableAdapter adapt = new DatabaseDataSetTableAdapters.CategoriesTableAdapter();
                    adapt.Connection.ConnectionString = MainWindow.Get_App_Controller().Database.GetConnectionString;
                    // A second command shares the adapter's connection, which already has the
                    // connection string set. It is used to clear references to the category in the
                    // Issues and Notes tables.
                    System.Data.OleDb.OleDbCommand adcmd = new System.Data.OleDb.OleDbCommand();
                    System.Data.OleDb.OleDbDataAdapter admda = new System.Data.OleDb.OleDbDataAdapter();
                    adcmd.Connection = adapt.Connection;
                    // The category is deleted in the database first, using the row's id, name and
                    // active flag. The Issues and Notes references are rewritten after that.
                    adapt.Delete(_SelectedCategory.ID, _SelectedCategory.Category, _SelectedCategory.IsActive);
                    // OleDb binds parameters by position to each ?, so this one parameter serves
                    // both UPDATE statements below. Its name is never used for matching.
                    adcmd.Parameters.AddWithValue("@Category_Id", _SelectedCategory.ID);
                    //Issues
                    adcmd.CommandText = "Update Issues set Category_Id=-1 where Category_Id=?;";
                    admda.UpdateCommand = adcmd;
                    // The connection is opened and closed around each statement, because the
                    // command needs an open connection to execute.
                    adcmd.Connection.Open();
                    admda.UpdateCommand.ExecuteNonQuery();
                    adcmd.Connection.Close();
                    //Notes
                    adcmd.CommandText = "Update Notes set Category_Id=-1 where Category_Id=?;";
                    admda.UpdateCommand = adcmd;
                    adcmd.Connection.Open();
                    admda.UpdateCommand.ExecuteNonQuery();
                    adcmd.Connection.Close();
                    //Update Dataset
                    categories.RemoveCategoriesRow(_SelectedCategory);
                    // The grid is given a new snapshot without the removed row, and the form is
                    // reset to its empty add state.
                    datagrid_categories.ItemsSource = categories.ToList();
                    datagrid_categories.SelectedIndex = -1;
                    _SelectedCategory = null;
                    textbox_category.Text = "";
                    checkbox_IsActiveCategory.IsChecked = false;
                    Diagnostic.AddLog("Setting page, Deleting Category Finished");
                }
                catch (Exception ex)
                {
                    Diagnostic.AddLog("Setting page, Deleting Category Error: " + ex.Message);
                    MessageBox.Show("Could not delete category, please try again");
                }
            }
        }

        /// <summary>
        /// Sub Category selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGrid_Subcategories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The same guard as the category grid: clearing the selection in the save or delete
            // handler raises this event, and it is ignored here.
            if (DataGrid_Subcategories.SelectedIndex != -1)
            {
                Diagnostic.AddLog("Setting page, Sub Category Selected Changed");
                // Only the name is shown. Sub-categories carry no active flag on this page.
                _SelectedSubCategory = (DatabaseDataSet.SubCategoriesRow)DataGrid_Subcategories.SelectedItem;
                textbox_subcategory.Text = _SelectedSubCategory.SubCategory;
                button_save_Subcategory.Content = "Save Sub";
            }
        }

        /// <summary>
        /// Save Sub Category
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_save_Subcategory_Click(object sender, RoutedEventArgs e)
        {
            // Edit path for a selected sub-category. As with categories, duplicates are not
            // checked here and are left to the database to reject.
            if (_SelectedSubCategory != null && !string.IsNullOrEmpty(textbox_subcategory.Text))
            {
                Diagnostic.AddLog("Setting page, Saving Sub Category Selected Started");
                try
                {
                    _SelectedSubCategory.SubCategory = textbox_subcategory.Text;
                    DatabaseDataSetTableAdapters.SubCategoriesTableAdapter adapt = new DatabaseDataSetTableAdapters.SubCategoriesTableAdapter();
                    adapt.Connection.ConnectionString = MainWindow.Get_App_Controller().Database.GetConnectionString;
                    // Writes all pending changes in the sub-categories table.
                    adapt.Update(subcategories);
                    _SelectedSubCategory = null;
                    DataGrid_Subcategories.SelectedIndex = -1;
                    DataGrid_Subcategories.Items.Refresh();
                    textbox_subcategory.Text = "";
                    button_save_Subcategory.Content = "Add Sub";
                    Diagnostic.AddLog("Setting page, Saving Sub Category Selected Finished");
                }
                catch (Exception ex)
                {
                    Diagnostic.AddLog("Setting page, Saving Sub Category Selected failed: "+ex.Message);
                    MessageBox.Show("Count not save Sub-category, make sure it is not a duplicate");
                }
            }
            else if (!string.IsNullOrEmpty(textbox_subcategory.Text))
            {
                try
                {
                    Diagnostic.AddLog("Setting page, Creating new Sub Category Started");
                    // Exact, case-sensitive name match, the same as the category add path.
                    if (subcategories.Where(c => c.SubCategory == textbox_subcategory.Text).Count() == 0)
                    {
                        _SelectedSubCategory = subcategories.NewSubCategoriesRow();
                        _SelectedSubCategory.SubCategory = textbox_subcategory.Text;
                        subcategories.AddSubCategoriesRow(_SelectedSubCategory);
                        DatabaseDataSetTableAdapters.SubCategoriesTableAdapter adapt = new DatabaseDataSetTableAdapters.SubCategoriesTableAdapter();
                        adapt.Connection.ConnectionString = MainWindow.Get_App_Controller().Database.GetConnectionString;
                        adapt.Update(subcategories);
                        // A new snapshot is needed so that the added row appears in the grid.
                        DataGrid_Subcategories.ItemsSource = subcategories.ToList();
                        DataGrid_Subcategories.SelectedIndex = -1;
                        _SelectedSubCategory = null;
                        textbox_subcategory.Text = "";
                        button_save_Subcategory.Content = "Add Sub";
                        Diagnostic.AddLog("Setting page, Creating new Sub Category Finished");
                    }
                    else
                    {
                        MessageBox.Show("This Sub Category has already been created");
                    }
                }
                catch (Exception ex)
                {
                    Diagnostic.AddLog("Setting page, Saving Sub Category Selected failed: " + ex.Message);
                    // Removes the added row and undoes any other unsaved change in the
                    // sub-categories table, so a failed insert leaves nothing pending.
                    subcategories.RejectChanges();
                    _SelectedSubCategory = null;
                    MessageBox.Show("Could not add Sub-category");
                }
            }
        }

        /// <summary>
        /// Delete Sub Category
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_Delete_Sub_Category_Click(object sender, RoutedEventArgs e)
        {
            if (_SelectedSubCategory != null)
            {
                try
                {
                    Diagnostic.AddLog("Setting page, Deleting sub category started");
                    DatabaseDataSetTableAdapters.SubCategoriesTableAdapter adapt = new DatabaseDataSetTableAdapters.SubCategoriesTableAdapter();
                    adapt.Connection.ConnectionString = MainWindow.Get_App_Controller().Database.GetConnectionString;
                    // The database row goes first, then the Issues and Notes references to this id
                    // are set to -1.
                    adapt.Delete(_SelectedSubCategory.ID, _SelectedSubCategory.SubCategory);
                    System.Data.OleDb.OleDbCommand adcmd = new System.Data.OleDb.OleDbCommand();
                    System.Data.OleDb.OleDbDataAdapter admda = new System.Data.OleDb.OleDbDataAdapter();
                    //Issues
                    adcmd.Connection = adapt.Connection;
                    // The single positional parameter is reused by both UPDATE statements that
                    // follow.
                    adcmd.Parameters.AddWithValue("@SubCategory_Id", _SelectedSubCategory.ID);
                    adcmd.CommandText = "Update Issues set SubCategory_Id=-1 where SubCategory_Id=?;";
                    admda.UpdateCommand = adcmd;
                    adcmd.Connection.Open();
                    admda.UpdateCommand.ExecuteNonQuery();
                    adcmd.Connection.Close();
                    //Notes
                    adcmd.CommandText = "Update Notes set SubCategory_Id=-1 where SubCategory_Id=?;";
                    admda.UpdateCommand = adcmd;
                    adcmd.Connection.Open();
                    admda.UpdateCommand.ExecuteNonQuery();
                    adcmd.Connection.Close();


                    // Removed from the local table rather than marked as deleted, because the
                    // database delete has already run.
                    subcategories.RemoveSubCategoriesRow(_SelectedSubCategory);
                    DataGrid_Subcategories.ItemsSource = subcategories.ToList();
                    DataGrid_Subcategories.SelectedIndex = -1;
                    _SelectedSubCategory = null;
                    textbox_subcategory.Text = "";
                    Diagnostic.AddLog("Setting page, Deleting sub category finished");
                }
                catch (Exception ex)
                {
                    Diagnostic.AddLog("Setting page, Deleting Sub Category Selected failed: " + ex.Message);
                    MessageBox.Show("Could not delete Sub-category, please try again");
                }
            }
        }

        /// <summary>
        /// Test Email Settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_testemailsettings_Click(object sender, RoutedEventArgs e)
        {
            // Only the receiving side is checked. The sending settings are passed as port 0 and an
            // empty server, and the sending boxes are ignored.
            Diagnostic.AddLog("Setting page, Email Test Started");
            
            // A receiving port that is not a number fails the test like a refused connection.
            if (int.TryParse(textbox_receivingport.Text, out int PortReceive) && MainWindow.Get_App_Controller().Email.Check_Connection_Settings(textbox_EmailAccount.Text, textbox_emailpassword.Text,
                PortReceive, textbox_receivingserver.Text, checkbox_useSSL.IsChecked.Value, 0, ""))
            {
                // Marks the row as configured only in memory. The flag reaches the database when
                // the save button runs the adapter update.
                _EmailRow.SettingsSet = true;
                Diagnostic.AddLog("Setting page, Email Test Finished: Connected");
                MessageBox.Show("The connection is working");
            }
            else
            {
                Diagnostic.AddLog("Setting page, Email Test Finished: Not Connected");
                MessageBox.Show("Connection Failed");
            }
        }

        /// <summary>
        /// Save Email Settings
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_saveemailsettings_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no email row exists, which happens only if creating it in the
            // constructor failed.
            if (_EmailRow != null)
            {
                try
                {
                    // Fields are copied in order. If a port box is not a number, int.Parse throws
                    // and the catch reports it. Fields assigned before that point stay changed on
                    // the row but are not written.
                    Diagnostic.AddLog("Setting page, Saving Email Settings Started");
                    _EmailRow.UserName = textbox_EmailAccount.Text;
                    _EmailRow.Password = textbox_emailpassword.Text;
                    _EmailRow.PortReceive = int.Parse(textbox_receivingport.Text);
                    _EmailRow.ServerReceive = textbox_receivingserver.Text;
                    _EmailRow.PortSend = int.Parse(textbox_sendingport.Text);
                    _EmailRow.ServerSend = textbox_sendingserver.Text;
                    _EmailRow.UseSSL = checkbox_useSSL.IsChecked.Value;
                    _EmailRow.EmailAddress = textbox_emailaddress.Text;

                    DatabaseDataSetTableAdapters.EmailSettingsTableAdapter adapt = new DatabaseDataSetTableAdapters.EmailSettingsTableAdapter();
                    adapt.Connection.ConnectionString = MainWindow.Get_App_Controller().Database.GetConnectionString;
                    // Writes the whole email settings table. A row created in the constructor is
                    // inserted here for the first time; otherwise the existing row is updated.
                    adapt.Update(_EmailSettings);
                    Diagnostic.AddLog("Setting page, Saving Email Settings ");
                    MessageBox.Show("Changes Saved");
                }
                catch (Exception ex)
                {
                    Diagnostic.AddLog("Setting page, Saving Email Settings Error: " + ex.Message);
                    MessageBox.Show("Failed to save changes: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Selected User Changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void datagrid_users_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Diagnostic.AddLog("Setting page, Selected User Changed");
            // Clearing the selection after a save raises this event, and the guard ignores it.
            if (datagrid_users.SelectedIndex != -1)
            {
                button_saveUser.Content = "Save";
                // The cast gets back the UsersRow object from the snapshot, which is the same row
                // held in the Users table.
                _SelectedUser = (DatabaseDataSet.UsersRow)datagrid_users.SelectedItem;
                textbox_userName.Text = _SelectedUser.Name;
                textbox_login.Text = _SelectedUser.LogIn;
                if (!string.IsNullOrEmpty(_SelectedUser.Department))
                {
                    textbox_department.Text = _SelectedUser.Department;
                }
                if (!string.IsNullOrEmpty(_SelectedUser.EmailAddress))
                {
                    textbox_Email.Text = _SelectedUser.EmailAddress;
                }
                checkbox_isactive.IsChecked = _SelectedUser.IsActive;
                checkbox_admin.IsChecked = _SelectedUser.IsAdmin;
                checkbox_CanEditEmail.IsChecked = _SelectedUser.CanEditEmail;
                checkbox_caneditissues.IsChecked = _SelectedUser.CanEditIssues;
                checkbox_caneditnotes.IsChecked = _SelectedUser.CanEditNotes;
            }
        }

        /// <summary>
        /// Save User Clicked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_saveUser_Click(object sender, RoutedEventArgs e)
        {
            Diagnostic.AddLog("Setting page, Saving user Started");

            // Add path: with no selection and both login and name filled, a new row stamped with
            // the current time is added to the table. The next block then fills it just like an
            // edit.
            if (_SelectedUser == null && !string.IsNullOrEmpty(textbox_login.Text) && !string.IsNullOrEmpty(textbox_userName.Text))
            {
                Diagnostic.AddLog("Setting page, New User Created");
                _SelectedUser = Users.NewUsersRow();
                _SelectedUser.DateCreated = DateTime.Now;
                Users.AddUsersRow(_SelectedUser);
            }
            
            // Both login and name must be non-empty. Otherwise the message below is shown and
            // nothing changes.
            if (_SelectedUser != null && !string.IsNullOrEmpty(textbox_login.Text) && !string.IsNullOrEmpty(textbox_userName.Text))
            {
                _SelectedUser.Name = textbox_userName.Text;
                _SelectedUser.LogIn = textbox_login.Text;
                if (!string.IsNullOrEmpty(textbox_department.Text))
                {
                    _SelectedUser.Department = textbox_department.Text;
                }
                else
                {
                    // An empty department or email is stored as an empty string rather than left
                    // unset.
                    _SelectedUser.Department = "";
                }
                if (!string.IsNullOrEmpty(textbox_Email.Text))
                {
                    _SelectedUser.EmailAddress = textbox_Email.Text;
                }
                else
                {
                    _SelectedUser.EmailAddress = "";
                }
                _SelectedUser.IsActive = checkbox_isactive.IsChecked.Value;
                _SelectedUser.IsAdmin = checkbox_admin.IsChecked.Value;
                _SelectedUser.CanEditEmail = checkbox_CanEditEmail.IsChecked.Value;
                _SelectedUser.CanEditIssues = checkbox_caneditissues.IsChecked.Value;
                _SelectedUser.CanEditNotes = checkbox_caneditnotes.IsChecked.Value;
                try
                {
                    DatabaseDataSetTableAdapters.UsersTableAdapter adapt = new DatabaseDataSetTableAdapters.UsersTableAdapter();
                    adapt.Connection.ConnectionString = MainWindow.Get_App_Controller().Database.GetConnectionString;
                    // Writes all pending changes in the Users table, including a row added above.
                    adapt.Update(Users);
                    // Set to null first, then given a new snapshot that includes any row just
                    // added.
                    datagrid_users.ItemsSource = null;
                    datagrid_users.ItemsSource = Users.ToList();
                    checkbox_isactive.IsChecked = false;
                    checkbox_admin.IsChecked = false;
                    checkbox_CanEditEmail.IsChecked = false;
                    checkbox_caneditissues.IsChecked = false;
                    checkbox_caneditnotes.IsChecked = false;
                    textbox_Email.Text = "";
                    textbox_department.Text = "";
                    textbox_userName.Text = "";
                    textbox_login.Text = "";
                    // This reset runs only after a successful update. On failure _SelectedUser
                    // still points at the row, so a retry updates that same row instead of adding
                    // another.
                    _SelectedUser = null;
                    datagrid_users.SelectedIndex = -1;
                    button_saveUser.Content = "Add";
                    Diagnostic.AddLog("Setting page, Saving User Finished");
                }
                catch (Exception ex)
                {
                    Diagnostic.AddLog("Setting page, Saving User Error: " + ex.Message);
                    MessageBox.Show("Error: Could not save user");
                }
            }
            else
            {
                // Reached when the login or the name is empty.
                MessageBox.Show("Please fill in values");
            }
        }

        /// <summary>
        /// Is Admin is Checked
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkbox_admin_Checked(object sender, RoutedEventArgs e)
        {
            // Ticking admin also ticks active and every edit permission. Unticking admin leaves
            // those boxes as they are.
            if (checkbox_admin.IsChecked.Value)
            {
                checkbox_CanEditEmail.IsChecked = true;
                checkbox_caneditissues.IsChecked = true;
                checkbox_caneditnotes.IsChecked = true;
                checkbox_isactive.IsChecked = true;
            }
        }

        /// <summary>
        /// View Error Log
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_viewlog_Click(object sender, RoutedEventArgs e)
        {
            // The box is made visible, and it holds the log as it stood at the time of the click.
            // Later entries appear only after another click.
            textbox_errorLog.Visibility = System.Windows.Visibility.Visible;
            textbox_errorLog.Text = Diagnostic.GetLog();
        }

        #endregion

        
    }
}
