/*
 * Shows the students from the SQLite database interface in a list, filtered by the search box
 * against first name, last name and key, and lets the user add, edit, delete or mark the selected
 * student as attendant. Every change reloads the rows through fill, which queries on a background
 * thread and adds each row on the GUI thread, with fillCount making sure that only the newest load
 * fills the list. The page is its own IAddEditStudentCaller, so the add/edit page comes back
 * through Close, which returns here and reloads. On each Loaded event the sort column and
 * direction saved in the settings are applied.
 */
using Anwesenheitsprüfung.Concurrency;
using Anwesenheitsprüfung.Controller;
using Anwesenheitsprüfung.Model;
using Anwesenheitsprüfung.Model.Settings_Files;
using Anwesenheitsprüfung.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Wpf.Util;

namespace Anwesenheitsprüfung.Pages
{
    /// <summary>
    /// Interaction logic for EditStudentListPage.xaml
    /// </summary>
    public partial class EditStudentListPage : Page, IAddEditStudentCaller
    {
        /// <summary>
        /// Read-only row for the list view that pairs a student with its key; the attendance,
        /// sign-in and scan-date columns are formatted by DataGenerator each time they are read.
        /// </summary>
        public class StudentForList
        {
            Student student;
            int matrikelnummer;

            public StudentForList(int m, Student s)
            {
                matrikelnummer = m;
                student = s;
            }

            public int Matrikelnummer { get { return matrikelnummer; } }
            public String FirstName { get { return student.FirstName; } }
            public String LastName { get { return student.LastName; } }
            public String Attendant { get { return DataGenerator.OutputAnwesendFromStudent(student); } }
            public String SignedIn { get { return DataGenerator.OutputAngemeldetFromStudent(student); } }
            public String Comment { get { return student.Comment; } }
            public String POVersion { get { return student.PoVersion; } }
            public String ScanDate { get { return DataGenerator.OutputScanzeitpunktFromStudent(student); } }
        }

        public EditStudentListPage()
        {
            InitializeComponent();
            DataContext = MainWindow.Instance;

            search_reset_btn.Visibility = Visibility.Hidden;

            back_btn.Click += (c, e) =>
            {
                MainWindow.Instance.BackToMainPage();
            };

            add_btn.Click += (c, e) =>
            {
                AddEditStudentPage page = new AddEditStudentPage(this, false, -1);
                MainWindow.Instance.Navigate(page);
            };

            delete_btn.Click += (c, e) =>
            {
                // The student is deleted only on Yes; No and Cancel leave the list unchanged.
                DialogWindow.Show("Soll der Student unwiderruflich aus der Liste entfernt werden?", DialogWindowMode.YesNoCancel, delegate (DialogWindowResult result)
                {
                    if (result.Equals(DialogWindowResult.Yes))
                    {
                        SQLiteDatabaseInterface.Instance.DeleteStudent((listView.SelectedItem as StudentForList).Matrikelnummer);
                        fill();
                    }
                });
            };

            attendent_btn.Click += (c, e) =>
            {
                // The index is saved because fill() clears the list, which drops the selection;
                // fill() selects it again once the rows are in.
                int selectedIndex = listView.SelectedIndex;
                SQLiteDatabaseInterface.Instance.MarkStudentAsAttendent((listView.SelectedItem as StudentForList).Matrikelnummer);
                fill(selectedIndex);
            };

            edit_btn.Click += (c, e) =>
            {
                editSelected();
            };

            listView.MouseDoubleClick += delegate (object sender, MouseButtonEventArgs e)
            {
                editSelected();
            };

            listView.SelectionChanged += (c, e) =>
            {
                updateSelectionStatus();
            };

            this.Loaded += (c, e) =>
            {
                sortList();
            };

            // First load, with no row selected.
            fill();
        }

        private void editSelected()
        {
            if (listView.SelectedItem != null)
            {
                AddEditStudentPage page = new AddEditStudentPage(this, false, (listView.SelectedItem as StudentForList).Matrikelnummer);
                MainWindow.Instance.Navigate(page);
            }
        }

        /// <summary>
        /// Counts the loads, so that the rows of a load that a newer one has replaced are dropped.
        /// </summary>
        private int fillCount;

