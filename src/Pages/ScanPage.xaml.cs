/*
 * Takes scanned barcodes or typed matrikelnummern from one text box and records attendance through
 * the shared SQLiteDatabaseInterface. Input is judged by length only: the box turns green or red
 * as the text changes, and Enter, Return or Tab submits it. A known number is marked attendant,
 * with a warning if it already was. An unknown number opens AddEditStudentPage, which later calls
 * Close to return here. After every submit and every return, the chart counts and the last-student
 * panel are read again from the database.
 */
using Anwesenheitsprüfung.Controller;
using Anwesenheitsprüfung.Model;
using Anwesenheitsprüfung.Model.Settings_Files;
using Anwesenheitsprüfung.Windows;
using LiveCharts;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Anwesenheitsprüfung.Pages
{
    public partial class ScanPage : Page, IAddEditStudentCaller
    {

        #region Constant definitions:

        /// <summary>
        /// A barcode has 12 or 11 characters and a plain matrikelnummer 7 or 6. The first
        /// PRE_DIGIT_LENGTH characters of a barcode are dropped.
        /// </summary>
        public const int BARCODE_LENGTH = 12;
        public const int MATRIKEL_NUMMER_LENGTH = 7;
        public const int PRE_DIGIT_LENGTH = 5;

        #endregion

        public Func<ChartPoint, string> PointLabel { get; set; }
        /// <summary>
        /// Tab counts as a submit key alongside Enter and Return.
        /// </summary>
        private Key[] ENTER_KEYS = new Key[] { Key.Enter, Key.Return, Key.Tab };

        public ScanPage()
        {
            InitializeComponent();
            DataContext = MainWindow.Instance;

            // chart:
            PointLabel = chartPoint => string.Format("{0} ({1:P})", chartPoint.Y, chartPoint.Participation);
            // The rest of the page binds to MainWindow.Instance, but the chart binds to the page
            // so it can reach PointLabel. For example, Y 30 at participation 0.25 labels as 30
            // with 25 % in the current culture's percent format.
            Chart.DataContext = this;
            
             enter_button.Click += (c, e) => { enterScan(); };
             end_scan_button.Click += (c, e) => { MainWindow.Instance.BackToMainPage(); };
             edit_values_button.Click += (c, e) => { editValues(); };
            matrikel_nr_textbox.Focus();
             matrikel_nr_textbox.KeyDown += EnterDown;
            matrikel_nr_textbox.TextChanged += TextChanged;
            KeyDown += KeyDownHandler;
            UpdateGUIFields();
        }

        private void NumberValidationTextBox(object sender, KeyEventArgs e)
        {
            // Lets through digit keys, Backspace and the submit keys, and swallows every other
            // key.
            e.Handled = !isNumeric(e.Key) && e.Key != Key.Back && !ENTER_KEYS.Contains(e.Key);
        }

        /// <summary>
        /// With a modifier such as Shift held, a digit key types a symbol, so it doesn't count.
        /// </summary>
        private static bool isNumeric(Key k)
        {
            return Keyboard.Modifiers == ModifierKeys.None && ((k >= Key.D0 && k <= Key.D9) || (k >= Key.NumPad0 && k <= Key.NumPad9));
        }

        public void KeyDownHandler(object sender, KeyEventArgs e)
        {
            // Typing while another control has focus sends focus back to the box. Keys other than
            // unmodified digits are marked handled here.
            if (!matrikel_nr_textbox.IsFocused) {
                e.Handled = !isNumeric(e.Key);// all numeric should be written into text box:
                FocusTextBox(); // and send to TextBox
            }
        }

        public void FocusTextBox()
        {
            matrikel_nr_textbox.Focus();
        }

        private void EnterDown(object sender, KeyEventArgs e)
        {
            if (ENTER_KEYS.Contains(e.Key))
            {
                enterScan();
                e.Handled = true;
            }
        }

        private void TextChanged(object sender, EventArgs e)
        {
            // The colour follows the length check only, so text of a valid length that contains
            // non-digits still shows green.
            if (checkInputFormat(Input))
            {
                matrikel_nr_textbox.Foreground = new SolidColorBrush(DataGenerator.ConvertColor(Constants.Default.CYDAVIK_GREEN));
               
            }
            else
            {
                matrikel_nr_textbox.Foreground = new SolidColorBrush(DataGenerator.ConvertColor(Constants.Default.CYDAVIK_RED));
            }
        }

        private void enterScan()
        {
            if (checkInputFormat(Input))
            {
                // Known students are marked attendant; an unknown number opens the add page
                // instead.
                int matrikelnummer = getMatrikelnummerWithInput(Input);
                Student studentWithMatrikelnummer = SQLiteDatabaseInterface.Instance.GetStudent(matrikelnummer);
                if (studentWithMatrikelnummer != null)
                {
                    if (SQLiteDatabaseInterface.Instance.StudentIsAttendant(matrikelnummer))
                    {
                        // The warning does not stop the update below, so a repeat scan sets a new
                        // scan time and modified time.
                        DialogWindow.Show("Achtung: Der Student " + matrikelnummer + " (" + DataGenerator.FullNameFromStudent(studentWithMatrikelnummer) + ") wurde bereits als anwesend makiert.", DialogWindowMode.Ok);
                    }
                    SQLiteDatabaseInterface.Instance.MarkStudentAsAttendent(matrikelnummer);
                }
                else
                {
                    AddEditStudentPage addPage = new AddEditStudentPage(this, true, matrikelnummer);
                    MainWindow.Instance.Navigate(addPage);
                }
            }
            else
            {
                DialogWindow.Show("Der Scan hat nicht das erforderliche Format: " + Input, DialogWindowMode.Ok);
            }
            // Runs after every branch, including after navigating to the add page. Clearing the
            // box fires TextChanged, which turns the empty box red.
            Input = "";
            FocusTextBox();
            UpdateGUIFields();
        }

        private int getMatrikelnummerWithInput(string input)
        {
            if (hasPreeDigits(input))
            {
                // For example, the 12 characters "000001234567" leave "1234567", and the 11
                // characters "00000123456" leave "123456". Input of 7 or 6 characters is kept
                // whole.
                input = input.Substring(PRE_DIGIT_LENGTH);
            }
            input.TrimStart('0');
            // Convert.ToInt32 accepts leading zeros, so "0012345" gives 12345; non-digit text
            // throws FormatException.
            return Convert.ToInt32(input);
        }

        private static bool hasPreeDigits(string input)
        {
            return (input.Length == BARCODE_LENGTH || input.Length == BARCODE_LENGTH - 1);
        }

        private static bool checkInputFormat(string input)
        {
            // Accepts lengths 12, 11, 7 and 6; the characters themselves are not checked here.
            return (input.Length == BARCODE_LENGTH || input.Length == BARCODE_LENGTH - 1 || input.Length == MATRIKEL_NUMMER_LENGTH) || input.Length == MATRIKEL_NUMMER_LENGTH - 1;
        }

        private void editValues()
        {
            // Opens whichever student was modified last. The button is enabled only when
            // updateLastStudentField found that student attendant.
            AddEditStudentPage edit_page = new AddEditStudentPage(this, false, SQLiteDatabaseInterface.Instance.LatestStudent);
            MainWindow.Instance.Navigate(edit_page);
        }

        public void AddStudentManuel(int matrikelnummer)
        {
            AddEditStudentPage edit_page = new AddEditStudentPage(this, true, matrikelnummer);
            MainWindow.Instance.Navigate(edit_page);
        }


        public void Close(AddEditStudentPage sender)
        {
            // AddEditStudentPage calls this when it finishes, and the refresh shows any student it
            // added or changed.
            MainWindow.Instance.Navigate(this);
            UpdateGUIFields();
        }

        public string Input
        {
            get
            {
                return matrikel_nr_textbox.Text;
            }
            set
            {
                matrikel_nr_textbox.Text = value;
            }
        }

        public void UpdateGUIFields()
        {
            updateExamStatisticsField();
            updateLastStudentField();
        }

        private void updateExamStatisticsField()
        {
            int attendant_student_count = SQLiteDatabaseInterface.Instance.AttendantStudentCount;
            int not_signedin_student_count = SQLiteDatabaseInterface.Instance.NotSignedInStudentCount;
            // Derived from the total rather than queried: for example, 40 students with 25
            // attendant show 15 not attendant.
            int not_attendant_student_count = SQLiteDatabaseInterface.Instance.TotalStudentCount - attendant_student_count;
            // Each series gets a new one-value collection on every refresh.
            Anwes.Values = new ChartValues<LiveCharts.Defaults.ObservableValue> { new LiveCharts.Defaults.ObservableValue(attendant_student_count) };
            NAnwes.Values = new ChartValues<LiveCharts.Defaults.ObservableValue> { new LiveCharts.Defaults.ObservableValue(not_attendant_student_count) };
            NAngem.Values = new ChartValues<LiveCharts.Defaults.ObservableValue> { new LiveCharts.Defaults.ObservableValue(not_signedin_student_count) };
        }

        private void updateLastStudentField()
        {
            int last_matrikelnummer = SQLiteDatabaseInterface.Instance.LatestStudent;
            Student student = SQLiteDatabaseInterface.Instance.GetStudent(last_matrikelnummer);
            
            try
            {
                student = SQLiteDatabaseInterface.Instance.GetStudent(last_matrikelnummer);
                // With no students, LatestStudent is -1, GetStudent returns null and this check
                // throws. The empty catch leaves student null, so every field below shows "-".
                if (!student.Attendant)
                {
                    student = null;
                }
            }
            catch
            {
                // silent
            }
            matrikel_nr_value.Content = student == null ? "-" : last_matrikelnummer.ToString();
            name_value.Content = student == null ? "-" : DataGenerator.FullNameFromStudent(student);
            if (student == null || !student.Attendant) {
                scan_date_value.Content = "-";
            } else {
                scan_date_value.Content = DataGenerator.OutputScanzeitpunktFromStudent(student);
            }
            comment_value.Content = (student != null && !string.IsNullOrWhiteSpace(student.Comment)) ? student.Comment : "-";
            po_version_value.Content = (student != null && !string.IsNullOrWhiteSpace(student.PoVersion)) ? student.PoVersion : "-";

            // Editing is offered only while a student is shown.
            edit_values_button.IsEnabled = student != null;
        }
    }
}
