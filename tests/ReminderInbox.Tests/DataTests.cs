/*
 * Exercises the typed dataset's table adapters and the database controller against the test
 * database, one test per page or controller data path. Every adapter is built through Adapter, and
 * New_Issue and New_Note create the rows that later steps need. Several tests keep one typed table
 * across more than one Update call. That only works because an inserted row gets its database ID
 * back, so a later edit or delete on the same in-memory row reaches the saved one. The value -1
 * serves as "none" for category, subcategory and email IDs, and it is what the delete clean-ups
 * write back.
 */
using ReminderInbox.Classes;
using ReminderInbox.DatabaseDataSetTableAdapters;
using Xunit;

namespace ReminderInbox.Tests
{
    /// <summary>
    /// The data paths of the pages and controllers, each in the order that they run it.
    /// </summary>
    [Collection("Database")]
    public class DataTests : TestDatabase
    {
        /// <summary>
        /// Creates a table adapter and passes it to Connection from TestDatabase before returning
        /// it. The tests build a fresh adapter for each call rather than keeping one.
        /// </summary>
        T Adapter<T>() where T : TableAdapterBase, new()
        {
            T adapter = new T();
            Connection(adapter);
            return adapter;
        }

        [Fact]
        public void Sign_in_users_are_saved_with_their_rights_and_can_be_edited_at_once()
        {
            DatabaseDataSet.UsersDataTable users = Adapter<UsersTableAdapter>().GetData();
            // The admin account is checked before anything is added, so a fresh test database must
            // already hold it with these rights set.
            Assert.Contains(users, u => u.LogIn == "admin" && u.IsActive && u.IsAdmin && u.CanEditIssues);

            // Page_Settings: a new user, then an edit of that same row without reloading.
            DatabaseDataSet.UsersRow user = users.NewUsersRow();
            user.DateCreated = DateTime.Now;
            users.AddUsersRow(user);
            user.Name = "Ann";
            user.LogIn = "ann";
            user.Department = "";
            user.EmailAddress = "ann@example.com";
            user.IsActive = true;
            user.CanEditNotes = true;
            // The first Update inserts the row. The asserts below show that the in-memory row then
            // carries the database ID, so the second Update on the same table sends an edit that
            // affects exactly one row instead of a second insert.
            Adapter<UsersTableAdapter>().Update(users);
            user.Department = "Sales";
            Assert.Equal(1, Adapter<UsersTableAdapter>().Update(users));

            // Single would fail if the second Update had inserted a duplicate.
            DatabaseDataSet.UsersRow saved = Adapter<UsersTableAdapter>().GetData().Single(u => u.LogIn == "ann");
            Assert.Equal(user.ID, saved.ID);
            Assert.Equal(("Ann", "Sales", "ann@example.com"), (saved.Name, saved.Department, saved.EmailAddress));
            Assert.True(saved.IsActive && saved.CanEditNotes);
            // Rights that were never set on the new row read back false.
            Assert.False(saved.IsAdmin || saved.CanEditEmail || saved.CanEditIssues);
        }

        /// <summary>
        /// Inserts one issue with fixed values and returns its ID, looked up by guid; the lookup
        /// gives -1 when no row has that guid. The arguments map to header, message, date, email
        /// ID, user name, category, subcategory, phase 1, priority 2, guid and user ID 7, as the
        /// tuple in the next test shows.
        /// </summary>
        int New_Issue(string guid, int categoryId = -1, int subCategoryId = -1)
        {
            // Save_New_Issue's call, in its order.
            Adapter<IssuesTableAdapter>().Insert("Printer", "It jams", DateTime.Now, -1, "Ann", categoryId, subCategoryId, 1, 2, guid, 7);
            return Database.Get_Issue_Id_From_Guid(guid);
        }

        [Fact]
        public void New_issue_is_found_by_its_guid_and_id_and_an_unknown_id_gives_null()
        {
            int id = New_Issue("guid-1");

            // A guid lookup that missed would return -1, as the last assert of this test shows.
            Assert.NotEqual(-1, id);
            DatabaseDataSet.IssuesRow issue = Assert.Single(Database.Get_Issues());
            Assert.Equal((id, "Printer", "It jams", -1, "Ann", 1, 2, 7), (issue.ID, issue.Header, issue.Message, issue.Email_Id, issue.UserName, issue.Phase_Id, issue.Priority, issue.User_Id));
            Assert.Equal("guid-1", Database.Get_Issue_From_Id(id).Guid);
            // With a single issue in the database, id + 100 matches nothing, so the lookup must
            // return null rather than throw.
            Assert.Null(Database.Get_Issue_From_Id(id + 100));
            Assert.Equal(-1, Database.Get_Issue_Id_From_Guid("no-such-guid"));
        }

