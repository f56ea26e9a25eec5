/*
 * Provides the page for adding a new student or editing a stored one, keyed by matrikelnummer. The
 * constructor wires the button and checkbox handlers and fills the comment presets from settings.
 * When the student exists, it preloads the fields from SQLiteDatabaseInterface, then switches
 * labels and controls between add and edit mode. Saving reads every field into a Student, keeps
 * times in UTC and hands it to AddStudent under the parsed number. Saving, cancelling and deleting
 * all end by calling caller.Close with this page.
 */
using Anwesenheitsprüfung.Controller;
using Anwesenheitsprüfung.Model;
using Anwesenheitsprüfung.Model.Settings_Files;
using Anwesenheitsprüfung.Windows;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Anwesenheitsprüfung.Pages {
    /// <summary>
    /// Interaction logic for AddEditStudentPage.xaml
    /// </summary>
    public partial class AddEditStudentPage : Page {
        /// <summary>
        /// Receives Close(this) when the page is finished, whether by saving, cancelling or
        /// deleting.
        /// </summary>
        private IAddEditStudentCaller caller;
        /// <summary>
        /// Number passed in at construction, where the default -1 means none was given. Deleting
        /// and the add/edit mode check use this value, not the textbox.
        /// </summary>
        private int matrikelnummer;

        public AddEditStudentPage(IAddEditStudentCaller caller, bool notSignedInWarning, int matrikelnummer = -1) {
            InitializeComponent();
            DataContext = MainWindow.Instance;

            this.caller = caller;
            this.matrikelnummer = matrikelnummer;

            //Preset-Commentaries
            string[] presetComments = Settings.Default.CommentsPreset.Split('\n');
            // Splitting only on '\n' leaves '\r' at the end of CRLF lines, which the trim removes,
            // so "A\r\nB" gives the items "A" and "B".
            foreach (string comment in presetComments) {
                comment_combobox.Items.Add(comment.Trim(new char[] { ' ', '\n', '\r' }));
            }

            save_btn.Click += (c, e) => {
                insertOrUpdateStudent();
            };
            cancel_btn.Click += (c, e) => caller.Close(this);
            // Deletes by the constructor's number; changeMode hides this button in add mode, so it
            // is only clickable while editing.
            delete_btn.Click += (c, e) => {
                SQLiteDatabaseInterface.Instance.DeleteStudent(matrikelnummer);
                caller.Close(this);
            };
            today_button.Click += (c, e) => scan_date_picker.Value = DateTime.Now;
            attendant_checkbox.Unchecked += (c, e) => {
                disableDateTimePicker();
            };
            // Checking attendance defaults the scan time to now; this also runs when the
            // constructor or changeMode sets IsChecked in code.
            attendant_checkbox.Checked += (c, e) => {
                scan_date_picker.IsEnabled = true;
                today_button.IsEnabled = true;
                scan_date_picker.Value = DateTime.Now;
            };

            //If the student existst, the info are preloaded
            if (SQLiteDatabaseInterface.Instance.StudentExists(matrikelnummer)) {
                Student student = SQLiteDatabaseInterface.Instance.GetStudent(matrikelnummer);

                matrikel_nummer_textbox.IsEnabled = false;
                matrikel_nummer_textbox.Text = matrikelnummer.ToString();
                lastname_combobox.Text = student.LastName;
                firstname_combobox.Text = student.FirstName;
                comment_combobox.Text = student.Comment;
                po_version_textbox.Text = student.PoVersion;
                signed_in_checkbox.IsChecked = student.SignedIn;
                // Setting this may fire the Checked handler, which sets the picker to now, so the
                // stored ScanDate has to be applied afterwards. For absent students the picker is
                // disabled explicitly, because Unchecked fires only on a change of state.
                attendant_checkbox.IsChecked = student.Attendant;
                // ScanDate is kept in UTC and shown in local time.
                if (student.Attendant)
                    scan_date_picker.Value = student.ScanDate.ToLocalTime();
                else
                    disableDateTimePicker();
            }

            // Also prefills the number for a new student when the caller supplied one, and the
            // textbox stays editable in that case.
            if (matrikelnummer > -1)
                matrikel_nummer_textbox.Text = matrikelnummer.ToString();

            showWarning(notSignedInWarning);
            // Runs last, so in add mode checking attendant_checkbox triggers the Checked handler
            // after all other setup is done.
            changeMode();
        }

        private void changeMode() {
            if (SQLiteDatabaseInterface.Instance.StudentExists(matrikelnummer)) {
                title_label.Content = "Studierenden bearbeiten";
                delete_btn.Opacity = 100;
            } else {
                title_label.Content = "Studierenden hinzufügen";
                // Hidden, not only transparent, so that no click reaches it in add mode.
                delete_btn.Visibility = Visibility.Hidden;
                attendant_checkbox.IsChecked = true;
            }
        }

        /// <summary>
        /// Removing the label from the panel, rather than hiding it, also frees the space it took
        /// in the layout.
        /// </summary>
        private void showWarning(bool show) {
            if (!show)
                stack_panel_with_warning.Children.Remove(warning_label);
        }

        private void disableDateTimePicker() {
            scan_date_picker.IsEnabled = false;
            today_button.IsEnabled = false;
            scan_date_picker.Value = null;
        }

        /// <summary>
        /// Saves through AddStudent for both new and existing students, using the number typed in
        /// the textbox. On an invalid number it shows a dialog and the page stays open.
        /// </summary>
        private void insertOrUpdateStudent() {
            //also check if matrikelnummer is valid
            string errormsg = "";
            int matrikel_num = -1;
            try {
                // A non-numeric or too large entry is caught here; the student is then not saved
                // and the dialog shows the message instead.
                matrikel_num = Convert.ToInt32(matrikel_nummer_textbox.Text);
            } catch (Exception e) when (e is FormatException || e is OverflowException) {
                errormsg = "Die eingegebene Matrikelnummer ist ungültig.";
            }

            Student student = new Student();
            student.LastName = lastname_combobox.Text;
            student.FirstName = firstname_combobox.Text;
            // An empty picker, as when attendance is unchecked, is stored as
            // DataGenerator.UnixTimeStampToDateTime(0); otherwise the local value is converted to
            // UTC.
            student.ScanDate = scan_date_picker.Value == null ? DataGenerator.UnixTimeStampToDateTime(0) : scan_date_picker.Value.Value.ToUniversalTime();
            student.Comment = comment_combobox.Text;
            student.PoVersion = po_version_textbox.Text;
            student.SignedIn = signed_in_checkbox.IsChecked.Value;
            student.Attendant = attendant_checkbox.IsChecked.Value;

            // The modification time is stored in UTC as well.
            student.DateModified = DateTime.Now.ToUniversalTime();

            if (String.IsNullOrWhiteSpace(errormsg)) {
                SQLiteDatabaseInterface.Instance.AddStudent(matrikel_num, student);
                caller.Close(this);
            } else {
                DialogWindow.Show(errormsg, DialogWindowMode.Ok);
            }
        }
    }
}
