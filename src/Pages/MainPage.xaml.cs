/*
 * Start page that shows the loaded exam's details and navigates to the other pages. Notify copies
 * the fields of Exam.Default into labels and is run again on the GUI thread whenever that exam
 * raises PropertyChanged. The evaluation button writes a PDF report and an Excel backup in the
 * background, then opens the report folder.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Anwesenheitsprüfung.Controller;
using Anwesenheitsprüfung.Concurrency;
using Anwesenheitsprüfung.Model;
using Anwesenheitsprüfung.Model.Settings_Files;
using Anwesenheitsprüfung.Windows;

using LiveCharts;
using LiveCharts.Wpf;
using LiveCharts.Defaults;

namespace Anwesenheitsprüfung.Pages
{
	public partial class MainPage : Page
	{



		public MainPage()
		{
			InitializeComponent();
			this.DataContext = MainWindow.Instance;

			Exam.Default.PropertyChanged += delegate(object sender, System.ComponentModel.PropertyChangedEventArgs e)
			{
				// PropertyChanged can be raised from a background thread, while labels may only be
				// set on the GUI thread.
				ConcurrencyHelper.RunInGUI(delegate {Notify();});
			};

			Notify();
		}

		public void Notify(){
			// A Date with zero ticks counts as unset and shows "-". Text fields that are null,
			// empty or whitespace also show "-".
			datum_value_label.Content = (Exam.Default.Date.Ticks == 0) ? "-" : Exam.Default.Date.ToShortDateString();
			modul_value_label.Content = (!string.IsNullOrWhiteSpace(Exam.Default.Modulname)) ? Exam.Default.Modulname : "-";
			modul_nummer_value_label.Content = (!string.IsNullOrWhiteSpace(Exam.Default.Modulnummer)) ? Exam.Default.Modulnummer : "-";
			pruefer_value_label.Content = (!string.IsNullOrWhiteSpace(Exam.Default.Pruefer)) ? Exam.Default.Pruefer : "-";
			semester_value_label.Content = (!string.IsNullOrWhiteSpace(Exam.Default.Semester)) ? Exam.Default.Semester : "-";
			termin_value_label.Content = (!string.IsNullOrWhiteSpace(Exam.Default.Termin)) ? Exam.Default.Termin : "-";
		}

		private void privacyButton_Click(object sender, RoutedEventArgs e)
		{
			PrivacyPage page = new PrivacyPage();
			MainWindow.Instance.Navigate(page);
		}

		private void loadNewExamButton_Click(object sender, RoutedEventArgs e)
		{
			ImportExamPage page = new ImportExamPage();
			MainWindow.Instance.Navigate(page);
			// The file search starts after navigation, so the list fills in while the page is
			// visible.
			page.Load();
		}

		private void startScanButton_Click(object sender, RoutedEventArgs e)
		{
			ScanPage page = new ScanPage();
			MainWindow.Instance.Navigate(page);
		}

		private void editStudentListButton_Click(object sender, RoutedEventArgs e)
		{
			EditStudentListPage page = new EditStudentListPage();
			MainWindow.Instance.Navigate(page);
		}
		
		private void editExamButton_Click(object sender, RoutedEventArgs e)
		{
			EditExamPage page = new EditExamPage();
			MainWindow.Instance.Navigate(page);
		}

		private void settingsButton_Click(object sender, RoutedEventArgs e)
		{
			SettingsPage page = new SettingsPage();
			MainWindow.Instance.Navigate(page);
		}

		private void evaluateButton_Click(object sender, RoutedEventArgs e)
		{
			MainWindow.Instance.SetLoading(true, "Generiere Auswertung...");
			ConcurrencyHelper.RunInBackground(delegate {
				try
				{
					// The backup is written only if the PDF export did not throw; either failure
					// skips both the success dialog and the folder opening.
					Evaluator.ExportReportPDF();
					Evaluator.ExportBackupXls();
				}
				catch (Exception ex)
				{
					ConcurrencyHelper.RunInGUI(delegate
					{
						MainWindow.Instance.SetLoading(false);
						Console.WriteLine("[MainController] " + ex);
						DialogWindow.Show("Fehler beim Erstellen der Auswertungsdateien:\n" + ex.Message, DialogWindowMode.Ok);
					});
					// Ends the background delegate, so the success block below does not run after
					// an error.
					return;
				}
				
				ConcurrencyHelper.RunInGUI(delegate
				{
					MainWindow.Instance.SetLoading(false);
					
					DialogWindow.Show("Auswertung erfolgreich beendet!", DialogWindowMode.Ok);
					
					// Opens the report folder.
					System.Diagnostics.Process.Start(DataGenerator.ReportPath);
				});
			});
		}
	}
}