        [Fact]
        public void Edited_issue_is_saved_through_the_list_table()
        {
            int id = New_Issue("guid-1");
            // The table returned for the list is passed straight back to Update, so its rows must
            // carry what the adapter's update command needs.
            DatabaseDataSet.IssuesDataTable table = Database.Get_Issues();
            DatabaseDataSet.IssuesRow row = table.Single();
            row.Header = "Printer on floor 2";
            row.Phase_Id = 3;

            // Only the edited columns change; Message read back below shows that untouched columns
            // keep their values.
            Adapter<IssuesTableAdapter>().Update(table);

            // A new controller reads the row, so the values come from the database and not from
            // the table edited above.
            DatabaseDataSet.IssuesRow saved = new DatabaseController().Get_Issue_From_Id(id);
            Assert.Equal(("Printer on floor 2", 3, "It jams"), (saved.Header, saved.Phase_Id, saved.Message));
        }

        [Fact]
        public void Deleted_issue_is_gone()
        {
            int id = New_Issue("guid-1");
            New_Issue("guid-2");

            // Execute returns the number of rows affected, so 1 shows that the parameter matched
            // only the first issue and left the second one.
            Assert.Equal(1, Execute(new IssuesTableAdapter(), "delete * from Issues where ID=?;", id));

            Assert.Equal("guid-2", Assert.Single(Database.Get_Issues()).Guid);
        }

        /// <summary>
        /// Adds a filled row to the given table without saving it; the caller's Update writes it.
        /// ReminderDate is stored as short-date text, which the open-task test parses back with
        /// DateTime.Parse.
        /// </summary>
        DatabaseDataSet.NotesRow New_Note(DatabaseDataSet.NotesDataTable table, string text, int issueId, bool complete)
        {
            // Page_Note and Page_Issue fill every column of a new note.
            DatabaseDataSet.NotesRow note = table.NewNotesRow();
            note.Guid = Guid.NewGuid().ToString();
            note.Note = text;
            note.DateCreated = DateTime.Now;
            note.IsComplete = complete;
            note.EmailReminder = true;
            note.ReminderDate = DateTime.Today.ToShortDateString();
            note.Category_Id = -1;
            note.SubCategory_Id = -1;
            note.Issue_Id = issueId;
            note.User_Id = 1;
            note.UserName = "Administrator";
            note.Assigned_User_Id = 1;
            note.Assigned_User_Name = "Administrator";
            table.AddNotesRow(note);
            return note;
        }

        [Fact]
        public void Notes_are_saved_found_by_guid_and_issue_and_open_tasks_leave_out_complete_ones()
        {
            int issueId = New_Issue("guid-1");
            DatabaseDataSet.NotesDataTable table = new DatabaseDataSet.NotesDataTable();
            DatabaseDataSet.NotesRow open = New_Note(table, "Call the supplier", issueId, false);
            Adapter<NotesTableAdapter>().Update(table);
            New_Note(table, "Done already", -1, true);
            // The first note is already unchanged after the earlier Update, so this call inserts
            // only the completed note. The count of two below proves that no duplicate was
            // written.
            Adapter<NotesTableAdapter>().Update(table);

            int noteId = Database.Get_Note_Id_From_Guid(open.Guid);
            // The ID on the in-memory row equals the guid lookup, so the insert wrote the new ID
            // back into the row.
            Assert.Equal(noteId, open.ID);
            Assert.Equal(2, Database.Get_Notes().Count());
            // Takes the issue ID as a string and returns a DataSet whose first table holds the
            // notes. The completed note has issue -1 and is left out.
            System.Data.DataTable forIssue = Database.Get_Notes_For_Issue(issueId.ToString()).Tables[0];
            Assert.Equal("Call the supplier", Assert.Single(forIssue.Rows.Cast<System.Data.DataRow>())["Note"]);
            // The completed note is not an open task, so exactly one row comes back.
            DatabaseDataSet.OpenIssuesRow task = Assert.Single(Database.Get_Open_Tasks());
            Assert.Equal((noteId, "Call the supplier", true, 1), (task.ID, task.Note, task.EmailReminder, task.Assigned_User_Id));
            Assert.Equal(DateTime.Today, DateTime.Parse(task.ReminderDate));

            // Send_Notifications clears the reminder once it is sent.
            Execute(new OpenIssuesTableAdapter(), "update Notes set EmailReminder=false where ID=?;", noteId);
            // The task is still listed after its reminder is cleared; only the flag changes.
            Assert.False(Database.Get_Open_Tasks().Single().EmailReminder);
        }

