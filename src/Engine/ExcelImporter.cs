using Anwesenheitsprüfung.Controller;
using Anwesenheitsprüfung.Model;
using Anwesenheitsprüfung.Windows;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

using System.Text.RegularExpressions;

namespace Anwesenheitsprüfung.Engine
{
    /// <summary>
    /// Klasse die zum Importieren einer Excel-Tabelle gedacht ist.
    /// 
    /// Die Excel-Tabelle muss folgende Form haben:
    /// Spalte A) Matrikelnummer
    /// Spalte B) Vorname
    /// Spalte C) Nachname
    /// !!!! Keine Header drin lassen !!!!
    /// 
    /// klappt auch von Notenexport bzw CampusNet-Noten-Import
    /// </summary>
    class ExcelImporter
    {
        /// <summary>
        /// Die Methode importiert in das Dictionary "studenten" im Exam eine sortierte Liste an Studenten aus einer
        /// Excel-Tabelle (Note: die Spaltenkoordinaten sind statisch).
        /// </summary>
        /// <param name="filePath"></param>
        public static void ImportExamFromFilePath(string filePath, string fileName, ExcelFormat format)
        {
            // Reset replaces the student dictionary and resets every header field; each setter
            // notifies listeners, so the exam is saved in its emptied state before any row is
            // read.
            Exam.Instance.Reset();
            // Removing itself as listener stops every AddStudent during the import from writing
            // the autosave file; the listener is added back once the import ends, also when it
            // fails.
            Exam.Instance.removeExamListener(Exam.Instance);
            try
            {
                // regex
                Settings settings = Settings.Instance;
                // The pattern comes from the settings and must define the named groups modulname,
                // modulnummer, pruefer, semester and termin; a group the pattern lacks gives an empty
                // string.
                Match m = Regex.Match(fileName, settings.FileNameRegex);
                if (m.Success)
                {
                    Exam.Instance.Modulname = m.Groups["modulname"].Value;
                    Exam.Instance.Modulnummer = m.Groups["modulnummer"].Value;
                    Exam.Instance.Pruefer = m.Groups["pruefer"].Value;
                    Exam.Instance.Semester = m.Groups["semester"].Value;
                    Exam.Instance.Termin = m.Groups["termin"].Value;
                }
                else
                {
                    // If the name does not match, the header fields stay empty after Reset, and the
                    // students are still imported.
                    Console.WriteLine("[ExcelImporter] Pattern matching with \"" + settings.FileNameRegex + "\" failed on input \"" + fileName + "\"");
                }

                // Only the first four columns of the table are read below, so format.Fields must list
                // at least four entries, in the order number, first name, last name, PO version.
                DataTable dataTable = ExcelTreiber.ReadFile(filePath, format.Fields);
                if (dataTable != null)
                {
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        Student student = new Student();
                        student.SignedIn = true;
                        string matrikelnummer;
                        try
                        {
                            matrikelnummer = dataTable.Rows[i][0].ToString();
                            student.FirstName = dataTable.Rows[i][1].ToString();
                            student.LastName = dataTable.Rows[i][2].ToString();
                            student.PoVersion = dataTable.Rows[i][3].ToString();
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("[ExcelImporter] wrong format: " + e.Message);
                            // A row with fewer than four columns ends the whole import here; students
                            // added before this row stay in the exam, and the listener is added back
                            // in finally.
                            throw new FormatException();
                        }
                        // The result is thrown away; the call only makes a number that is not an
                        // integer, or does not fit in Int32, throw before the student is stored. The
                        // string itself is kept as the key.
                        Convert.ToInt32(matrikelnummer);

                        // A number that is already present opens the overwrite question, so duplicate
                        // rows in the sheet ask the user once for each repeat.
                        Exam.Instance.AddStudent(matrikelnummer, student);
                    }
                }

                Console.WriteLine("[ExcelImporter] Imported exam. Students count: " + Exam.Instance.TotalStudentCount);

                // An empty sheet or a failed read shows no dialog.
                if (Exam.Instance.TotalStudentCount > 0) {
                    DialogWindow.Show("Es wurden " + Exam.Instance.TotalStudentCount + " Studenten eingelesen.", DialogWindowMode.Ok);
                }
            }
            finally
            {
                // Adding the listener back also calls Notify at once, so the imported exam, whole
                // or up to a failed row, is saved a single time here.
                Exam.Instance.registerExamListener(Exam.Instance);
            }
        }
    }

}
