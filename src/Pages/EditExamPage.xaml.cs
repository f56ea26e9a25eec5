/*
 * Lets the user edit the exam details held in the Exam.Default settings. The constructor copies
 * each setting into its field. Saving writes the fields back, calls Save and returns to the main
 * page. Cancelling returns without writing anything, so the settings keep their earlier values.
 */
using Anwesenheitsprüfung.Model.Settings_Files;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Anwesenheitsprüfung.Pages {
    /// <summary>
    /// Interaction logic for EditExamPage.xaml
    /// </summary>
    public partial class EditExamPage : Page {
        public EditExamPage() {
            InitializeComponent();
            DataContext = MainWindow.Instance;

            save_btn.Click += (c, e) => save_btnClicked();
            cancel_btn.Click += (c, e) => cancel_btnClicked();
            today_btn.Click += (c, e) => today_btnClicked();

            datum_textfield.SelectedDate = Exam.Default.Date;
            modulname_textfield.Text = Exam.Default.Modulname;
            modulnummer_textfield.Text = Exam.Default.Modulnummer;
            pruefer_textfield.Text = Exam.Default.Pruefer;
            semester_textfield.Text = Exam.Default.Semester;
            termin_textfield.Text = Exam.Default.Termin;
        }

        private void save_btnClicked() {
            // An empty date picker falls back to the current date and time rather than keeping the
            // earlier date.
            if (datum_textfield.SelectedDate.HasValue)
                Exam.Default.Date = datum_textfield.SelectedDate.Value;
            else
                Exam.Default.Date = DateTime.Now;

            Exam.Default.Modulname = modulname_textfield.Text;
            Exam.Default.Modulnummer = modulnummer_textfield.Text;
            Exam.Default.Pruefer = pruefer_textfield.Text;
            Exam.Default.Semester = semester_textfield.Text;
            Exam.Default.Termin = termin_textfield.Text;

            // The assignments above only change Exam.Default in memory; this call is what stores
            // them.
            Exam.Default.Save();

            MainWindow.Instance.BackToMainPage();
        }

        private void cancel_btnClicked() {
            MainWindow.Instance.BackToMainPage();

        }

        /// <summary>
        /// Only fills the picker; nothing is stored until save is pressed.
        /// </summary>
        private void today_btnClicked() {
            datum_textfield.SelectedDate = DateTime.Now;
        }
    }
}