        [Fact]
        public void Categories_and_subcategories_are_added_renamed_and_deleted_clearing_their_issues_and_notes()
        {
            DatabaseDataSet.CategoriesDataTable categories = Database.Get_Categories();
            DatabaseDataSet.CategoriesRow category = categories.NewCategoriesRow();
            category.Category = "Hardware";
            category.IsActive = true;
            categories.AddCategoriesRow(category);
            Adapter<CategoriesTableAdapter>().Update(categories);
            category.Category = "Hardware and printers";
            // The rename edits the row inserted just before. This works only because the insert
            // gave category.ID its database value, and the same holds for the subcategory below.
            Adapter<CategoriesTableAdapter>().Update(categories);

            DatabaseDataSet.SubCategoriesDataTable subCategories = Database.Get_SubCategories();
            DatabaseDataSet.SubCategoriesRow subCategory = subCategories.NewSubCategoriesRow();
            subCategory.SubCategory = "Printers";
            subCategories.AddSubCategoriesRow(subCategory);
            Adapter<SubCategoriesTableAdapter>().Update(subCategories);
            subCategory.SubCategory = "Laser printers";
            Adapter<SubCategoriesTableAdapter>().Update(subCategories);

            Assert.Equal("Hardware and printers", new DatabaseController().Get_Categories().Single().Category);
            Assert.Equal("Laser printers", new DatabaseController().Get_SubCategories().Single().SubCategory);

            int issueId = New_Issue("guid-1", category.ID, subCategory.ID);
            DatabaseDataSet.NotesDataTable notes = new DatabaseDataSet.NotesDataTable();
            DatabaseDataSet.NotesRow note = New_Note(notes, "Toner", issueId, false);
            note.Category_Id = category.ID;
            note.SubCategory_Id = subCategory.ID;
            Adapter<NotesTableAdapter>().Update(notes);

            // Page_Settings' two deletes, each with its clean-up statements.
            CategoriesTableAdapter categoryAdapter = Adapter<CategoriesTableAdapter>();
            // Delete matches the ID together with the row's current column values, so it removes
            // exactly this category.
            Assert.Equal(1, categoryAdapter.Delete(category.ID, category.Category, category.IsActive));
            // After the delete, issues and notes still point at the removed ID; these two
            // statements reset them to -1.
            Execute(categoryAdapter, "Update Issues set Category_Id=-1 where Category_Id=?;", category.ID);
            Execute(categoryAdapter, "Update Notes set Category_Id=-1 where Category_Id=?;", category.ID);
            SubCategoriesTableAdapter subCategoryAdapter = Adapter<SubCategoriesTableAdapter>();
            // Delete also compares the name. The stored name is now "Laser printers", so passing
            // the old name "Printers" matches no row and returns 0; only the current name deletes
            // the row.
            Assert.Equal(0, subCategoryAdapter.Delete(subCategory.ID, "Printers"));
            Assert.Equal(1, subCategoryAdapter.Delete(subCategory.ID, subCategory.SubCategory));
            Execute(subCategoryAdapter, "Update Issues set SubCategory_Id=-1 where SubCategory_Id=?;", subCategory.ID);
            Execute(subCategoryAdapter, "Update Notes set SubCategory_Id=-1 where SubCategory_Id=?;", subCategory.ID);

            Assert.Empty(Database.Get_Categories());
            Assert.Empty(Database.Get_SubCategories());
            DatabaseDataSet.IssuesRow issue = Database.Get_Issue_From_Id(issueId);
            // Both IDs were reset from the deleted category and subcategory to -1.
            Assert.Equal((-1, -1), (issue.Category_Id, issue.SubCategory_Id));
            DatabaseDataSet.NotesRow savedNote = Database.Get_Notes().Single();
            Assert.Equal((-1, -1), (savedNote.Category_Id, savedNote.SubCategory_Id));
        }

