/*
 * Imports an exam's student list from an Excel file into the database. First the file name is
 * matched against the regex built from the FileNameExpression setting. On a match, the exam fields
 * are taken from the named groups and saved. The sheet is then read whatever the match result, in
 * the column order given by ExcelFormatFields. Each row becomes a Student stored under its number.
 */
using Anwesenheitsprüfung.Model;
using Anwesenheitsprüfung.Model.Settings_Files;
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Text.RegularExpressions;

namespace Anwesenheitsprüfung.Controller
{
    static class ExcelImporter
    {
        public static void ImportExamFromFilePath(String filePath, ExcelFormat format)
        {

            var re = DataGenerator.GenerateFileNameRegexFromFilenameexpression;
            var fileName = Path.GetFileName(filePath);

            var match = Regex.Match(fileName, re);
            if (match.Success)
            {
                Console.WriteLine("[ExcelImporter] Pattern matching with \"{0}\" succeded.", re);

                // The import time becomes the exam date; the "datum" group is not read here.
                Exam.Default.Date = DateTime.Now;

                Exam.Default.Modulname = match.Groups["modulname"].Value;
                Exam.Default.Modulnummer = match.Groups["modulnummer"].Value;
                Exam.Default.Pruefer = match.Groups["pruefer"].Value;
                Exam.Default.Semester = match.Groups["semester"].Value;
                Exam.Default.Termin = match.Groups["termin"].Value;

                Exam.Default.Save();
            }
            else
            {
                Console.WriteLine("[ExcelImporter] Pattern matching with \"{0}\" failed on input \"{1}\"", DataGenerator.GenerateFileNameRegexFromFilenameexpression, fileName);
            }

            // Rows are read even when the name did not match, so a student list can be imported
            // without exam data.
            var dt = ExcelTreiber.ReadFile(filePath, DataGenerator.ExcelFormatFields(format));


            for (int i = 0; i < dt.Rows.Count; i++)
            {
                var student = new Student();

                try
                {
                    // An empty cell or DBNull turns into "", which Convert.ToInt32 rejects with a
                    // FormatException, so such a row is skipped.
                    var matrikelnummer = Convert.ToInt32(dt.Rows[i][0].ToString());


                    student.FirstName = dt.Rows[i][1].ToString();

                    // A comma means the cell holds "Last, First": "B, A" gives first name "A" and
                    // last name "B". With further commas only the first two pieces are used, and
                    // the last-name column is not read.
                    if (student.FirstName.Contains(","))
                    {

                        var splittedName = student.FirstName.Split(',');

                        student.FirstName = splittedName[1].Trim();
                        student.LastName = splittedName[0].Trim();

                    }
                    else
                    {
                        // Without a comma in the first-name column, the last-name column is used
                        // and is split the same way if it holds the combined form.
                        student.LastName = dt.Rows[i][2].ToString();

                        if (student.LastName.Contains(","))
                        {
                            var splittedName = student.LastName.Split(',');

                            student.FirstName = splittedName[1].Trim();
                            student.LastName = splittedName[0].Trim();
                        }

                    }

                    student.PoVersion = dt.Rows[i][3].ToString();

                    // Every imported student is marked as registered but not present, since
                    // Attendant keeps its default false. The scan date is set to the epoch, which
                    // is stored as 0.
                    student.SignedIn = true;

                    student.ScanDate = DataGenerator.UnixTimeStampToDateTime(0);

                    
                    SQLiteDatabaseInterface.Instance.AddStudent(matrikelnummer, student);
                }
                // Only a row whose number is no integer is skipped; a database error goes on to the
                // caller.
                catch (Exception e) when (e is FormatException || e is OverflowException)
                {
                    Console.WriteLine("[ExcelImpoter] skipping DataTable Entry: " + e.Message);
                }


            }
        }

    }
}
