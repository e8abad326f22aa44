/*
 * Lists issues and notes from the app controller's database and lets the user narrow them by
 * category, subcategory or status, then opens the chosen issue or note on its own page.
 * Initialize_View loads the tables once into sorted lists that every filter reads, and
 * Calculate_Status_Totals labels each status with its issue count. The category and subcategory
 * combo boxes only record IDs, and the View button applies them; picking a status applies at once
 * and clears the other filters. In the three selection fields, -1 means no filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ReminderInbox.Classes;


namespace ReminderInbox.Pages
{
    /// <summary>
    /// Interaction logic for Page_IssuesList.xaml
    /// </summary>
    public partial class Page_IssuesList : Page
    {

        /// <summary>
        /// Filters run on these in-memory lists, while the tables themselves are handed to the
        /// issue and note pages.
        /// </summary>
        private List<DatabaseDataSet.IssuesRow> IssuesList;
        private List<DatabaseDataSet.NotesRow> NotesList;
        private List<DatabaseDataSet.NotesRow> ActiveNotes;
        private DatabaseDataSet.IssuesDataTable IssueTable;
        private DatabaseDataSet.NotesDataTable NoteTable;

        private List<DatabaseDataSet.NotesRow> MyNotesList; 
        

        /// <summary>
        /// -1 means no category is chosen; the subcategory and status fields below use -1 the same
        /// way.
        /// </summary>
        private int selectedcategory = -1; 

        
       



        private int selected_SubCategory = -1;

        private int selectedStatus = -1; 

        public Page_IssuesList()
        {
            InitializeComponent();
            Initialize_View();

            // Initialize_View has already selected the first status, and that handler empties the
            // notes grid. The notes grid is therefore filled here, afterwards, and only when at
            // least one pending reminder exists.
            if (ActiveNotes != null && ActiveNotes.Count > 0)
            {
                DataGrid_Notes.ItemsSource = ActiveNotes; 
            }


           
        }


        public void Initialize_View()
        {




           Resources.Add("MyConverter", new PriortyValueConverter());
           Binding priorityColumnBinding = new Binding();
           priorityColumnBinding.Converter = new PriortyValueConverter();
           priorityColumnBinding.Path = new PropertyPath("Priority");
           // OneTime reads Priority through the converter once, when each row is bound, so later
           // changes to a row's priority do not update the cell.
           priorityColumnBinding.Mode = BindingMode.OneTime; 
           Column_Priority.Binding = priorityColumnBinding; 

           // Only active categories are offered, while every subcategory is listed.
           var Categories = MainWindow.Get_App_Controller().Database.Get_Categories().ToList().Where(c => c.IsActive);
           var SubCategories = MainWindow.Get_App_Controller().Database.Get_SubCategories().ToList();


            combobox_Categories.ItemsSource = Categories;
            combobox_Categories.DisplayMemberPath = "Category";

            combobox_View_SubCategories.ItemsSource = SubCategories;
            combobox_View_SubCategories.DisplayMemberPath = "SubCategory";


            IssueTable = MainWindow.Get_App_Controller().Database.Get_Issues();
            // Sorted by priority ascending, and newest first within a priority.
            IssuesList = IssueTable.OrderBy(c => c.Priority).ThenByDescending(c => c.DateCreated).ToList();

            NoteTable = MainWindow.Get_App_Controller().Database.Get_Notes();
            NotesList = NoteTable.OrderByDescending(c => c.DateCreated).ToList();

            // Notes whose assigned user ID equals the logged-in user's ID, used by the My Notes
            // checkbox.
            MyNotesList = NotesList.Where(c => c.Assigned_User_Id == MainWindow.Get_App_Controller().User.ID).ToList(); 
            
            // This must run after IssuesList is filled, because it counts issues per status from
            // that list. It then resets IssuesList to the table's own order.
            Calculate_Status_Totals();

            // Incomplete notes that carry a reminder date.
            ActiveNotes = NotesList.Where(c => (c.IsComplete == false) && (string.IsNullOrEmpty(c.ReminderDate) == false)).ToList();

            // Issues with Phase_Id 0, sorted again by priority and then oldest first, because
            // IssuesList is now in table order.
            DataGrid_Issues.ItemsSource = IssuesList.Where(c => c.Phase_Id == 0).OrderBy(c => c.Priority).ThenBy(c => c.DateCreated).ToList();

             
 

            // Setting the index raises ListBox_Status_SelectionChanged, which replaces the issues
            // grid with the first status's issues.
            ListBox_Status.SelectedIndex = 0;


      
        }



        public void Calculate_Status_Totals()
        {

                ListBox_Status.ItemsSource = null;     

                var StatusList = MainWindow.Get_App_Controller().Database.Get_Statuses().ToList();

                foreach (var item in StatusList)
                {

                    // An issue counts toward a status when its Phase_Id equals the status ID.
                    // Statuses with no issues keep their plain text, and Complete never gets a
                    // count.
                    int statuscount = IssuesList.Where(c => c.Phase_Id == item.ID).Count();

                    if (statuscount > 0 && item.Status != "Complete")
                    {
                        // The count is added to the Status text of rows that Get_Statuses has just
                        // read, so each call shows one count, for example "Open (3)".
                        item.Status = (item.Status + " (" + statuscount.ToString()) + ")";
                    }
                    else if (statuscount > 0 && item.Status == "Complete")
                    {
                        item.Status = item.Status; 
                    }
                }

            IssuesList = IssueTable.ToList();

                ListBox_Status.ItemsSource = StatusList;
                ListBox_Status.DisplayMemberPath = "Status";  
        }





   


        private void button_View_Click(object sender, RoutedEventArgs e)
        {
                DataGrid_Issues.ItemsSource = null;
                DataGrid_Notes.ItemsSource = null; 
                
            

                // Clearing the status selection raises ListBox_Status_SelectionChanged, which does
                // nothing for index -1.
                ListBox_Status.SelectedIndex = -1;
                selectedStatus = -1; 


                // With neither a category nor a subcategory chosen, no branch runs and both grids
                // stay empty.
                if (selectedcategory != -1 && selected_SubCategory == -1)
                {
                    DataGrid_Issues.ItemsSource = IssuesList.Where(c => c.Category_Id == selectedcategory);
                    DataGrid_Notes.ItemsSource = NotesList.Where(c => c.Category_Id == selectedcategory); 
                }
                else if (selectedcategory == -1 && selected_SubCategory != -1)
                {
                    DataGrid_Issues.ItemsSource = IssuesList.Where(c => c.SubCategory_Id == selected_SubCategory);
                    DataGrid_Notes.ItemsSource = NotesList.Where(c => c.SubCategory_Id == selected_SubCategory); 
                }
                else if (selectedcategory != -1 && selected_SubCategory != -1)
                {
                    DataGrid_Issues.ItemsSource = IssuesList.Where(c => c.Category_Id == selectedcategory && c.SubCategory_Id == selected_SubCategory);
                    DataGrid_Notes.ItemsSource = NotesList.Where(c => c.Category_Id == selectedcategory && c.SubCategory_Id == selected_SubCategory); 
                }
        }

        private void combobox_Categories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_Categories.SelectedIndex != -1)
            {
                // Only the ID is stored here; the grids change when View is clicked.
                selectedcategory = ((DatabaseDataSet.CategoriesRow)combobox_Categories.SelectedItem).ID;
            }
            else
            {
                selectedcategory = -1; 
            }
        }

        private void combobox_View_SubCategories_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (combobox_View_SubCategories.SelectedIndex != -1)
            {
                selected_SubCategory = ((DatabaseDataSet.SubCategoriesRow)combobox_View_SubCategories.SelectedItem).ID;
            }
            else
            {
                selected_SubCategory = -1;
            }
        }

       

        private void ListBox_Status_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ListBox_Status.SelectedIndex != -1)
            {
                DataGrid_Issues.ItemsSource = null;
                DataGrid_Notes.ItemsSource = null; 


                // Resetting the combo boxes raises their own handlers, which set these fields to
                // -1 again.
                selected_SubCategory = -1;
                selectedcategory = -1;
                combobox_Categories.SelectedIndex = -1;
                combobox_View_SubCategories.SelectedIndex = -1;


                 selectedStatus = ((DatabaseDataSet.StatusRow)ListBox_Status.SelectedItem).ID;
                 // Only issues are filtered by status; the notes grid stays empty.
                 DataGrid_Issues.ItemsSource = IssuesList.Where(c => c.Phase_Id == selectedStatus);
            }
        }


        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            DataGrid_Issues.ItemsSource = null;
            DataGrid_Notes.ItemsSource = null; 
            
            selected_SubCategory = -1;
            selectedcategory = -1;
            selectedStatus = -1;

            // Both grids stay empty until a status is picked or View is clicked.
            ListBox_Status.SelectedIndex = -1;
            combobox_Categories.SelectedIndex = -1;
            combobox_View_SubCategories.SelectedIndex = -1; 




        }

        private void DataGrid_Issues_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            if (DataGrid_Issues.SelectedIndex != -1)
            {
                
                    // The issue page receives this page and the same IssueTable and NoteTable the
                    // lists were built from. Status totals are recomputed straight after
                    // navigating.
                    MainWindow.Get_Main_Frame().Content = new Pages.Page_Issue(this, DataGrid_Issues.SelectedItem,true, IssueTable, NoteTable);
                    Calculate_Status_Totals(); 
                
                

            }



        }

        private void DataGrid_Notes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataGrid_Notes.SelectedIndex != -1)
            {
                // The note page also receives the notes grid itself, along with the shared
                // NoteTable.
                MainWindow.Get_Main_Frame().Content = new ReminderInbox.Pages.Page_Note(this, (DatabaseDataSet.NotesRow)DataGrid_Notes.SelectedItem, NoteTable, DataGrid_Notes);
            }
         

        }

        private void DataGrid_Notes_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            
        
                // Any exception, such as a DataContext that is not a NotesRow, is added to the
                // Diagnostic log. The text returned by Diagnostic.GetLog is then shown in a
                // message box.
                try
                {
                    var RowObject = (DatabaseDataSet.NotesRow)e.Row.DataContext;

                    // ReminderDate is stored as a string, so a value that DateTime.TryParse cannot
                    // read leaves the row as it is; a past date on an incomplete note turns the row
                    // LightSalmon.
                    if (RowObject.IsComplete == false && string.IsNullOrEmpty(RowObject.ReminderDate) == false && DateTime.TryParse(RowObject.ReminderDate, out DateTime ReminderDate) && ReminderDate < DateTime.Now)
                    {
                        e.Row.Background = System.Windows.Media.Brushes.LightSalmon;
                    }


                }
                catch (Exception ex)
                {
                    Diagnostic.AddLog(ex.Message);
                    MessageBox.Show(Diagnostic.GetLog());  
                }


            
        }

        private void Checkbox_MyNotes_Checked(object sender, RoutedEventArgs e)
        {
            // The user's own notes are shown only when the box is checked and at least one exists;
            // otherwise every note is shown, newest first.
            if (Checkbox_MyNotes.IsChecked.Value && MyNotesList.Count > 0)
            {
                DataGrid_Notes.ItemsSource = MyNotesList;
            }
            else
            {
                DataGrid_Notes.ItemsSource = NotesList; 
            }
                
        }




      
    }
}
