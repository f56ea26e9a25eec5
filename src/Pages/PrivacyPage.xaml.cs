/*
 * Page for deleting stored data and restoring default settings, with buttons that open the data
 * folders and a web page in the shell. Both reset actions run only after the user answers Yes in a
 * confirmation dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Anwesenheitsprüfung.Controller;
using Anwesenheitsprüfung.Model;
using Anwesenheitsprüfung.Model.Settings_Files;
using Anwesenheitsprüfung.Windows;

namespace Anwesenheitsprüfung.Pages
{
	public partial class PrivacyPage : Page
	{
		public PrivacyPage()
		{
			InitializeComponent();
			this.DataContext = MainWindow.Instance;
			
		}

		private void reset_exam_btn_Click(object sender, RoutedEventArgs e)
		{
			DialogWindow.Show("Sollen alle Examsdaten unwiderruflich gelöscht werden?", DialogWindowMode.YesNoCancel, delegate(DialogWindowResult result) {
				if(result.Equals(DialogWindowResult.Yes))
				{
					// The same two steps startImport runs before importing: clear the exam, then
					// remove all students.
					ExamHelper.ResetExam();
					SQLiteDatabaseInterface.Instance.DeleteAllStudents();
					MainWindow.Instance.BackToMainPage();
				}
			});
		}

		private void reset_settings_btn_Click(object sender, RoutedEventArgs e)
		{
			DialogWindow.Show("Sollen alle Einstellungen unwiderruflich gelöscht werden?", DialogWindowMode.YesNoCancel, delegate(DialogWindowResult result) {
				if(result.Equals(DialogWindowResult.Yes))
				{
					// Each value is restored from the default declared for its setting and written
					// to disk with Save. Other settings are left unchanged.
					Settings.Default.CommentsPreset = (string) Settings.Default.Properties["CommentsPreset"].DefaultValue;
					Settings.Default.DataFolder = (string) Settings.Default.Properties["DataFolder"].DefaultValue;
					Settings.Default.FileNameExpression = (string) Settings.Default.Properties["FileNameExpression"].DefaultValue;
					Settings.Default.Save();
					
					// The stored Excel formats are replaced by the single default, so the import
					// page's format list shows only that entry.
					SQLiteDatabaseInterface.Instance.DeleteAllExcelFormats();
					SQLiteDatabaseInterface.Instance.InsertDefaultExcelFormat();
				}
			});
		}

		private void show_data_folder_btn_Click(object sender, RoutedEventArgs e)
		{
			try {
				System.Diagnostics.Process.Start(Settings.Default.DataFolder);
			} catch(Exception ex) {
				DialogWindow.Show("Beim Anzeigen des Ordners ist ein Fehler aufgetreten:\n" + ex.Message, DialogWindowMode.Ok);
				Console.WriteLine("[PrivacyPage] " + ex);
			}
		}

		private void back_btn_Click(object sender, RoutedEventArgs e)
		{
			MainWindow.Instance.BackToMainPage();
		}

		private void show_program_data_folder_btn_Click(object sender, RoutedEventArgs e) {
			try {
				System.Diagnostics.Process.Start(DataGenerator.AppDataPath);
			} catch(Exception ex) {
				DialogWindow.Show("Beim Anzeigen des Ordners ist ein Fehler aufgetreten:\n" + ex.Message, DialogWindowMode.Ok);
				Console.WriteLine("[PrivacyPage] " + ex);
			}
		}

		private void privacy_link_label_MouseDown(object sender, MouseButtonEventArgs e) {
			try {
				// Opens the privacy web page with the shell's default handler. A failure is only
				// logged, with no dialog, unlike the folder buttons.
				System.Diagnostics.Process.Start("https://wiki.example/datenschutz");
			} catch(Exception ex) {
				Console.WriteLine("[PrivacyPage] " + ex);
			}
		}
	}
}