        /// <summary>
        /// Clears the list, then loads the matching students off the GUI thread and adds them as
        /// rows; selectedIndex is applied after the last row, where -1 leaves nothing selected.
        /// </summary>
        private void fill(int selectedIndex = -1)
        {
            MainWindow.Instance.SetLoading(true, "Lade Studenten...");

            listView.Items.Clear();
            // The number is taken after the increment, so the current load always equals fillCount
            // until a newer fill starts.
            int fillNumber = ++fillCount;

            // The term is read here on the GUI thread, because WPF controls may only be touched
            // from their own thread. An empty term matches every student, since Contains("") is
            // true.
            string searchTerm = search_textbox.Text.Trim().ToLower();

            ConcurrencyHelper.RunInBackground(delegate ()
            {
                SortedDictionary<int, Student> allStudents = SQLiteDatabaseInterface.Instance.AllStudents;
                // A term such as "12" keeps a student whose key is 41235 as well as one whose name
                // contains "12"; names are compared in lower case, so case does not matter.
                IEnumerable<KeyValuePair<int, Student>> query = allStudents.Where(s => (s.Value.FirstName.ToLower().Contains(searchTerm) || s.Value.LastName.ToLower().Contains(searchTerm) || s.Key.ToString().Contains(searchTerm)));

                List<KeyValuePair<int, Student>> list = query.ToList<KeyValuePair<int, Student>>();
                list.ForEach(delegate (KeyValuePair<int, Student> w)
                {
                    // Each row is queued to the GUI on its own. If the user types again during a
                    // load, fill 1 is still queuing rows while fillCount is already 2, so the rows
                    // of fill 1 are dropped and only those of fill 2 appear.
                    ConcurrencyHelper.RunInGUI(delegate ()
                    {
                        if (fillNumber == fillCount) listView.Items.Add(new StudentForList(w.Key, w.Value));
                    });
                });

                ConcurrencyHelper.RunInGUI(delegate ()
                {
                    // The selection is restored only for the newest load, because an index from an
                    // older load may not point to the same row.
                    if (fillNumber == fillCount) listView.SelectedIndex = selectedIndex;
                    updateSelectionStatus();
                    MainWindow.Instance.SetLoading(false, "<loading>");
                });
            });
        }

        /// <summary>
        /// The three buttons are enabled only while a row is selected, which keeps the casts of
        /// SelectedItem in the delete and attendant handlers from getting null.
        /// </summary>
        private void updateSelectionStatus()
        {
            delete_btn.IsEnabled = listView.SelectedIndex > -1;
            edit_btn.IsEnabled = listView.SelectedIndex > -1;
            attendent_btn.IsEnabled = listView.SelectedIndex > -1;
        }

        /// <summary>
        /// Called by the add/edit page when it is finished; navigates back and reloads, so new or
        /// changed students show up.
        /// </summary>
        public void Close(AddEditStudentPage sender)
        {
            MainWindow.Instance.Navigate(this);
            fill();
        }

        /// <summary>
        /// Every change of the text starts a new load; the reset button is shown only while the box
        /// holds more than whitespace.
        /// </summary>
        private void search_textbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            fill();
            if (String.IsNullOrWhiteSpace(search_textbox.Text))
                search_reset_btn.Visibility = Visibility.Hidden;
            else
                search_reset_btn.Visibility = Visibility.Visible;
        }

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the text raises TextChanged, which reloads the full list and hides the
            // reset button.
            search_textbox.Text = "";
        }

        private void sortList()
        {
            try
            {
                var headerName = Settings.Default.SortedHeaderName;
                // Looks for the header whose Content equals the saved name; First throws if none
                // matches, and the catch below then leaves the list unsorted.
                var header = GridViewSort.GetColumnHeader(listView).Where(x => (string)x.Content == headerName).First();
                GridViewSort.ApplySort(listView.Items, GridViewSort.GetPropertyName(header.Column), listView, header);
                Boolean direction = Settings.Default.SortedHeaderDirection;
                // ApplySort is called a second time on the same column only when the saved
                // direction flag is true, so the flag decides whether the sort is applied once or
                // twice.
                if (direction) GridViewSort.ApplySort(listView.Items, GridViewSort.GetPropertyName(header.Column), listView, header);
            }
            catch (Exception) { Console.WriteLine("SORTING NOT POSSIBLE"); }
        }
    }
}
