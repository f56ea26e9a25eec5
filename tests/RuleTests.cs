/*
 * Checks the conversion rules the import and export jobs rely on: building a file-name regex from
 * the configured expression, turning students into names, field texts and SQL value tuples,
 * escaping and Unix time, listing Excel format columns, and notifying observers of the last
 * student. Each test inherits TestState, so it starts from a reset database, settings and exam.
 * The tests run one at a time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Anwesenheitsprüfung.Controller;
using Anwesenheitsprüfung.Model;
using Anwesenheitsprüfung.Model.Last_Student_Register;
using Anwesenheitsprüfung.Model.Settings_Files;
using Xunit;

namespace Anwesenheitsprüfung.Tests
{
    /// <summary>
    /// The rules the jobs rest on: DataGenerator, ExcelFormat, Student, LastStudentRegister.
    /// </summary>
    public class RuleTests : TestState
    {
        [Fact]
        public void FileNameRegexHasAGroupPerToken()
        {
            // Each bracketed token in the expression becomes a named group of the same name, so
            // changing this expression changes the expected pattern below.
            Settings.Default.FileNameExpression = "[semester]-[modulnummer]";
            string regex = DataGenerator.GenerateFileNameRegexFromFilenameexpression;

            // Each token turns into (?<token>.*), the literal text between tokens stays, and
            // ".*\.xls" is appended, so any suffix before the extension still matches.
            Assert.Equal("(?<semester>.*)-(?<modulnummer>.*).*\\.xls", regex);
            // The greedy groups backtrack: modulnummer first takes "M1.xls", then gives back
            // ".xls" so the escaped dot can match, which leaves "M1".
            Match match = Regex.Match("WS26-M1.xls", regex);
            Assert.Equal("WS26", match.Groups["semester"].Value);
            Assert.Equal("M1", match.Groups["modulnummer"].Value);
        }

        [Fact]
        public void FullNameLeavesOutABlankPart()
        {
            // An empty or whitespace-only part is dropped together with its joining space.
            Assert.Equal("B", DataGenerator.FullNameFromStudent(new Student { FirstName = "", LastName = "B" }));
            Assert.Equal("A", DataGenerator.FullNameFromStudent(new Student { FirstName = "A", LastName = " " }));
            Assert.Equal("A B", DataGenerator.FullNameFromStudent(new Student { FirstName = "A", LastName = "B" }));
        }

        [Fact]
        public void FieldValuesPerToken()
        {
            var scanDate = new DateTime(2026, 12, 13, 9, 0, 0, DateTimeKind.Utc);
            var present = new Student { FirstName = "A", LastName = "B", Comment = "C", PoVersion = "2015", Attendant = true, SignedIn = false, ScanDate = scanDate };
            // Only the flags differ from the present student, which isolates how Anwesend,
            // Angemeldet and Scandatum depend on them.
            var absent = new Student { Attendant = false, SignedIn = true, ScanDate = scanDate };

            Assert.Equal("A B", DataGenerator.GetFieldFromStudent(present, "Name"));
            Assert.Equal("A", DataGenerator.GetFieldFromStudent(present, "Vorname"));
            Assert.Equal("B", DataGenerator.GetFieldFromStudent(present, "Nachname"));
            Assert.Equal("C", DataGenerator.GetFieldFromStudent(present, "Bemerkung"));
            Assert.Equal("2015", DataGenerator.GetFieldFromStudent(present, "PO-Version"));
            // The UTC scan time is converted to local time and formatted with the current culture,
            // so the expected value is built the same way.
            Assert.Equal(scanDate.ToLocalTime().ToString(), DataGenerator.GetFieldFromStudent(present, "Scandatum"));
            // The scan date is printed only for an attendant student, even though ScanDate is set
            // here.
            Assert.Equal("", DataGenerator.GetFieldFromStudent(absent, "Scandatum"));
            Assert.Equal("Ja", DataGenerator.GetFieldFromStudent(present, "Anwesend"));
            Assert.Equal("", DataGenerator.GetFieldFromStudent(absent, "Anwesend"));
            // Boolean tokens give "Ja" for true and an empty string for false.
            Assert.Equal("", DataGenerator.GetFieldFromStudent(present, "Angemeldet"));
            Assert.Equal("Ja", DataGenerator.GetFieldFromStudent(absent, "Angemeldet"));
            // A token with no known mapping gives an empty string.
            Assert.Equal("", DataGenerator.GetFieldFromStudent(present, "Unbekannt"));
        }

        [Fact]
        public void SqlEscapeAndUnixTime()
        {
            Assert.Equal("O''Neill", DataGenerator.SQLEscape("O'Neill"));
            // Null input gives an empty string.
            Assert.Equal("", DataGenerator.SQLEscape(null));

            Assert.Equal(new DateTime(1970, 1, 2), DataGenerator.UnixTimeStampToDateTime(86400));
            // 1970-01-02 00:00:00.900 is 86400.9 seconds after the epoch, and the result is 86400,
            // so the fraction is truncated.
            Assert.Equal(86400, DataGenerator.DateTimeToUnixTimestamp(new DateTime(1970, 1, 2, 0, 0, 0, 900)));
        }

        [Fact]
        public void ExcelFormatListsItsNonBlankColumns()
        {
            Assert.Equal("mtknr, sos.nachname, Feld125", ExcelFormat.StandardFormat.ToString());
            // Blank columns are left out of the list, so a format with only a blank column gives
            // an empty string.
            Assert.Equal("", new ExcelFormat { Matrikelnummer = " " }.ToString());
        }

        [Fact]
        public void StudentFromARowAndToSql()
        {
            // A field that can't be read leaves it and every later field at its default.
            var table = new DataTable();
            foreach (string column in new[] { "firstname", "lastname", "comment", "poversion" })
                table.Columns.Add(column, typeof(string));
            foreach (string column in new[] { "attendant", "signedin", "scandate", "modifieddate" })
                table.Columns.Add(column, typeof(long));
            // Rows.Add stores DBNull for scandate. Even with 60 present, modifieddate therefore
            // stays at its default.
            DataRow row = table.Rows.Add("A", "B", null, "2015", 1L, 0L, DBNull.Value, 60L);
            var student = new Student(row);
            Assert.Equal("A", student.FirstName);
            Assert.Null(student.Comment);
            Assert.True(student.Attendant);
            Assert.Equal(default(DateTime), student.ScanDate);
            Assert.Equal(default(DateTime), student.DateModified);

            // Unmodified, the stored modification time is kept; null text is stored as ''.
            student.ScanDate = DataGenerator.UnixTimeStampToDateTime(0);
            student.DateModified = DataGenerator.UnixTimeStampToDateTime(60);
            // The tuple is id 7, first name, last name, comment (null becomes ''), PO version,
            // attendant 1, signed in 0, scan date 0 and modification time 60, all as Unix seconds.
            Assert.Equal("(7, 'A', 'B', '', '2015', 1, 0, 0, 60)", student.toSQL(7, false));
        }

        /// <summary>
        /// Records every notified value in order, so the test can check both the count and the
        /// order of calls.
        /// </summary>
        private class Observer : ILastStudentRegisterObserver
        {
            public List<string> Seen = new List<string>();

            public void Notify(string lastStudent)
            {
                Seen.Add(lastStudent);
            }
        }

        [Fact]
        public void LastStudentRegisterNotifiesItsObservers()
        {
            var observer = new Observer();
            LastStudentRegister.LastStudent = "1111111";
            LastStudentRegister.Subscribe(observer);
            LastStudentRegister.LastStudent = "2222222";
            LastStudentRegister.LastStudent = "2222222";
            LastStudentRegister.Subscribe(observer);

            // Subscribe notifies at once with the current value, so there is one entry per
            // Subscribe. Each assignment notifies too, even when the value is unchanged.
            Assert.Equal(new[] { "1111111", "2222222", "2222222", "2222222" }, observer.Seen);
        }
    }
}
