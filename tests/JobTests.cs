/*
 * Drives each page's job through the same Db, Exam, Settings, ExamHelper and Evaluator calls the
 * page makes: scanning, editing the list, saving exam details, the privacy reset, replacing Excel
 * formats and writing the PDF reports. Students are added with a scan time made from timestamp 0,
 * so a real scan can be told apart by its time. The reports are checked by the words PdfPig finds
 * in them.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Anwesenheitsprüfung.Controller;
using Anwesenheitsprüfung.Model;
using Anwesenheitsprüfung.Model.Settings_Files;
using UglyToad.PdfPig;
using Xunit;

namespace Anwesenheitsprüfung.Tests
{
    /// <summary>
    /// One test a page's job, through the controller and model calls the page makes.
    /// </summary>
    public class JobTests : TestState
    {
        private static void AddStudent(int matrikelnummer, string lastName, bool signedIn = true)
        {
            // Every helper student gets the same first name; signedIn defaults to true.
            Db.AddStudent(matrikelnummer, new Student { FirstName = "Vorname", LastName = lastName, SignedIn = signedIn, ScanDate = DataGenerator.UnixTimeStampToDateTime(0) });
        }

        [Fact]
        public void ScanMarksAKnownStudentPresentAndTheCountsFollow()
        {
            AddStudent(1111111, "Eins");
            AddStudent(2222222, "Zwei");
            AddStudent(3333333, "Drei", signedIn: false);
            // An unknown number gives null rather than throwing.
            Assert.Null(Db.GetStudent(4444444));

            // Modification times have whole seconds: the scan comes after the list.
            Thread.Sleep(1100);
            Db.MarkStudentAsAttendent(2222222);

            Assert.True(Db.StudentIsAttendant(2222222));
            Assert.False(Db.StudentIsAttendant(1111111));
            // ScanDate is compared with UtcNow, so the scan stores UTC time.
            Assert.InRange(Db.GetStudent(2222222).ScanDate, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
            Assert.Equal(2222222, Db.LatestStudent);
            // Counts after one scan of three students: 1 present; 2 not present, which includes
            // the one not signed in; 1 not signed in.
            Assert.Equal(1, Db.AttendantStudentCount);
            Assert.Equal(2, Db.NotAttendantStudentCount);
            Assert.Equal(1, Db.NotSignedInStudentCount);
        }

        [Fact]
        public void StudentListIsSortedSavingReplacesAndDeleteRemoves()
        {
            AddStudent(3333333, "Drei");
            AddStudent(1111111, "Eins");
            AddStudent(2222222, "Zwei");
            // Keys come back ascending by number, whatever the order of adding.
            Assert.Equal(new[] { 1111111, 2222222, 3333333 }, Db.AllStudents.Keys.ToArray());

            // Adding an existing number replaces the entry: the count stays 3 and the new last
            // name wins.
            AddStudent(1111111, "Neu");
            Assert.Equal(3, Db.TotalStudentCount);
            Assert.Equal("Neu", Db.GetStudent(1111111).LastName);

            Db.DeleteStudent(2222222);
            Assert.False(Db.StudentExists(2222222));
            Assert.Equal(new[] { 1111111, 3333333 }, Db.AllStudents.Keys.ToArray());
        }

        [Fact]
        public void SavedExamDetailsSurviveAReloadAndResetEmptiesThem()
        {
            Exam.Default.Date = new DateTime(2026, 12, 13);
            Exam.Default.Modulname = "Analysis";
            Exam.Default.Termin = "1";
            Exam.Default.Save();
            Exam.Default.Reload();
            Assert.Equal(new DateTime(2026, 12, 13), Exam.Default.Date);
            Assert.Equal("Analysis", Exam.Default.Modulname);
            Assert.Equal("1", Exam.Default.Termin);

            // The reset values survive a Reload, so ResetExam also saves: the date becomes
            // DateTime.MinValue and the texts empty.
            ExamHelper.ResetExam();
            Exam.Default.Reload();
            Assert.Equal(DateTime.MinValue, Exam.Default.Date);
            Assert.Equal("", Exam.Default.Modulname);
            Assert.Equal("", Exam.Default.Termin);
        }

        [Fact]
        public void PrivacyDeletesExamDataAndResetsSettingsAndFormats()
        {
            AddStudent(1111111, "Eins");
            Exam.Default.Modulname = "Analysis";
            ExamHelper.ResetExam();
            Db.DeleteAllStudents();
            Assert.Equal(0, Db.TotalStudentCount);
            Assert.Equal("", Exam.Default.Modulname);

            Settings.Default.FileNameExpression = "[modulname]";
            Settings.Default.CommentsPreset = "";
            Db.AddExcelFormat("Eigenes", new ExcelFormat { Matrikelnummer = "nr" });
            // As PrivacyPage resets them:
            Settings.Default.CommentsPreset = (string)Settings.Default.Properties["CommentsPreset"].DefaultValue;
            Settings.Default.DataFolder = (string)Settings.Default.Properties["DataFolder"].DefaultValue;
            Settings.Default.FileNameExpression = (string)Settings.Default.Properties["FileNameExpression"].DefaultValue;
            Settings.Default.Save();
            // The formats are emptied and only the standard one is inserted again, which the last
            // assert checks.
            Db.DeleteAllExcelFormats();
            Db.InsertDefaultExcelFormat();

            // Reload discards what is in memory, so the asserts below see only what Save wrote.
            Settings.Default.Reload();
            Assert.Equal("[modulnummer]_[modulname]_[pruefer]_[semester]_[termin]", Settings.Default.FileNameExpression);
            Assert.Contains("Ausweis vergessen", Settings.Default.CommentsPreset);
            Assert.Equal(new[] { "Standardformat" }, Db.AllExcelFormats.Keys.ToArray());
        }

        [Fact]
        public void SettingsReplaceTheExcelFormats()
        {
            // As SettingsPage saves its grid: delete all, add each row.
            Db.DeleteAllExcelFormats();
            Db.AddExcelFormat("Standardformat", ExcelFormat.StandardFormat);
            // The name holds an apostrophe and an umlaut, and a field holds a dot, so the test
            // shows these survive saving.
            Db.AddExcelFormat("Prüfungsamt's", new ExcelFormat { Matrikelnummer = "Nr.", FirstName = "Vorname", LastName = "Name", POVersion = "PO" });

            var formats = Db.AllExcelFormats;
            // Sorted here, since the order of AllExcelFormats' keys is not what is checked.
            Assert.Equal(new[] { "Prüfungsamt's", "Standardformat" }, formats.Keys.OrderBy(k => k).ToArray());
            ExcelFormat format = formats["Prüfungsamt's"];
            // ExcelFormatFields gives the fields in the order number, first name, last name, PO.
            Assert.Equal(new[] { "Nr.", "Vorname", "Name", "PO" }, DataGenerator.ExcelFormatFields(format));
            Assert.True(Db.ExcelFormatExists("Prüfungsamt's"));
            Assert.False(Db.ExcelFormatExists("Eigenes"));
        }

        private static string PdfText(string path)
        {
            // Words are joined with single spaces, so phrases such as 'Summe: 2' can be matched
            // across words.
            using (var document = PdfDocument.Open(path))
                return string.Join(" ", document.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
        }

        [Fact]
        public void EvaluationWritesTheFourReports()
        {
            Exam.Default.Modulname = "Analysis";
            Exam.Default.Modulnummer = "M1";
            Exam.Default.Pruefer = "Meier";
            Exam.Default.Semester = "WS26";
            Exam.Default.Termin = "1";
            AddStudent(1111111, "Eins");
            AddStudent(2222222, "Zwei");
            AddStudent(3333333, "Drei", signedIn: false);
            // 3333333 is scanned though not signed in, so it counts as present and also as not
            // signed in in the statistics.
            Db.MarkStudentAsAttendent(2222222);
            Db.MarkStudentAsAttendent(3333333);

            Evaluator.ExportReportPDF();

            // The report files are named after Modulname, Modulnummer, Pruefer, Semester and
            // Termin, then the report's own name.
            string prefix = DataGenerator.ReportPath + "\\Analysis_M1_Meier_WS26_1_";
            foreach (string name in new[] { "Alle", "Anwesende", "Abwesende", "Statistik" })
                Assert.True(File.Exists(prefix + name + ".pdf"), name);

            string present = PdfText(prefix + "Anwesende.pdf");
            Assert.Contains("2222222", present);
            Assert.Contains("3333333", present);
            Assert.DoesNotContain("1111111", present);
            // Two of the three students were scanned, so the present list sums to 2 and fits on
            // one page.
            Assert.Contains("Summe: 2", present);
            Assert.Contains("Seite 1 von 1", present);

            string statistics = PdfText(prefix + "Statistik.pdf");
            // All three listed students are counted, 3333333 included; 1111111 is the one absent.
            Assert.Contains("Angemeldete Studenten 3", statistics);
            Assert.Contains("Anwesende Studenten 2", statistics);
            Assert.Contains("Abwesende Studenten 1", statistics);
            Assert.Contains("Nicht angemeldete Studenten 1", statistics);
        }
    }
}
