/*
 * Shows one issue for viewing, creating or editing, and lets the user attach notes to it. Each of
 * the three constructors fills the form from a different source: an incoming email, a row picked
 * on the issue list, or nothing for a new issue. Each also sets the two mode flags, which later
 * decide the branch taken by Cancel, Save and Add Note. When the user saves or adds a note, the
 * combo box choices are copied into shared fields for priority, status, category and subcategory,
 * and those fields feed both the issue record and each note. A note is only added once NewIssueId
 * holds a real issue ID, taken from the loaded row or looked up by GUID after a new issue is
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ReminderInbox.Classes;

namespace ReminderInbox.Pages
{
    /// <summary>
    /// Interaction logic for Page_Issue.xaml
    /// </summary>
    public partial class Page_Issue : Page
    {

        /// <summary>
        /// Status ID written to the issue when the status box has no selection. It starts at 1 and
        /// otherwise keeps the value read on the last save or note.
        /// </summary>
        int status = 1;
        /// <summary>
        /// Priority code: 1 Low, 2 Medium, 3 High, matching the order of the items in the priority
        /// box. It keeps its last value when nothing is selected.
        /// </summary>
        int priority = 1;
        /// <summary>
        /// -1 stands for no category, the same value checked when an existing issue is displayed.
        /// This ID and SubCategoryId are also stamped on every note added from this page.
        /// </summary>
        int CategoryId = -1;
        int SubCategoryId = -1;
        /// <summary>
        /// Page shown again on Cancel and refreshed after saving. Only the email constructor sets
        /// it.
        /// </summary>
        Page_Emails _EmailFrame;

        /// <summary>
        /// Issue list page that opened this one. Only the list constructor sets it; it is used on
        /// Cancel and after an update.
        /// </summary>
        Page_IssuesList _IssueListFrame;
        /// <summary>
        /// Table that holds _IssueRow. Running the adapter update on this table is what writes
        /// edits of that row to the database.
        /// </summary>
        DatabaseDataSet.IssuesDataTable _IssueTable;
        /// <summary>
        /// Notes shown and added for an existing or new issue. It stays null on a page opened from
        /// an email, where notedataset is used instead.
        /// </summary>
        DatabaseDataSet.NotesDataTable _NoteTable;

        /// <summary>
        /// Together with Is_New_Issue this picks the page mode: email (true, false), existing issue
        /// (false, false) or new issue (false, true). No constructor sets both to true, so Cancel
        /// has no branch for that pair.
        /// </summary>
        bool Is_Issue_From_Email = false;
        bool Is_New_Issue = false;

        /// <summary>
        /// Email the issue is built from. Its Id is stored on the saved issue, and it is marked
        /// read after saving.
        /// </summary>
        Email _Email;
        DatabaseDataSet.IssuesRow _IssueRow;

        /// <summary>
        /// ID of the issue that notes attach to. -1 means the issue is not in the database yet, and
        /// adding a note then does nothing.
        /// </summary>
        int NewIssueId = -1;
        /// <summary>
        /// ID of the last note added, read back by GUID after the insert and only written to the
        /// log.
        /// </summary>
        int NewNoteId = -1;

        /// <summary>
        /// Note table for email mode, created on the first note and then reused, so the grid lists
        /// every note added on this page in the order added.
        /// </summary>
        DatabaseDataSet.NotesDataTable notedataset; 
        /// <summary>
        /// Created on first use and reused for later notes. Its connection string is set again
        /// before every update.
        /// </summary>
        ReminderInbox.DatabaseDataSetTableAdapters.NotesTableAdapter notesadapter; 

        /// <summary>
        /// Email mode. The form is filled from the email before the flag is set; the fill method
        /// does not read the flag, so the order has no effect.
        /// </summary>
        public Page_Issue(Page_Emails EmailFrame, object Email)
        {
            InitializeComponent();

            _EmailFrame = EmailFrame;
            // The email arrives as object and is cast here, so any other type throws
            // InvalidCastException.
            _Email = (ReminderInbox.Classes.Email)Email;
            Initialize_Display_For_Email();
            Is_Issue_From_Email = true;
        }

        /// <summary>
        /// Existing-issue mode. The row and both tables come from the caller, and edits made here
        /// change those same row objects.
        /// </summary>
        public Page_Issue(Page_IssuesList IssueListFrame, object IssueRow, bool IsIssue, DatabaseDataSet.IssuesDataTable IssueTable, DatabaseDataSet.NotesDataTable NoteTable)
        {
            InitializeComponent();

            _IssueListFrame = IssueListFrame;
            // A null row casts to null without error; only a non-null object of another type
            // throws.
            _IssueRow = (DatabaseDataSet.IssuesRow)IssueRow;
            _IssueTable = IssueTable;
            _NoteTable = NoteTable;


            // With no row, the form stays empty and NewIssueId stays -1, so the note grid is
            // enabled but Add Note does nothing.
            if (IssueRow != null)
            {
                Initialize_Display_For_Issue();
            }

            Is_Issue_From_Email = false;
            // Notes can be added at once here because the issue already exists. In the email and
            // new-issue modes, Save enables this grid instead.
            Grid_NewNote.IsEnabled = true;
        }

        /// <summary>
        /// New-issue mode. NewIssueId stays -1 until Save inserts the issue, so notes can only be
        /// added after that.
        /// </summary>
        public Page_Issue(bool IsNewIssue)
        {
            InitializeComponent();

            Initialize_Display_For_NewIssue();
            Is_Issue_From_Email = false;
            Is_New_Issue = true;

            // A new issue has no saved text to protect, so subject and message start editable and
            // the edit buttons are hidden.
            textbox_message.IsReadOnly = false;
            textbox_subject.IsReadOnly = false;
            button_editMessage.Visibility =  Visibility.Hidden;
            button_editSubject.Visibility = Visibility.Hidden;

        }

        /// <summary>
        /// Loads the lookup lists into the combo boxes and preloads the subject and message from
        /// _Email, so _Email must be set before this runs. Only active categories are offered, but
        /// every subcategory and status is.
        /// </summary>
        private void Initialize_Display_For_Email()
        {
            //get categories from db
            List<DatabaseDataSet.CategoriesRow> categories = MainWindow.Get_App_Controller().Database.Get_Categories().Where(c => c.IsActive == true).ToList();

            //get subcategories from db
            List<DatabaseDataSet.SubCategoriesRow> subcategories = MainWindow.Get_App_Controller().Database.Get_SubCategories().ToList();

            //get statuses from db
            List<DatabaseDataSet.StatusRow> statuses = MainWindow.Get_App_Controller().Database.Get_Statuses().ToList();

            //List Priorities
            List<string> priorities = new List<string>();
            // The order matters: Save maps the selected text back to a code, so index 0 (Low)
            // becomes priority 1, index 1 becomes 2 and index 2 becomes 3.
            priorities.Add("Low");
            priorities.Add("Medium");
            priorities.Add("High");

            combobox_Category.ItemsSource = categories;
            combobox_Category.DisplayMemberPath = "Category";

            combobox_SubCategory.ItemsSource = subcategories;
            combobox_SubCategory.DisplayMemberPath = "SubCategory";

            combobox_Status.ItemsSource = statuses;
            combobox_Status.DisplayMemberPath = "Status";

            //Get users for assignto
            DatabaseDataSet.UsersDataTable users = MainWindow.Get_App_Controller().Database.Get_Users();

            // The assign-to box holds the user rows themselves. Add Note reads the ID of the
            // selected row from it.
            Combobox_Assignto.ItemsSource = users.ToList();
            Combobox_Assignto.DisplayMemberPath = "Name";

            //Set status and priority
            if (statuses.Count > 0)
            {
                // The first status row, in load order, becomes the default. With no statuses the
                // box stays unselected and Save keeps status at 1.
                combobox_Status.SelectedIndex = 0;
            }
            
            combobox_priority.ItemsSource = priorities;
            combobox_priority.SelectedIndex = 0;

            //set email into page
            textbox_subject.Text = _Email.Header;
            // The two leading blank lines leave room to type above the quoted email. The quoted
            // block lists the received date, sender, CC, subject and body on separate lines under
            // a dashed line.
            textbox_message.Text = "\n\n----------------------------------------------------\n" +
                        _Email.DateReceived + "\n" + _Email.FromAddress + "\n" + _Email.CCAddress + "\n" +
                        _Email.Header + "\n" + _Email.Message;
            // Shows the top of the text and gives the box focus, so the empty lines above the
            // quoted block are in view.
            textbox_message.ScrollToHome();
            textbox_message.Focus();
        }

        /// <summary>
        /// Fills the form from _IssueRow and the notes table, so both must be set before this runs;
        /// the list constructor assigns them first.
        /// </summary>
        private void Initialize_Display_For_Issue()
        {
            
            //get categories from db
            List<DatabaseDataSet.CategoriesRow> categories = MainWindow.Get_App_Controller().Database.Get_Categories().Where(c => c.IsActive == true).ToList();

            //get subcategories from db
            List<DatabaseDataSet.SubCategoriesRow> subcategories = MainWindow.Get_App_Controller().Database.Get_SubCategories().ToList();

            //get statuses from db
            List<DatabaseDataSet.StatusRow> statuses = MainWindow.Get_App_Controller().Database.Get_Statuses().ToList();

            // Setting the ID here lets notes be added without saving the issue first.
            NewIssueId = _IssueRow.ID;

            //Get users for assignto
            DatabaseDataSet.UsersDataTable users = MainWindow.Get_App_Controller().Database.Get_Users();

            Combobox_Assignto.ItemsSource = users.ToList();
            Combobox_Assignto.DisplayMemberPath = "Name";

            //List Priorities
            List<string> priorities = new List<string>();
            priorities.Add("Low");
            priorities.Add("Medium");
            priorities.Add("High");

            combobox_priority.ItemsSource = priorities;

            combobox_Category.ItemsSource = categories;
            combobox_Category.DisplayMemberPath = "Category";

            combobox_SubCategory.ItemsSource = subcategories;
            combobox_SubCategory.DisplayMemberPath = "SubCategory";

            combobox_Status.ItemsSource = statuses;
            combobox_Status.DisplayMemberPath = "Status";

            // Only this issue's notes are listed. When the table has no rows at all, the grid gets
            // no source.
            if (_NoteTable.Rows.Count > 0)
            {
                DataGrid_Newnotes.ItemsSource = _NoteTable.Where(c => c.Issue_Id == _IssueRow.ID).ToList();
            }

            // Each lookup finds the display name for the stored ID. First() throws if the ID is
            // missing from the lists loaded above; categories include only active rows, so an
            // inactive category gives no name there and the box stays empty.
            if (_IssueRow.Category_Id != -1)
            {
                string _CategoryStr = categories.Where(c => c.ID == _IssueRow.Category_Id).FirstOrDefault()?.Category;
                combobox_Category.Text = _CategoryStr;
            }

            if (_IssueRow.SubCategory_Id != -1)
            {
                string _SubCategoryStr = subcategories.Where(c => c.ID == _IssueRow.SubCategory_Id).First().SubCategory;
                combobox_SubCategory.Text = _SubCategoryStr;
            }

            if (_IssueRow.Phase_Id != -1)
            {
                string _StatusStr = statuses.Where(c => c.ID == _IssueRow.Phase_Id).First().Status;
                combobox_Status.Text = _StatusStr;
            }

            // Stored codes 1 to 3 map back to the box text. Any other value leaves the box
            // unselected, and Save then keeps the priority field at its current value (1 if
            // nothing has been read yet).
            if (_IssueRow.Priority == 1)
            {
                combobox_priority.Text = "Low";
            }
            else if (_IssueRow.Priority == 2)
            {
                combobox_priority.Text = "Medium";
            }
            else if (_IssueRow.Priority == 3)
            {
                combobox_priority.Text = "High";
            }

            // Subject and message come straight from the row; Save writes them back from the text
            // boxes.
            textbox_subject.Text = _IssueRow.Header;
            textbox_message.Text = _IssueRow.Message;

        }

        /// <summary>
        /// Sets up an empty form for a new issue. It also creates the note table that Add Note uses
        /// once the issue has been saved.
        /// </summary>
        private void Initialize_Display_For_NewIssue()
        {
            //get categories from db
            List<DatabaseDataSet.CategoriesRow> categories = MainWindow.Get_App_Controller().Database.Get_Categories().Where(c => c.IsActive == true).ToList();

            //get subcategories from db
            List<DatabaseDataSet.SubCategoriesRow> subcategories = MainWindow.Get_App_Controller().Database.Get_SubCategories().ToList();

            //get statuses from db
            List<DatabaseDataSet.StatusRow> statuses = MainWindow.Get_App_Controller().Database.Get_Statuses().ToList();

            // Save disables both boxes after inserting, so they are enabled here for typing the
            // new issue.
            textbox_message.IsEnabled = true;
            textbox_subject.IsEnabled = true;

            //Get users for assignto
            DatabaseDataSet.UsersDataTable users = MainWindow.Get_App_Controller().Database.Get_Users();

            Combobox_Assignto.ItemsSource = users.ToList();
            Combobox_Assignto.DisplayMemberPath = "Name";

            //List Priorities
            List<string> priorities = new List<string>();
            priorities.Add("Low");
            priorities.Add("Medium");
            priorities.Add("High");

            combobox_Category.ItemsSource = categories;
            combobox_Category.DisplayMemberPath = "Category";

            combobox_SubCategory.ItemsSource = subcategories;
            combobox_SubCategory.DisplayMemberPath = "SubCategory";

            combobox_Status.ItemsSource = statuses;
            combobox_Status.DisplayMemberPath = "Status";

            // A fresh, empty table that is not loaded from the database, so it only ever holds
            // notes added on this page.
            _NoteTable = new DatabaseDataSet.NotesDataTable();

            //Set status and priority
            if (statuses.Count > 0)
            {
                combobox_Status.SelectedIndex = 0;
            }
            
            combobox_priority.ItemsSource = priorities;
            combobox_priority.SelectedIndex = 0;
                

        }


        /// <summary>
        /// Goes back to where the page came from: the kept email page, the kept issue list page, or
        /// a freshly built issue list for a new issue. The kept pages are shown again as they were
        /// left.
        /// </summary>
        private void button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            if (Is_Issue_From_Email && !Is_New_Issue)
            {
                //Return to email page
                MainWindow.Get_Main_Frame().Content = _EmailFrame;
            }
            else if (!Is_Issue_From_Email && !Is_New_Issue)
            {
                //Return to issue list page
                MainWindow.Get_Main_Frame().Content = _IssueListFrame;
            }
            else if (!Is_Issue_From_Email && Is_New_Issue)
            {
                //Return to a new issue list page
                MainWindow.Get_Main_Frame().Content = new Page_IssuesList();
            }
        }

        /// <summary>
        /// Needs CanEditIssues or IsAdmin. The email and new-issue branches insert a row and then
        /// look up its ID by the GUID stored with it; the existing-issue branch edits _IssueRow and
        /// writes _IssueTable back. Only the two insert branches lock the form afterwards.
        /// </summary>
        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.Get_App_Controller().User.CanEditIssues || MainWindow.Get_App_Controller().User.IsAdmin)
            {
                if (Is_Issue_From_Email)
                {
                    string TextBox_Message_Str = textbox_message.Text;

                    //Create Unique Id
                    Guid _ID = Guid.NewGuid();

                    // The priority text is turned back into its code. With nothing selected the
                    // field keeps its earlier value, so a first save uses 1 (Low).
                    if (combobox_priority.SelectedIndex != -1)
                    {
                        //Get Priority
                        if (combobox_priority.SelectedItem.ToString() == "Low")
                        {
                            priority = 1;
                        }
                        else if (combobox_priority.SelectedItem.ToString() == "Medium")
                        {
                            priority = 2;
                        }
                        else if (combobox_priority.SelectedItem.ToString() == "High")
                        {
                            priority = 3;
                        }
                    }

                    // The combo items are the database rows themselves, so the cast gives direct
                    // access to the row ID.
                    if (combobox_Status.SelectedIndex != -1)
                    {
                        //Get Status
                        status = ((DatabaseDataSet.StatusRow)combobox_Status.SelectedItem).ID;
                    }

                    if (combobox_Category.SelectedIndex != -1)
                    {
                        //Get Category
                        CategoryId = ((DatabaseDataSet.CategoriesRow)combobox_Category.SelectedItem).ID;
                    }

                    if (combobox_SubCategory.SelectedIndex != -1)
                    {
                        //Get SubCategory
                        SubCategoryId = ((DatabaseDataSet.SubCategoriesRow)combobox_SubCategory.SelectedItem).ID;
                    }

                    //Disable selections once the issue is saved
                    combobox_Category.IsEnabled = false;
                    // Locking the boxes keeps CategoryId and SubCategoryId fixed, because Add Note
                    // in email mode stamps notes with these fields without reading the boxes
                    // again.
                    combobox_priority.IsEnabled = false;
                    combobox_Status.IsEnabled = false;
                    combobox_SubCategory.IsEnabled = false;

                    //Save New Issue
                    MainWindow.Get_App_Controller().Database.Save_New_Issue(textbox_subject.Text,
                        TextBox_Message_Str, _Email.Id, "", _ID.ToString(), CategoryId, SubCategoryId, priority, status);

                    // Marks the source email read in memory and then in the database, which saves
                    // its IsRead, then refreshes the email page so the list shows it.
                    _Email.IsRead = true;
                    MainWindow.Get_App_Controller().Database.Change_Emails_To_Read(_Email);

                    _EmailFrame.Refresh();

                    //Get New Issue Id
                    NewIssueId = MainWindow.Get_App_Controller().Database.Get_Issue_Id_From_Guid(_ID.ToString());
                    // The GUID passed to Save_New_Issue is how the new row is found again. Once
                    // its ID is known, notes can be added, while Save and both text boxes are
                    // disabled so the page cannot insert the same email a second time.
                    Grid_NewNote.IsEnabled = true;
                    Button_Save.IsEnabled = false;

                    textbox_message.IsEnabled = false;
                    textbox_subject.IsEnabled = false;


                }
                else if (!Is_Issue_From_Email && !Is_New_Issue)
                {
                    // An empty subject stops the update with a message; only the subject is
                    // checked.
                    if (!string.IsNullOrEmpty(textbox_subject.Text))
                    {
                        string TextBox_Message_Str = textbox_message.Text;

                        // Set again here so that notes added later keep pointing at the row being
                        // edited.
                        NewIssueId = _IssueRow.ID;

                        if (combobox_priority.SelectedIndex != -1)
                        {
                            //Get Priority
                            if (combobox_priority.SelectedItem.ToString() == "Low")
                            {
                                priority = 1;
                            }
                            else if (combobox_priority.SelectedItem.ToString() == "Medium")
                            {
                                priority = 2;
                            }
                            else if (combobox_priority.SelectedItem.ToString() == "High")
                            {
                                priority = 3;
                            }
                        }

                        if (combobox_Status.SelectedIndex != -1)
                        {
                            //Get Status
                            status = ((DatabaseDataSet.StatusRow)combobox_Status.SelectedItem).ID;
                        }

                        if (combobox_Category.SelectedIndex != -1)
                        {
                            //Get Category
                            CategoryId = ((DatabaseDataSet.CategoriesRow)combobox_Category.SelectedItem).ID;
                        }

                        if (combobox_SubCategory.SelectedIndex != -1)
                        {
                            //Get SubCategory
                            SubCategoryId = ((DatabaseDataSet.SubCategoriesRow)combobox_SubCategory.SelectedItem).ID;
                        }

                        //update issue row
                        _IssueRow.Message = TextBox_Message_Str;
                        _IssueRow.Priority = priority;
                        _IssueRow.Phase_Id = status;
                        _IssueRow.Category_Id = CategoryId;
                        _IssueRow.SubCategory_Id = SubCategoryId;
                        // The changes go into the row in memory first; nothing reaches the
                        // database until the adapter update below.
                        _IssueRow.Header = textbox_subject.Text;


                        //save the dataset to the database
                        try
                        {
                            // A new adapter gets the application's connection string. Update then
                            // sends every pending change in _IssueTable, not only the changes to
                            // this row.
                            ReminderInbox.DatabaseDataSetTableAdapters.IssuesTableAdapter ta = new DatabaseDataSetTableAdapters.IssuesTableAdapter();
                            ta.Connection.ConnectionString = MainWindow.Get_App_Controller().Database.GetConnectionString;
                            ta.Update(_IssueTable);

                            // The list page recomputes its totals and its grids lose their
                            // sources, so they no longer show the rows from before the edit.
                            _IssueListFrame.Calculate_Status_Totals();
                            _IssueListFrame.DataGrid_Issues.ItemsSource = null;
                            _IssueListFrame.DataGrid_Notes.ItemsSource = null;
                            // Like the other branches, Save is disabled only once the save has
                            // gone through, so a refused or failed save can be pressed again.
                            Button_Save.IsEnabled = false;

                        }
                        catch (Exception ex)
                        {
                            // A failed update leaves Save enabled and shows the reason.
                            MessageBox.Show("Failed to save changed:" + ex.Message);
                        }

                    }
                    else
                    {
                        MessageBox.Show("Please enter an issue");
                    }
                }
                else if (!Is_Issue_From_Email && Is_New_Issue)
                {
                    // New-issue branch. It takes the same steps as the email branch but stores -1
                    // as the email ID, which Button_SeeEmail_Click treats as no linked email.
                    if (!string.IsNullOrEmpty(textbox_subject.Text))
                    {
                        string TextBox_Message_Str = textbox_message.Text;

                        //Create Unique Id
                        Guid _ID = Guid.NewGuid();

                        if (combobox_priority.SelectedIndex != -1)
                        {
                            //Get Priority
                            if (combobox_priority.SelectedItem.ToString() == "Low")
                            {
                                priority = 1;
                            }
                            else if (combobox_priority.SelectedItem.ToString() == "Medium")
                            {
                                priority = 2;
                            }
                            else if (combobox_priority.SelectedItem.ToString() == "High")
                            {
                                priority = 3;
                            }
                        }

                        if (combobox_Status.SelectedIndex != -1)
                        {
                            //Get Status
                            status = ((DatabaseDataSet.StatusRow)combobox_Status.SelectedItem).ID;
                        }

                        if (combobox_Category.SelectedIndex != -1)
                        {
                            //Get Category
                            CategoryId = ((DatabaseDataSet.CategoriesRow)combobox_Category.SelectedItem).ID;
                        }

                        if (combobox_SubCategory.SelectedIndex != -1)
                        {
                            //Get SubCategory
                            SubCategoryId = ((DatabaseDataSet.SubCategoriesRow)combobox_SubCategory.SelectedItem).ID;
                        }

                        // As in the email branch, the boxes are locked once their values have been
                        // read, so later notes get the same category and subcategory.
                        combobox_Category.IsEnabled = false;
                        combobox_priority.IsEnabled = false;
                        combobox_Status.IsEnabled = false;
                        combobox_SubCategory.IsEnabled = false;

                        //Save New Issue
                        MainWindow.Get_App_Controller().Database.Save_New_Issue(textbox_subject.Text,
                            TextBox_Message_Str, -1, "", _ID.ToString(), CategoryId, SubCategoryId, priority, status);

                        //Get New Issue Id
                        NewIssueId = MainWindow.Get_App_Controller().Database.Get_Issue_Id_From_Guid(_ID.ToString());
                        Grid_NewNote.IsEnabled = true;
                        Button_Save.IsEnabled = false;

                        textbox_message.IsEnabled = false;
                        textbox_subject.IsEnabled = false;


                    }
                    else
                    {
                        MessageBox.Show("Please enter an issue");
                    }
                }
            }
            else
            {
                MessageBox.Show("Your account settings do not allow you to edit issues");
            }
        }

        /// <summary>
        /// Only unlocks the text box; the new subject is stored when Save runs.
        /// </summary>
        private void button_editSubject_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.Get_App_Controller().User.CanEditIssues || MainWindow.Get_App_Controller().User.IsAdmin)
            {
                //Enable Editing of subject
                textbox_subject.IsReadOnly = false;
                textbox_subject.Focus();
            }
            else
            {
                MessageBox.Show("Your account settings do not allow you to edit issues");
            }
        }
        

        /// <summary>
        /// Needs CanEditNotes or IsAdmin and a real NewIssueId; with -1 nothing happens and no
        /// message is shown. The email branch keeps its own table and adapter, while the other
        /// branch adds to _NoteTable. Each note gets a new GUID, which is used after the insert to
        /// read back its database ID.
        /// </summary>
        private void Button_AddNewNote_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.Get_App_Controller().User.CanEditNotes || MainWindow.Get_App_Controller().User.IsAdmin)
            {
                if (Is_Issue_From_Email)
                {

                    if (NewIssueId != -1)
                    {

                        if (!string.IsNullOrEmpty(textbox_newnote.Text))
                        {
                            try
                            {

                                // Created only once, so later notes are added to the same table
                                // and all of them stay listed in the grid.
                                if (notedataset == null)
                                {
                                    notedataset = new DatabaseDataSet.NotesDataTable();
                                }

                                if (notesadapter == null)
                                {
                                    notesadapter = new DatabaseDataSetTableAdapters.NotesTableAdapter();
                                }

                                // Set before each update so the adapter uses the application's
                                // database.
                                notesadapter.Connection.ConnectionString = MainWindow.Get_App_Controller().Database.GetConnectionString;

                                DatabaseDataSet.NotesRow _NewRow = notedataset.NewNotesRow();

                                string newguid = Guid.NewGuid().ToString();
                                _NewRow.Guid = newguid;

                                // The users are fetched again and matched by the selected user's
                                // ID. First() throws if that user is no longer there, and the
                                // catch reports it as a failed save. With no selection the note
                                // stores -1 and an empty name.
                                if (Combobox_Assignto.SelectedIndex != -1)
                                {
                                    //Get users
                                    DatabaseDataSet.UsersDataTable users = MainWindow.Get_App_Controller().Database.Get_Users();

                                    DatabaseDataSet.UsersRow row = users.Where(c => c.ID == ((DatabaseDataSet.UsersRow)Combobox_Assignto.SelectedItem).ID).First();

                                    _NewRow.Assigned_User_Id = row.ID;
                                    _NewRow.Assigned_User_Name = row.Name;
                                }
                                else
                                {
                                    _NewRow.Assigned_User_Id = -1;
                                    _NewRow.Assigned_User_Name = "";
                                }
                                _NewRow.Note = textbox_newnote.Text;
                                _NewRow.DateCreated = DateTime.Now;

                                //Set IsComplete
                                if (CheckBox_IsComplete.IsChecked.HasValue)
                                {
                                    // IsChecked is a nullable bool; null, the indeterminate state,
                                    // is stored as false.
                                    _NewRow.IsComplete = CheckBox_IsComplete.IsChecked.Value;
                                }
                                else
                                {
                                    _NewRow.IsComplete = false;
                                }

                                //Set EmailReminder
                                if (CheckBox_EmailReminder.IsChecked.HasValue)
                                {
                                    _NewRow.EmailReminder = CheckBox_EmailReminder.IsChecked.Value;
                                }
                                else
                                {
                                    _NewRow.EmailReminder = false;
                                }
                                if (Datepicker_ReminderDate.SelectedDate != null)
                                {
                                    // The reminder date is kept as text in the short date format
                                    // of the current culture; no date is stored as an empty
                                    // string.
                                    _NewRow.ReminderDate = Datepicker_ReminderDate.SelectedDate.Value.ToShortDateString();
                                }
                                else
                                {
                                    _NewRow.ReminderDate = "";
                                }

                                // These come from the fields Save filled. The boxes are locked by
                                // then, so the note shares the saved issue's category and
                                // subcategory.
                                _NewRow.Category_Id = CategoryId;
                                _NewRow.SubCategory_Id = SubCategoryId;
                                                                
                                _NewRow.Issue_Id = NewIssueId;

                                _NewRow.User_Id = MainWindow.Get_App_Controller().User.ID;
                                _NewRow.UserName = MainWindow.Get_App_Controller().User.Name;

                                // Adding the row and then calling Update inserts it. Rows sent by
                                // earlier updates are already accepted as unchanged, so they are
                                // not sent again.
                                notedataset.AddNotesRow(_NewRow);
                                notesadapter.Update(notedataset);

                                // The grid gets a new list built from the table and is refreshed,
                                // so the added note appears.
                                DataGrid_Newnotes.ItemsSource = notedataset.ToList();
                                DataGrid_Newnotes.Items.Refresh();

                                // The inputs are cleared only after a successful insert, so a
                                // failed save keeps the typed note for another try.
                                textbox_newnote.Text = "";
                                CheckBox_EmailReminder.IsChecked = false;
                                CheckBox_IsComplete.IsChecked = false;
                                Datepicker_ReminderDate.SelectedDate = null;

                                // Logs the ID found for the note. Any failure is written to the
                                // log and shown to the user.
                                NewNoteId = MainWindow.Get_App_Controller().Database.Get_Note_Id_From_Guid(newguid);

                                Diagnostic.AddLog("New Note ID:" + NewNoteId.ToString());


                            }
                            catch (Exception ex)
                            {
                                Diagnostic.AddLog("Issue Page, Adding New Note: " + ex.Message);
                                MessageBox.Show("Failed to save note: " + ex.Message);
                            }
                        }
                        else
                        {
                            MessageBox.Show("Enter a note");
                        }

                    }
                }
                else
                {
                    // Existing-issue and new-issue modes. _NoteTable is either the table passed in
                    // by the list page or the empty one created for a new issue.
                    if (NewIssueId != -1)
                    {

                        if (!string.IsNullOrEmpty(textbox_newnote.Text))
                        {
                            try
                            {


                                if (notesadapter == null)
                                {
                                    notesadapter = new DatabaseDataSetTableAdapters.NotesTableAdapter();
                                }

                                notesadapter.Connection.ConnectionString = MainWindow.Get_App_Controller().Database.GetConnectionString;

                                // Creating the row from _NoteTable ties it to the table that the
                                // grid lists and that is passed on to the note page.
                                DatabaseDataSet.NotesRow _NewRow = _NoteTable.NewNotesRow();

                                string newguid = Guid.NewGuid().ToString();
                                _NewRow.Guid = newguid;

                                _NewRow.Note = textbox_newnote.Text;
                                _NewRow.DateCreated = DateTime.Now;



                                // Same assignee lookup as in the email branch: -1 and an empty
                                // name when no one is selected.
                                if (Combobox_Assignto.SelectedIndex != -1)
                                {
                                    //Get users 
                                    DatabaseDataSet.UsersDataTable users = MainWindow.Get_App_Controller().Database.Get_Users();


                                    DatabaseDataSet.UsersRow row = users.Where(c => c.ID == ((DatabaseDataSet.UsersRow)Combobox_Assignto.SelectedItem).ID).First();

                                    _NewRow.Assigned_User_Id = row.ID;
                                    _NewRow.Assigned_User_Name = row.Name;
                                }
                                else
                                {
                                    _NewRow.Assigned_User_Id = -1;
                                    _NewRow.Assigned_User_Name = "";
                                }

                                //Set IsComplete
                                if (CheckBox_IsComplete.IsChecked.HasValue)
                                {
                                    _NewRow.IsComplete = CheckBox_IsComplete.IsChecked.Value;
                                }
                                else
                                {
                                    _NewRow.IsComplete = false;
                                }

                                //Set EmailReminder
                                if (CheckBox_EmailReminder.IsChecked.HasValue)
                                {
                                    _NewRow.EmailReminder = CheckBox_EmailReminder.IsChecked.Value;
                                }
                                else
                                {
                                    _NewRow.EmailReminder = false;
                                }
                                if (Datepicker_ReminderDate.SelectedDate != null)
                                {
                                    _NewRow.ReminderDate = Datepicker_ReminderDate.SelectedDate.Value.ToShortDateString();
                                }
                                else
                                {
                                    _NewRow.ReminderDate = "";
                                }

                                //Get Priority
                                if (combobox_priority.SelectedIndex != -1)
                                {
                                    if (combobox_priority.SelectedItem.ToString() == "Low")
                                    {
                                        priority = 1;
                                    }
                                    else if (combobox_priority.SelectedItem.ToString() == "Medium")
                                    {
                                        priority = 2;
                                    }
                                    else if (combobox_priority.SelectedItem.ToString() == "High")
                                    {
                                        priority = 3;
                                    }
                                }

                                //Get Status
                                if (combobox_Status.SelectedIndex != -1)
                                {
                                    status = ((DatabaseDataSet.StatusRow)combobox_Status.SelectedItem).ID;
                                }

                                //Get Category
                                if (combobox_Category.SelectedIndex != -1)
                                {
                                    CategoryId = ((DatabaseDataSet.CategoriesRow)combobox_Category.SelectedItem).ID;
                                }

                                //Get SubCategory
                                if (combobox_SubCategory.SelectedIndex != -1)
                                {
                                    SubCategoryId = ((DatabaseDataSet.SubCategoriesRow)combobox_SubCategory.SelectedItem).ID;
                                }


                                // Here the boxes are read again because they can still change. The
                                // note's category and subcategory follow the boxes as they are
                                // now, even when the issue has not been saved with those values.
                                _NewRow.Category_Id = CategoryId;
                                _NewRow.SubCategory_Id = SubCategoryId;
                                

                                _NewRow.Issue_Id = NewIssueId;                                

                                _NewRow.User_Id = MainWindow.Get_App_Controller().User.ID;
                                _NewRow.UserName = MainWindow.Get_App_Controller().User.Name;

                                _NoteTable.AddNotesRow(_NewRow);
                                // Update sends all pending changes in _NoteTable, which inserts
                                // the new row.
                                notesadapter.Update(_NoteTable);

                                // The source is detached before Clear, because clearing Items
                                // while ItemsSource is set throws InvalidOperationException. The
                                // grid is then refilled below.
                                DataGrid_Newnotes.ItemsSource = null;
                                DataGrid_Newnotes.Items.Clear();

                                textbox_newnote.Text = "";
                                CheckBox_EmailReminder.IsChecked = false;
                                CheckBox_IsComplete.IsChecked = false;
                                Datepicker_ReminderDate.SelectedDate = null;

                                NewNoteId = MainWindow.Get_App_Controller().Database.Get_Note_Id_From_Guid(newguid);
                                
                                // For example, with NewIssueId 12 only rows whose Issue_Id is 12
                                // are listed, including the note just inserted.
                                DataGrid_Newnotes.ItemsSource = _NoteTable.Where(c => c.Issue_Id == NewIssueId).ToList();

                                Diagnostic.AddLog("New Note ID:" + NewNoteId.ToString());


                            }
                            catch (Exception ex)
                            {
                                Diagnostic.AddLog("Issue Page, Adding New Note: " + ex.Message);
                                MessageBox.Show("Failed to save note: " + ex.Message);
                            }
                        }
                        else
                        {
                            MessageBox.Show("Enter a note");
                        }

                    }
                }
            }
            else
            {
                MessageBox.Show("Your account settings do not allow you to edit notes");
            }

        }

        /// <summary>
        /// Unlocks the message box and scrolls to its first line; the text is stored when Save
        /// runs.
        /// </summary>
        private void button_editMessage_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindow.Get_App_Controller().User.CanEditIssues || MainWindow.Get_App_Controller().User.IsAdmin)
            {
                //Enable Editing of message
                textbox_message.IsReadOnly = false;
                textbox_message.ScrollToLine(0);
                textbox_message.Focus();
            }
            else
            {
                MessageBox.Show("Your account settings do not allow you to edit issues");
            }
        }

        /// <summary>
        /// Opening a note replaces this page in the main frame and passes the page, the row, its
        /// table and the grid. In email mode _NoteTable is null, so the ?? passes notedataset, the
        /// table the row was added to.
        /// </summary>
        private void DataGrid_Newnotes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataGrid_Newnotes.SelectedIndex != -1)
            {
                MainWindow.Get_Main_Frame().Content = new Page_Note(this, (DatabaseDataSet.NotesRow)DataGrid_Newnotes.SelectedItem, _NoteTable ?? notedataset,DataGrid_Newnotes);
            }
        }

        /// <summary>
        /// Deletes issues that already exist in the database. This needs CanEditIssues or IsAdmin.
        /// It does nothing for a new issue, or when no issue row is loaded.
        /// </summary>
        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            //Delete the Issue
            if (_IssueRow != null)
            {
                if (!(MainWindow.Get_App_Controller().User.CanEditIssues || MainWindow.Get_App_Controller().User.IsAdmin))
                {
                    MessageBox.Show("Your account settings do not allow you to edit issues");
                }
                else if (!Is_New_Issue)
                {
                    // The command borrows the adapter's connection and overwrites its connection
                    // string. The ? is a positional OleDb parameter, so it is filled by the single
                    // value added below whatever name that value is given.
                    System.Data.OleDb.OleDbDataAdapter Adapter = new System.Data.OleDb.OleDbDataAdapter();
                    System.Data.OleDb.OleDbCommand delCommand = new System.Data.OleDb.OleDbCommand();
                    ReminderInbox.DatabaseDataSetTableAdapters.IssuesTableAdapter ta = new DatabaseDataSetTableAdapters.IssuesTableAdapter();

                    delCommand.Connection = ta.Connection;

                    delCommand.Connection.ConnectionString = MainWindow.Get_App_Controller().Database.GetConnectionString;
                    // The command removes only the Issues row with this ID.
                    delCommand.CommandText = "delete * from Issues where ID=?;";
                    delCommand.Parameters.AddWithValue("ID", _IssueRow.ID);
                    Adapter.DeleteCommand = delCommand;

                    try
                    {
                        // The connection is closed right after the delete, and on success the page
                        // is replaced by a new issue list page.
                        delCommand.Connection.Open();
                        Adapter.DeleteCommand.ExecuteNonQuery();
                        delCommand.Connection.Close();
                        MainWindow.Get_Main_Frame().Content = new Page_IssuesList();
                    }
                    catch (Exception)
                    {
                        // The connection is also closed on failure before the error message is
                        // shown, and the page stays as it is.
                        delCommand.Connection.Close();
                        MessageBox.Show("Error: Failed to delete issue");
                    }
                }

            }
        }

        /// <summary>
        /// Needs CanEditEmail only; IsAdmin is not checked here. With an issue loaded, the reply
        /// window gets the issue's subject and a copy of its message under a dashed line, and no
        /// recipient.
        /// </summary>
        private void Button_Reply_Click(object sender, RoutedEventArgs e)
        {
            
            if (MainWindow.Get_App_Controller().User.CanEditEmail)
            {
                if (_IssueRow != null)
                {
                    // Environment.NewLine puts the quoted message on its own line below the
                    // separator.
                    ReminderInbox.Windows.Window_SendEmail window = new Windows.Window_SendEmail("", _IssueRow.Header, Environment.NewLine + "-------------------------------" + Environment.NewLine + _IssueRow.Message);
                    window.Show();
                }
                else
                {
                    ReminderInbox.Windows.Window_SendEmail window = new Windows.Window_SendEmail("", "", "");
                    window.Show();
                }

            }
            else
            {
                MessageBox.Show("Your account does not have access to email");
            }
        }

        /// <summary>
        /// Opens the issue's source email in the send window, with Send disabled and the attachment
        /// file names listed. _IssueRow is null on pages opened from an email or as new issues, so
        /// the null access lands in the catch and shows its message.
        /// </summary>
        private void Button_SeeEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                //See related email
                if (_IssueRow.Email_Id != -1)
                {
                    // Email_Id is stored as a number but passed to the lookup as a string.
                    ReminderInbox.Classes.Email _EmailObj = MainWindow.Get_App_Controller().Database.Get_Email_From_ID(_IssueRow.Email_Id.ToString());

                    // An empty header is treated as no email found, and nothing opens.
                    if (!string.IsNullOrEmpty(_EmailObj.Header))
                    {
                        ReminderInbox.Windows.Window_SendEmail window = new Windows.Window_SendEmail(_EmailObj.FromAddress, _EmailObj.Header, _EmailObj.Message);
                        window.button_send.IsEnabled = false;

                        if (_EmailObj.HasAttachments)
                        {
                            //See the attachments
                            System.Data.DataSet ds = MainWindow.Get_App_Controller().Database.Get_Email_Attachments(_EmailObj.Id);

                            //loop through all items
                            if (ds.Tables[0].Rows.Count > 0)
                            {
                                // Each attachment row's FileName value is added as a plain string
                                // to the attachments box, in the order the rows come back.
                                foreach (System.Data.DataRow attachment in ds.Tables[0].Rows)
                                {
                                    string _AttachmentPath = (string)attachment["FileName"];

                                    window.combobox_attachments.Items.Add(_AttachmentPath);
                                }
                            }
                        }

                        window.Show();

                    }
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Email could not be sent");
            }

        }
    }
}
