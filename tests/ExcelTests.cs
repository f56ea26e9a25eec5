/*
 * Writes small .xls workbooks with NPOI into the data folder and runs them through the exam import
 * and the evaluation backup, reading the results back through Db, Exam and ExcelTreiber. The OleDb
 * connection in use holds its file open until it is closed, so the tests also check that no handle
 * is left on the file afterwards.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using Anwesenheitsprüfung.Controller;
using Anwesenheitsprüfung.Model;
using Anwesenheitsprüfung.Model.Settings_Files;
using NPOI.HSSF.UserModel;
using Xunit;

namespace Anwesenheitsprüfung.Tests
{
    /// <summary>
    /// Loading an exam (ImportExamPage) and the backup of the evaluation (MainPage), through
    /// ExcelTreiber and the OleDb stand-in.
    /// </summary>
    public class ExcelTests : TestState
    {
        /// <summary>
        /// An .xls in the data folder, in the standard format, with one row whose number is no
        /// number.
        /// </summary>
        private static string WriteExamSheet(string fileName)
        {
            var workbook = new HSSFWorkbook();
            var sheet = workbook.CreateSheet("Tabelle1");
            // Row 0 is the header. The 'Summe' row has text where the number belongs, and the
            // import below yields two students, not three. The dot in 'sos.nachname' is read as
            // '#' when the sheet is queried.
            object[][] rows =
            {
                new object[] { "mtknr", "sos.nachname", "Feld125" },
                new object[] { 1234567.0, "Muster, Max", 2015.0 },
                new object[] { "Summe", "", "" },
                new object[] { 7654321.0, "O'Neill, Jane", "PO 2020" },
            };
            for (int r = 0; r < rows.Length; r++)
            {
                var row = sheet.CreateRow(r);
                for (int c = 0; c < rows[r].Length; c++)
                {
                    // Doubles become numeric cells and everything else text cells, so the reader
                    // returns numbers as double and the rest as strings.
                    if (rows[r][c] is double number) row.CreateCell(c).SetCellValue(number);
                    else row.CreateCell(c).SetCellValue((string)rows[r][c]);
                }
            }
            Directory.CreateDirectory(Settings.Default.DataFolder);
            string path = Path.Combine(Settings.Default.DataFolder, fileName);
            // Disposing the stream closes the file before the import opens it, so AssertReleased
            // sees only handles the import left.
            using (var stream = File.Create(path)) workbook.Write(stream);
            return path;
        }

        /// <summary>
        /// As ImportExamPage does it: reset the exam, delete the students, import.
        /// </summary>
        private static void Import(string path, ExcelFormat format)
        {
            ExamHelper.ResetExam();
            Db.DeleteAllStudents();
            ExcelImporter.ImportExamFromFilePath(path, format);
        }

        /// <summary>
        /// Opening a file exclusively fails while a connection still holds it open.
        /// </summary>
        private static void AssertReleased(string path)
        {
            // FileShare.None throws an IOException while any other handle, such as an open
            // connection's FileStream, is still on the file.
            using (File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        [Fact]
        public void ImportReadsStudentsAndExamDetailsFromTheFile()
        {
            string path = WriteExamSheet("M1_Analysis_Meier_WS26_1.xls");
            Import(path, Db.GetExcelFormat("Standardformat"));
            AssertReleased(path);

            Assert.Equal(2, Db.TotalStudentCount);
            Student max = Db.GetStudent(1234567);
            Assert.Equal("Max", max.FirstName);
            Assert.Equal("Muster", max.LastName);
            Assert.Equal("2015", max.PoVersion);
            // Imported students start as signed in but not present.
            Assert.True(max.SignedIn);
            Assert.False(max.Attendant);
            Assert.Equal("Jane", Db.GetStudent(7654321).FirstName);
            Assert.Equal("O'Neill", Db.GetStudent(7654321).LastName);

            // The exam details come from the file name split at '_': M1, Analysis, Meier, WS26, 1.
            // The date is set to the day of the import.
            Assert.Equal("M1", Exam.Default.Modulnummer);
            Assert.Equal("Analysis", Exam.Default.Modulname);
            Assert.Equal("Meier", Exam.Default.Pruefer);
            Assert.Equal("WS26", Exam.Default.Semester);
            Assert.Equal("1", Exam.Default.Termin);
            Assert.Equal(DateTime.Today, Exam.Default.Date.Date);
        }

        [Fact]
        public void ImportOfAnUnfittingFileNameKeepsTheExamAndAMissingColumnThrows()
        {
            string path = WriteExamSheet("liste.xls");
            ExamHelper.ResetExam();
            Exam.Default.Modulname = "Analysis";

            // 'liste.xls' does not split into the exam fields, so the preset Modulname stays; the
            // students are imported anyway.
            ExcelImporter.ImportExamFromFilePath(path, Db.GetExcelFormat("Standardformat"));
            Assert.Equal("Analysis", Exam.Default.Modulname);
            Assert.Equal(2, Db.TotalStudentCount);

            // 'Name' is no header of the sheet, so the SELECT that names it throws.
            var format = new ExcelFormat { Matrikelnummer = "mtknr", LastName = "Name", POVersion = "Feld125" };
            Assert.Throws<OleDbException>(() => Import(path, format));
        }

        [Fact]
        public void BackupHoldsEveryStudentAndWhoIsPresent()
        {
            Import(WriteExamSheet("M1_Analysis_Meier_WS26_1.xls"), Db.GetExcelFormat("Standardformat"));
            Db.MarkStudentAsAttendent(7654321);

            Evaluator.ExportBackupXls();

            // The backup name puts Modulname before Modulnummer, unlike the file name it was
            // imported from.
            string path = DataGenerator.BackupPath + "\\backup_Analysis_M1_Meier_WS26_1.xls";
            var rows = ExcelTreiber.ReadFile(path, new[] { "Matrikelnummer", "Name", "Anwesend" }).Rows
                .Cast<System.Data.DataRow>().Select(r => string.Join("|", r.ItemArray)).ToArray();
            // Each row is the number, then 'first last', then 'Ja' for a scanned student. An
            // unscanned student has an empty Anwesend cell, read as DBNull and joined as nothing.
            Assert.Equal(new[] { "1234567|Max Muster|", "7654321|Jane O'Neill|Ja" }, rows);

            // A table without its header row throws, and the file is let go all the same.
            Assert.Throws<IndexOutOfRangeException>(() => ExcelTreiber.WriteFile(new System.Data.DataTable(), path));
            AssertReleased(path);
        }
    }
}