        [Fact]
        public void Email_settings_are_saved_unset_until_tested_then_saved_again()
        {
            DatabaseDataSet.EmailSettingsDataTable settings = Adapter<EmailSettingsTableAdapter>().GetData();
            // A fresh database has no email settings row, so the page must add one rather than
            // edit one.
            Assert.Equal(0, settings.Count);
            DatabaseDataSet.EmailSettingsRow row = settings.NewEmailSettingsRow();
            settings.AddEmailSettingsRow(row);
            row.UserName = "team";
            row.Password = "secret";
            row.PortReceive = 995;
            row.ServerReceive = "pop.example.com";
            row.PortSend = 465;
            row.ServerSend = "smtp.example.com";
            row.UseSSL = true;
            row.EmailAddress = "team@example.com";
            Adapter<EmailSettingsTableAdapter>().Update(settings);

            DatabaseDataSet.EmailSettingsRow saved = Adapter<EmailSettingsTableAdapter>().GetData().Single();
            Assert.Equal(("team", "secret", 995, "pop.example.com", 465, "smtp.example.com", true, "team@example.com"),
                (saved.UserName, saved.Password, saved.PortReceive, saved.ServerReceive, saved.PortSend, saved.ServerSend, saved.UseSSL, saved.EmailAddress));
            // SettingsSet was never assigned on the new row and reads back false, so newly saved
            // settings count as untested.
            Assert.False(saved.SettingsSet);

            // The Test button sets the flag; Save writes the same row again.
            row.SettingsSet = true;
            // The row is unchanged after the first save, so setting the flag makes this Update an
            // edit of the same row; Single below proves that no second row was added.
            Adapter<EmailSettingsTableAdapter>().Update(settings);
            Assert.True(Adapter<EmailSettingsTableAdapter>().GetData().Single().SettingsSet);
        }

        [Fact]
        public void Emails_are_saved_listed_unread_then_read_and_found_with_their_attachments()
        {
            DateTime received = new DateTime(2026, 12, 1, 9, 30, 0);
            Email plain = new Email { Email_UId = "uid-1", Header = "Hello", Message = "Body", FromAddress = "a@example.com", CCAddress = "", DateReceived = received };
            Email withFile = new Email { Email_UId = "uid-2", Header = "Invoice", Message = "See file", FromAddress = "b@example.com", CCAddress = "c@example.com", DateReceived = received, HasAttachments = true };
            // Both emails go in through one call, which returns true when they are saved.
            Assert.True(Database.Save_New_Emails(new List<Email> { plain, withFile }));

            List<Email> unread = Database.Get_Unread_Emails();
            // Unread emails come back in the order they were saved.
            Assert.Equal(new[] { "Hello", "Invoice" }, unread.Select(e => e.Header));
            Email first = unread[0];
            Assert.Equal(("a@example.com", "Body", received, false), (first.FromAddress, first.Message, first.DateReceived, first.IsRead));

            first.IsRead = true;
            // Receives the email with IsRead already set to true. Afterwards it moves from the
            // unread list to the read list.
            Assert.True(Database.Change_Emails_To_Read(first));
            Assert.Equal("Invoice", Assert.Single(Database.Get_Unread_Emails()).Header);
            Assert.Equal("Hello", Assert.Single(Database.Get_Read_Emails()).Header);

            int id = Database.Get_Email_ID_From_UID("uid-2");
            // Looking up a UID that was never saved gives -1.
            Assert.Equal(-1, Database.Get_Email_ID_From_UID("uid-3"));
            // Takes the ID as a string and fills every field shown, including HasAttachments.
            Email found = Database.Get_Email_From_ID(id.ToString());
            Assert.Equal((id, "uid-2", "Invoice", "b@example.com", received, false, true),
                (found.Id, found.Email_UId, found.Header, found.FromAddress, found.DateReceived, found.IsRead, found.HasAttachments));

            // The attachment file name is prefixed with the email ID and an underscore, the same
            // form the download test reads back from the controller.
            Execute(new EmailsTableAdapter(), "insert into [EmailAttachments] ([Email_Id], [FileName]) values (?, ?);", id, id + "_invoice.pdf");
            Assert.Equal(id + "_invoice.pdf", Assert.Single(Database.Get_Email_Attachments(id).Tables[0].Rows.Cast<System.Data.DataRow>())["FileName"]);
        }

        [Fact]
        public void Statuses_are_seeded()
        {
            // A fresh database already holds these statuses, and they come back in this order.
            Assert.Equal(new[] { "Open", "In Progress", "Complete" }, Database.Get_Statuses().Select(s => s.Status));
        }
    }
}
