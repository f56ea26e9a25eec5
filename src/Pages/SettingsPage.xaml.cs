/*
 * Edits the application settings and the stored import formats on one page. The constructor fills
 * the text boxes from Settings.Default and the grid from the database. Saving writes both back and
 * returns to the main page, while cancelling returns without writing anything. The grid edits
 * NamedExcelFormat objects in DataGridValues, which readFromGUI turns back into database rows.
 */
using Anwesenheitsprüfung.Model;
using Anwesenheitsprüfung.Model.Settings_Files;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Anwesenheitsprüfung.Pages
{
    /// <summary>
    /// Interaktionslogik für SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : Page
    {

        /// <summary>
        /// A grid row pairing a format name with its column mapping. The parameterless constructor
        /// gives a new row a placeholder name and an empty format.
        /// </summary>
        public class NamedExcelFormat
        {
            public NamedExcelFormat()
            {
                Name = "Unbenanntes Format";
                ExcelFormat = new ExcelFormat();
            }
            public string Name { get; set; }
            public ExcelFormat ExcelFormat { get; set; }
        }

        public SettingsPage()
        {
            InitializeComponent();
            DataContext = MainWindow.Instance;
            folder_info_label.Content = "Prüfungenstabellen werden im gesamten Ordner gesucht.\nBerichte werden im Unterordner \"" + Constants.Default.DATA_FOLDER_REPORTS + "\" abgelegt.\n" +
                                        "Backups werden im Unterordner \"" + Constants.Default.DATA_FOLDER_BACKUP + "\" abgelegt.";
            // Created before writeToGUI fills it. As an ObservableCollection, it updates the grid
            // on Clear and Add.
            DataGridValues = new ObservableCollection<NamedExcelFormat>();

            dataGrid.DataContext = this;
            
            writeToGUI();
        }

        private void writeToGUI()
        {
            filename_textbox.Text = Settings.Default.FileNameExpression;
            folder_textbox.Text = Settings.Default.DataFolder;
            comments_textbox.Text = Settings.Default.CommentsPreset;

            // Clearing first keeps rows from doubling if the page is filled again.
            DataGridValues.Clear();
            foreach (var pair in SQLiteDatabaseInterface.Instance.AllExcelFormats)
            {
                NamedExcelFormat namedFormat = new NamedExcelFormat();
                namedFormat.Name = pair.Key;
                namedFormat.ExcelFormat = pair.Value;
                DataGridValues.Add(namedFormat);
            }
        }

        private void readFromGUI()
        {
            // Only the file name expression is trimmed; the folder and comments are stored as
            // typed.
            Settings.Default.FileNameExpression = filename_textbox.Text.Trim();
            Console.WriteLine("[SettingsPage] " + filename_textbox.Text.Trim());
            Settings.Default.DataFolder = folder_textbox.Text;
            Settings.Default.CommentsPreset = comments_textbox.Text;
            // Settings are saved before the formats are rewritten, so a failing database write
            // still leaves the new settings saved.
            Settings.Default.Save();

            // Formats are replaced wholesale: every stored format is deleted and the grid rows are
            // inserted again in grid order. Of two rows with the same name, the table's "On
            // Conflict Replace" keeps the later one.
            SQLiteDatabaseInterface.Instance.DeleteAllExcelFormats();
            for (int i = 0; i < DataGridValues.Count; i++)
            {
                string name = DataGridValues[i].Name;
                ExcelFormat format = DataGridValues[i].ExcelFormat;
                SQLiteDatabaseInterface.Instance.AddExcelFormat(name, format);
            }
        }

        public ObservableCollection<NamedExcelFormat> DataGridValues { get; }

        private void save_btn_Click(object sender, RoutedEventArgs e)
        {
            readFromGUI();
            MainWindow.Instance.BackToMainPage();
        }

        private void cancel_btn_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.BackToMainPage();
        }

        private void pick_folder_button_Click(object sender, RoutedEventArgs e)
        {
            // The using block disposes the WinForms dialog. A chosen folder reaches the settings
            // only when Save is clicked.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.ShowNewFolderButton = true;
                dialog.Description = "Speicherort der PDF Auswertungen wählen:";

                System.Windows.Forms.DialogResult result = dialog.ShowDialog();

                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    folder_textbox.Text = dialog.SelectedPath;
                }
            }
        }
    }
}
