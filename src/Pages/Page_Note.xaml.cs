/*
 * Shows a WPF page for writing a new note or editing an existing one, and saves it through a
 * NotesTableAdapter pointed at the app controller's connection string. The constructor chosen sets
 * is_New_Note, which later decides whether the save button inserts a fresh row or writes edits of
 * the passed-in row back through its own table. Both display initializers fill the category,
 * subcategory and assignee combo boxes from the controller's database. The existing-note path then
 * copies the row's fields into the controls. Cancel returns to the parent page, and Reply opens an
 * email window seeded with the note.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using ReminderInbox;
using ReminderInbox.Windows;
using ReminderInbox.DatabaseDataSetTableAdapters;
using ReminderInbox.Classes;

namespace ReminderInbox.Pages
{
	/// <summary>
    /// Interaction logic for Page_Note.xaml
    /// </summary>
    public partial class Page_Note : Page
    {
		/// <summary>
		/// The note being edited. It is a row of _NotesTable, so edits made to it reach the
		/// database when that table is passed to the adapter's Update. It is null for a page made
		/// by the new-note constructor.
		/// </summary>
		private DatabaseDataSet.NotesRow _NoteRow;
		private DatabaseDataSet.NotesDataTable _NotesTable;
		/// <summary>
		/// Refreshed on cancel so that edits written into _NoteRow show when the parent page
		/// returns.
		/// </summary>
		private DataGrid _NoteGrid;
		private Page _ParentPage;
		/// <summary>
		/// Picks the insert branch over the update branch in Button_AddNewNote_Click.
		/// </summary>
		private bool is_New_Note = false;
        /// <summary>
        /// -1 means no category. These stay -1 until a combo box selection is made at save time,
        /// and the fields keep their value between saves.
        /// </summary>
        private int CategoryId = -1;
        private int SubCategoryId = -1;
		/// <summary>
		/// Database id of the inserted note, found by its Guid after saving. On the update branch
		/// it stays -1 and is only logged.
		/// </summary>
		private int NewNoteId = -1;

        #region Constructors
        /// <summary>
        /// Used for adding a new note
        /// </summary>
		public Page_Note(bool IsNewNote)
        {
            this.InitializeComponent();
            this.is_New_Note = IsNewNote;
            // This constructor sets no row, table, grid or parent page, so those stay null.
            this.Initialize_Display_For_NewNote();
        }

        /// <summary>
        /// Used for showing an existing note
        /// </summary>
		public Page_Note(Page ParentPage, DatabaseDataSet.NotesRow NoteRow, DatabaseDataSet.NotesDataTable NotesTable, DataGrid NoteGrid)
        {
            Diagnostic.AddLog("Notes Page Created");
            this.InitializeComponent();
            this.is_New_Note = false;
			this._NoteRow = NoteRow;
			this._NotesTable = NotesTable;
			this._ParentPage = ParentPage;
			this._NoteGrid = NoteGrid;
            // With a null row the combo boxes are left unfilled, and Reply then opens a blank
            // email.
            if (NoteRow != null)
            {
                this.Initialize_Display_For_ExistingNote();
            }
            
        }
        #endregion

        #region Display Initializers
        /// <summary>
        /// For new notes
        /// </summary>
        private void Initialize_Display_For_NewNote()
        {
			Diagnostic.AddLog("Notes page: Initializing display for new note started");
            // DisplayMemberPath only picks the column shown. The selected item stays the whole
            // row, so its ID can be read when saving.
            List<DatabaseDataSet.CategoriesRow> CategoriesFromDS = MainWindow.Get_App_Controller().Database.Get_Categories().ToList();
            List<DatabaseDataSet.SubCategoriesRow> SubCategoriesFromDS = MainWindow.Get_App_Controller().Database.Get_SubCategories().ToList();
            this.combobox_Category.ItemsSource = CategoriesFromDS;
            this.combobox_Category.DisplayMemberPath = "Category";
            this.combobox_SubCategory.ItemsSource = SubCategoriesFromDS;
            this.combobox_SubCategory.DisplayMemberPath = "SubCategory";

			// Only active users are offered for assignment.
			List<DatabaseDataSet.UsersRow> UsersFromDS = MainWindow.Get_App_Controller().Database.Get_Active_Users();
			this.Combobox_Assignto.ItemsSource = UsersFromDS;
			this.Combobox_Assignto.DisplayMemberPath = "Name";
			Diagnostic.AddLog("Notes page: Initializing display for new note finished");
        }

        /// <summary>
        /// For notes that already exist 
        /// </summary>
        private void Initialize_Display_For_ExistingNote()
        {
			Diagnostic.AddLog("Notes page: Initializing display for existing note started");
			List<DatabaseDataSet.CategoriesRow> CategoriesFromDS = MainWindow.Get_App_Controller().Database.Get_Categories().ToList();
			List<DatabaseDataSet.SubCategoriesRow> SubCategoriesFromDS = MainWindow.Get_App_Controller().Database.Get_SubCategories().ToList();
            this.combobox_Category.ItemsSource = CategoriesFromDS;
            this.combobox_Category.DisplayMemberPath = "Category";
            this.combobox_SubCategory.ItemsSource = SubCategoriesFromDS;
			this.combobox_SubCategory.DisplayMemberPath = "SubCategory";

			List<DatabaseDataSet.UsersRow> UsersFromDS = MainWindow.Get_App_Controller().Database.Get_Active_Users();
			this.Combobox_Assignto.ItemsSource = UsersFromDS;
			this.Combobox_Assignto.DisplayMemberPath = "Name";

			// -1 marks an unassigned note.
			if (this._NoteRow.Assigned_User_Id != -1)
			{
				try
				{
					// If no active user has this id, First throws. The catch logs it, and the
					// assignee box stays blank instead of stopping the page.
					string AssignedUserName = UsersFromDS.Where(c => c.ID == this._NoteRow.Assigned_User_Id ).First().Name;
					this.Combobox_Assignto.Text = AssignedUserName;
				}
                catch (Exception ex)
                {
                    Diagnostic.AddLog("Notes page: Initializing display for new note failed: " + ex.Message);
                }
                
			}

			this.textbox_newnote.Text = this._NoteRow.Note;
            if (!string.IsNullOrEmpty(this._NoteRow.ReminderDate) && DateTime.TryParse(this._NoteRow.ReminderDate, out DateTime ReminderDate))
            {
                // DateTime.TryParse reads with the current culture, matching the ToShortDateString
                // format used when saving; a date saved under another culture may not parse back,
                // and then the date box stays empty.
                this.Datepicker_ReminderDate.SelectedDate = ReminderDate;
            }
            this.CheckBox_IsComplete.IsChecked = this._NoteRow.IsComplete;
            this.CheckBox_EmailReminder.IsChecked = this._NoteRow.EmailReminder;

            // Category and subcategory are shown by setting the combo box text to the name whose
            // ID matches the row. -1 means none was chosen.
            if (this._NoteRow.Category_Id !=-1)
            {
                string CurrentCategory = CategoriesFromDS.Where(c => c.ID == this._NoteRow.Category_Id).First().Category;
                this.combobox_Category.Text = CurrentCategory;
            }
            if (this._NoteRow.SubCategory_Id !=-1){
                string CurrentSubCategory = SubCategoriesFromDS.Where(c => c.ID == this._NoteRow.SubCategory_Id).First().SubCategory;
                this.combobox_SubCategory.Text = CurrentSubCategory;
            }

			// An Issue_Id of -1 means the note is not linked to an issue. Otherwise the linked
			// issue's subject and message are shown, and if the lookup returns null the box keeps
			// its default text.
			if (this._NoteRow.Issue_Id != -1)
			{
                // if there is an issue link
				DatabaseDataSet.IssuesRow ParentIssue = MainWindow.Get_App_Controller().Database.Get_Issue_From_Id(this._NoteRow.Issue_Id);
				if (ParentIssue != null)
				{
					string IssueInfo = "Subject: " + ParentIssue.Header + System.Environment.NewLine + "-----------------------" +
						System.Environment.NewLine + ParentIssue.Message;

					this.textbox_issue.Text = IssueInfo;
				}
			}
			else
			{
				this.textbox_issue.Text = "Not from issue";
			}
			Diagnostic.AddLog("Notes page: Initializing display for new note finished");
		}
        #endregion

        #region Button Clicks
        /// <summary>
		/// Saves the new note to database
		/// </summary>
		private void Button_AddNewNote_Click(object sender, RoutedEventArgs e)
        {
			// Either the edit-notes permission or admin rights allow saving, and both branches sit
			// behind this check.
			if (MainWindow.Get_App_Controller().User.CanEditNotes || MainWindow.Get_App_Controller().User.IsAdmin)
			{
                Diagnostic.AddLog("Notes page: Adding New Note");
                if (this.is_New_Note ) // if this is a new note
				{
					if (!string.IsNullOrEmpty(this.textbox_newnote.Text)) // there is something in the note textbox
					{
                        try
                        {
							// The fresh table holds only the new row, so Update sends a single
							// insert.
							DatabaseDataSet.NotesDataTable NotesTable = new DatabaseDataSet.NotesDataTable();
							NotesTableAdapter Adapter = new NotesTableAdapter();
							Adapter.Connection.ConnectionString = MainWindow.Get_App_Controller().Database.GetConnectionString;
							DatabaseDataSet.NotesRow NoteRow = NotesTable.NewNotesRow();
                            // The random Guid is the key used after the insert to look up the
                            // database id assigned to the row.
                            string NewNoteGuid = Guid.NewGuid().ToString();
                            NoteRow.Guid = NewNoteGuid;
							NoteRow.Note = this.textbox_newnote.Text;
							NoteRow.DateCreated = DateTime.Now;
							// IsChecked is a nullable bool, and a null (indeterminate) state is
							// stored as false.
							if (this.CheckBox_IsComplete.IsChecked.HasValue){
								NoteRow.IsComplete = this.CheckBox_IsComplete.IsChecked.Value;
							}
							else {
								NoteRow.IsComplete = false;
							}
							if (this.CheckBox_EmailReminder.IsChecked.HasValue){
								NoteRow.EmailReminder = this.CheckBox_EmailReminder.IsChecked.Value;
							}
							else {
								NoteRow.EmailReminder = false;
							}
							if (this.Datepicker_ReminderDate.SelectedDate.HasValue){
								// The date is stored as a short date string, or as an empty string
								// when none is picked.
								NoteRow.ReminderDate = this.Datepicker_ReminderDate.SelectedDate.Value.ToShortDateString();
							}
							else {
								NoteRow.ReminderDate = "";
							}

							if (this.combobox_Category.SelectedIndex != -1){
								CategoryId = ((DatabaseDataSet.CategoriesRow)(this.combobox_Category.SelectedItem)).ID;
							}
							if (this.combobox_SubCategory.SelectedIndex != -1){
								SubCategoryId = ((DatabaseDataSet.SubCategoriesRow)(this.combobox_SubCategory.SelectedItem)).ID;
							}
							NoteRow.Category_Id = CategoryId;
							NoteRow.SubCategory_Id = SubCategoryId;
							// Notes created on this page are never linked to an issue.
							NoteRow.Issue_Id = -1;
							NoteRow.User_Id = MainWindow.Get_App_Controller().User.ID;
							NoteRow.UserName = MainWindow.Get_App_Controller().User.Name;
							if (this.Combobox_Assignto.SelectedIndex != -1)
							{
								// The selected item is a row of the active users list. Its ID is
								// matched against the full users table, and the name is taken from
								// there.
								DatabaseDataSet.UsersDataTable UsersTable = MainWindow.Get_App_Controller().Database.Get_Users();
								DatabaseDataSet.UsersRow AssigneeRow = UsersTable.Where(
									c => c.ID == ((DatabaseDataSet.UsersRow)(this.Combobox_Assignto.SelectedItem)).ID
									).First();

								NoteRow.Assigned_User_Id = AssigneeRow.ID;
								NoteRow.Assigned_User_Name = AssigneeRow.Name;
							}
							else
							{
								NoteRow.Assigned_User_Id = -1;
								NoteRow.Assigned_User_Name = "";
							}

                            NotesTable.AddNotesRow(NoteRow);
							Adapter.Update(NotesTable);

							// After saving, the text box is locked and the other inputs are reset.
							this.textbox_newnote.IsReadOnly = true;
							this.CheckBox_EmailReminder.IsChecked = false;
							this.CheckBox_IsComplete.IsChecked = false;
							this.Datepicker_ReminderDate.SelectedDate = null;

							NewNoteId = MainWindow.Get_App_Controller().Database.Get_Note_Id_From_Guid(NewNoteGuid);
							Diagnostic.AddLog("New Note Page:" + NewNoteId.ToString());
							// Disabled once the note is saved, so the page cannot insert the same
							// note twice.
							this.Button_AddNewNote.IsEnabled = false;

						}catch (Exception ex){
							Diagnostic.AddLog("New Note Page, Adding New Note Failed: " + ex.Message);
							// On any failure the button stays enabled, so the save can be tried
							// again.
							MessageBox.Show("Failed to save note: " + ex.Message);
						}
					}
					else
					{
						MessageBox.Show("Enter a new note");
					}                    
				}
				else if(!this.is_New_Note)
				{
					if (!string.IsNullOrEmpty(this.textbox_newnote.Text)) // something has been written in the notes text box
					{
                        try
                        {
							NotesTableAdapter Adapter = new NotesTableAdapter();
							Adapter.Connection.ConnectionString = MainWindow.Get_App_Controller().Database.GetConnectionString;
							// Edits go straight into _NoteRow, which marks it modified within
							// _NotesTable.
							this._NoteRow.Note = this.textbox_newnote.Text;
							if (this.CheckBox_IsComplete.IsChecked.HasValue){
								this._NoteRow.IsComplete = this.CheckBox_IsComplete.IsChecked.Value;
							}
							else {
								this._NoteRow.IsComplete = false;
							}
							if (this.CheckBox_EmailReminder.IsChecked.HasValue){
								this._NoteRow.EmailReminder = this.CheckBox_EmailReminder.IsChecked.Value;
							}
							else {
								this._NoteRow.EmailReminder = false;
							}
					        if (this.Datepicker_ReminderDate.SelectedDate.HasValue) {
								this._NoteRow.ReminderDate = this.Datepicker_ReminderDate.SelectedDate.Value.ToShortDateString();
							}
							else {
								this._NoteRow.ReminderDate = "";
							}
					        // CategoryId and SubCategoryId start at -1 and change only on a
					        // selection. With no selection, the saved category and subcategory are
					        // -1 or the ids from an earlier save on this page.
					        if (this.combobox_Category.SelectedIndex != -1) {
								this.CategoryId = ((DatabaseDataSet.CategoriesRow)(this.combobox_Category.SelectedItem)).ID;
							}
					        if (this.combobox_SubCategory.SelectedIndex != -1) {
								this.SubCategoryId = ((DatabaseDataSet.SubCategoriesRow)(this.combobox_SubCategory.SelectedItem)).ID;
							}
							if (this.Combobox_Assignto.SelectedIndex != -1)
							{
								DatabaseDataSet.UsersDataTable UsersTable = MainWindow.Get_App_Controller().Database.Get_Users();
								DatabaseDataSet.UsersRow AssigneeRow = UsersTable.Where(
									c => c.ID == ((DatabaseDataSet.UsersRow)(this.Combobox_Assignto.SelectedItem)).ID
									).First();

								this._NoteRow.Assigned_User_Id = AssigneeRow.ID;
								this._NoteRow.Assigned_User_Name = AssigneeRow.Name;
							}
							else
							{
								this._NoteRow.Assigned_User_Id = -1;
								this._NoteRow.Assigned_User_Name = "";
							}
							this._NoteRow.Category_Id = this.CategoryId;
							this._NoteRow.SubCategory_Id = this.SubCategoryId;

							// Update sends every added, changed or deleted row in _NotesTable, not
							// only this note.
							Adapter.Update(this._NotesTable);

							Diagnostic.AddLog("New Note Page:" + NewNoteId.ToString());
							this.Button_AddNewNote.IsEnabled = false;
						}
						catch (Exception ex){
							Diagnostic.AddLog("New Note Page Error: " + ex.Message);
							MessageBox.Show("Failed to save note: " + ex.Message);
						}
					}
					else
					{
						MessageBox.Show("Enter a new note");
					}
				}
			}
			else
			{
				MessageBox.Show("Your account settings do not allow you to edit notes");
			}
		}

		private void button_Cancel_Click(object sender, RoutedEventArgs e)
		{

            try
            {
                // After the new-note constructor, _NoteGrid and _ParentPage are null. The refresh
                // then throws, and the catch opens a new issues list page instead.
                _NoteGrid.Items.Refresh();
                MainWindow.Get_Main_Frame().Content = this._ParentPage;
            }
            catch (Exception)
            {
                MainWindow.Get_Main_Frame().Content = new Page_IssuesList();
            }
			
		}

		private void Button_Reply_Click(object sender, RoutedEventArgs e)
        {
			if (MainWindow.Get_App_Controller().User.CanEditEmail) // edit email permissions required
			{
				Diagnostic.AddLog("Notes page: Creating Email Started");

				if (_NoteRow != null)
				{
					string Subject = "";
					// For example, a 60-character note gives its first 49 characters as the
					// subject, while a note of 50 characters or fewer is used whole.
					if (this._NoteRow.Note.Length > 50)
					{
						Subject = this._NoteRow.Note.Substring(0, 49);
					}
					else
					{
						Subject = this._NoteRow.Note;
					}
					// The recipient is left empty, and the body puts a blank line and a divider
					// above the quoted note.
					Window_SendEmail _Email = new Window_SendEmail("", Subject, System.Environment.NewLine +
						"-------------------------------" + System.Environment.NewLine +
						this._NoteRow.Note);
					_Email.Show();
				}
				else
				{
					// Without a note row, every field of the email window starts empty.
					Window_SendEmail _Email = new Window_SendEmail("", "", "");
					_Email.Show();
					Diagnostic.AddLog("Notes page: Creating Email Finished");
				}
			}
			else
			{
				MessageBox.Show("Your account does not have access to email");
			}
		}
        #endregion
    }
}
