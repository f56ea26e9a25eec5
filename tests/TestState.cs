using System.IO;
using Anwesenheitsprüfung.Controller;
using Anwesenheitsprüfung.Model;
using Anwesenheitsprüfung.Model.Settings_Files;
using Xunit;

// The database singleton and the settings are shared: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Anwesenheitsprüfung.Tests
{
    /// <summary>
    /// Clears what the tests rely on: the students, the Excel formats, the settings (the data
    /// folder in a fresh temporary folder) and the exam.
    /// </summary>
    public abstract class TestState
    {
        protected static IDatabaseInterface Db
        {
            get { return SQLiteDatabaseInterface.Instance; }
        }

        protected TestState()
        {
            Db.DeleteAllStudents();
            Db.DeleteAllExcelFormats();
            Db.InsertDefaultExcelFormat();
            Settings.Default.Reset();
            // The program joins its paths with "\\": they stay inside this folder.
            Settings.Default.DataFolder = Path.Combine(Directory.CreateTempSubdirectory("anwesenheit").FullName, "Daten");
            ExamHelper.ResetExam();
        }
    }
}
