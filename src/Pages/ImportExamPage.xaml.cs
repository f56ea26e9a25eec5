/*
 * Lists the exam spreadsheets in the configured data folder and imports the selected one into the
 * student database. Load scans the folder on a background thread and posts each matching file to
 * the list view through the GUI thread. A double click or the import button runs startImport,
 * which may ask for confirmation, clears the current exam and students, and runs the Excel import
 * in the background. Each outcome or exception type is mapped to its own dialog back on the GUI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;

using System.IO;
using System.Data.OleDb;

using Anwesenheitsprüfung.Concurrency;
using Anwesenheitsprüfung.Controller;
using Anwesenheitsprüfung.Model;
using Anwesenheitsprüfung.Model.Settings_Files;
using Anwesenheitsprüfung.Windows;

namespace Anwesenheitsprüfung.Pages
{
	public partial class ImportExamPage : Page
	{
		/// <summary>
		/// Compared exactly against Path.GetExtension, so ".XLS" or ".xlsx" files are not listed.
		/// </summary>
		private const string FILE_TYPE_FILTER = ".xls";

		public ImportExamPage()
		{
			InitializeComponent();
			// Binds the page's XAML to the main window, which is shared by all pages.
			this.DataContext = MainWindow.Instance;


			// Runs once so the import button starts disabled while nothing is selected.
			updateSelectionStatus();

			listView.SelectionChanged += delegate { updateSelectionStatus(); };

			listView.MouseDoubleClick += delegate {
				// A double click on empty space leaves SelectedIndex at -1, so no import starts
				// without a selected row.
				if(listView.SelectedIndex > -1)
					startImport();
			};

			info_label.Content = Settings.Default.DataFolder;

			// The combo box holds the keys of the stored formats; startImport later looks the
			// format up again by the displayed text.
			formatComboBox.Items.Clear();
			foreach(KeyValuePair<string, Anwesenheitsprüfung.Model.ExcelFormat> entry in SQLiteDatabaseInterface.Instance.AllExcelFormats)
			{
				formatComboBox.Items.Add(entry.Key);
			}

			formatComboBox.SelectedIndex = 0;

		}

		/// <summary>
		/// Must be called after the page is created; MainPage calls it right after navigating here.
		/// It clears earlier results and shows the loading overlay until the background scan ends.
		/// </summary>
		public void Load()
		{
			listView.Items.Clear();
			MainWindow.Instance.SetLoading(true, "Suche nach Exceldateien...");
			Console.WriteLine("[ImportExamPage] searching FS recursively");

			string path = Settings.Default.DataFolder;

			ConcurrencyHelper.RunInBackground(delegate {

				try {
					// A missing data folder is created, so a fresh setup shows an empty list
					// instead of an error.
					if(!Directory.Exists(path))
						Directory.CreateDirectory(path);

					List<String> list = new List<string>(Directory.GetFiles(path, "*", SearchOption.AllDirectories));
					// The list is reversed because each item is inserted at index 0 below. For
					// GetFiles returning a, b, c the inserts go c, b, a, and the view ends up as
					// a, b, c again.
					list.Reverse();

					foreach(string eachFilePath in list) {

						Console.WriteLine("[ImportExamPage] file: " + eachFilePath);

						// Only the name of the file's own folder is kept, not the full folder
						// path, for display.
						string parent = Directory.GetParent(eachFilePath).Name;

						string fileName = System.IO.Path.GetFileNameWithoutExtension(eachFilePath);
						string fileType = System.IO.Path.GetExtension(eachFilePath);
						if(fileType != FILE_TYPE_FILTER)
							continue; //filter

						// Files whose name starts with "backup_" are skipped so they are not
						// offered for import.
						if(fileName.StartsWith("backup_"))
							continue; //filter

						ImportExamPageSearchResult item = new ImportExamPageSearchResult(parent, fileName, fileType, eachFilePath);
						// List view items may only be changed on the GUI thread, so each result is
						// posted there.
						ConcurrencyHelper.RunInGUI(delegate
						{
							listView.Items.Insert(0, item);
						});
						
					}

				} catch(DirectoryNotFoundException e) {
					ConcurrencyHelper.RunInGUI(delegate
					{
						DialogWindow.Show("Beim Suchen nach Prüfungstabellen ist ein Fehler aufgetreten:\n" + e.Message + "\n\nSetzen sie den richtigen Ordner in den Einstellungen.", DialogWindowMode.Ok);
					});
					Console.WriteLine("[ImportExamPage] " + e);
				} catch(Exception e) {
					ConcurrencyHelper.RunInGUI(delegate
					{
						DialogWindow.Show("Beim Suchen nach Prüfungstabellen ist ein Fehler aufgetreten:\n" + e.Message, DialogWindowMode.Ok);
					});
					Console.WriteLine("[ImportExamPage] " + e);
				}

				Console.WriteLine("[ImportExamPage] searching done");
				// Runs after success and after both catch blocks, so the loading overlay always
				// closes.
				ConcurrencyHelper.RunInGUI(delegate { MainWindow.Instance.SetLoading(false); });
							
			});

		}

		private void cancel_btn_Click(object sender, RoutedEventArgs e)
		{
			MainWindow.Instance.BackToMainPage();
		}

		private void open_folder_btn_Click(object sender, RoutedEventArgs e) {
			try {
				System.Diagnostics.Process.Start(Settings.Default.DataFolder);
			} catch(Exception ex) {
				DialogWindow.Show("Beim Anzeigen des Ordners ist ein Fehler aufgetreten:\n" + ex.Message, DialogWindowMode.Ok);
				Console.WriteLine("[ImportExamPage] " + ex);
			}
		}

		private void import_btn_Click(object sender, RoutedEventArgs e)
		{
			ImportExamPageSearchResult item = (listView.SelectedItem as ImportExamPageSearchResult);
			if(item != null)
			{
				startImport();
			}
		}

		private void startImport()
		{
			bool stop = false;
			
			// Asks only when students are already stored. The import goes ahead only if stop is
			// false at the check below, which here needs the dialog callback to have set it on
			// Yes.
			if(SQLiteDatabaseInterface.Instance.TotalStudentCount > 0)
			{
				stop = true;
				DialogWindow.Show("Möchten sie eine neue Prüfung laden? Alle unausgewerteten Informationen gehen verloren!", DialogWindowMode.YesNoCancel, delegate(DialogWindowResult res) {
					if(res.Equals(DialogWindowResult.Yes))
						stop = false;
				});
			}
			
			if(!stop)
			{

				ImportExamPageSearchResult selectedItem = (listView.SelectedItem as ImportExamPageSearchResult);
				string path = selectedItem.FullPath;

				// Read on the GUI thread before the background work starts, because the combo box
				// cannot be touched from the worker.
				ExcelFormat format = SQLiteDatabaseInterface.Instance.GetExcelFormat(formatComboBox.Text);
				
				// The old exam and all students are cleared before the import starts, so they are
				// gone even if the import then fails.
				ExamHelper.ResetExam();

				SQLiteDatabaseInterface.Instance.DeleteAllStudents();
				

				MainWindow.Instance.SetLoading(true, "Importiere Examsdaten...");
				ConcurrencyHelper.RunInBackground(delegate {
					
					try
					{
						ExcelImporter.ImportExamFromFilePath(path, format);

						ConcurrencyHelper.RunInGUI(delegate
						{
							MainWindow.Instance.SetLoading(false);
							MainWindow.Instance.BackToMainPage();

							Console.WriteLine("[ExcelImporter] Imported exam. Students count: " + SQLiteDatabaseInterface.Instance.TotalStudentCount);
												
							// The count dialog appears only when at least one student was read.
							if(SQLiteDatabaseInterface.Instance.TotalStudentCount > 0) {
								DialogWindow.Show("Es wurden " + SQLiteDatabaseInterface.Instance.TotalStudentCount + " Studenten eingelesen.", DialogWindowMode.Ok);
							}
						});

					}
					catch(NotSupportedException)
					{
						ConcurrencyHelper.RunInGUI(delegate
						{
							MainWindow.Instance.SetLoading(false);
							DialogWindow.Show("Fehler: Die Datei hat ein falsches Format.\nVermutlich wurde die Datei mit einer Excel Version erstellt, die neuer als 2003 ist.", DialogWindowMode.Ok);
						});
					}
					catch(FormatException)
					{
						ConcurrencyHelper.RunInGUI(delegate
						{
							MainWindow.Instance.SetLoading(false);
							DialogWindow.Show("Fehler: Die Datei hat ein falsches Format.\nSpezifizieren sie das Format in den Einstellungen. \n\nMindestens Matrikelnummer erforderlich!", DialogWindowMode.Ok);
						});
					}
					catch(IOException)
					{
						ConcurrencyHelper.RunInGUI(delegate
							{
							MainWindow.Instance.SetLoading(false);
							DialogWindow.Show("Fehler: Die Datei ist in einem anderen Programm geöffnet.", DialogWindowMode.Ok);
						});
					}
					catch(OleDbException e)
					{
						ConcurrencyHelper.RunInGUI(delegate
						{
							MainWindow.Instance.SetLoading(false);
							Console.WriteLine(e.ToString());
							DialogWindow.Show("Eine oder mehrere im Format angegebenen\nSpalten konnten nicht gefunden werden:\n\n" + SQLiteDatabaseInterface.Instance.GetExcelFormat(formatComboBox.Text).ToString(), DialogWindowMode.Ok);
						});
					}
					catch(Exception e)
					{
						ConcurrencyHelper.RunInGUI(delegate
						{
							MainWindow.Instance.SetLoading(false);
							Console.WriteLine(e);
							DialogWindow.Show("Ein unbekannter Fehler ist aufgetreten.", DialogWindowMode.Ok);
						});
					}
				});

			}
		}

		/// <summary>
		/// Enables the import button exactly while a row is selected.
		/// </summary>
		private void updateSelectionStatus(){
			import_btn.IsEnabled = listView.SelectedIndex > -1;
		}

		/// <summary>
		/// One row of the list view; the XAML binds its columns to these properties.
		/// </summary>
		private class ImportExamPageSearchResult {
			public string PathComponent {get;set;}
			public string FileName {get;set;}
			public string FileType {get;set;}
			public string FullPath {get;set;}

			public ImportExamPageSearchResult(string pathComponent, string fileName, string fileType, string fullPath)
			{
				PathComponent = pathComponent;
				FileName = fileName;
				FileType = fileType;
				FullPath = fullPath;
			}
		}
	}
}
