/*
 * Wraps one SQLiteEngine with student and import-format operations, building each SQL string by
 * hand and sending it through executeQuery or executeNonQuery. Reads turn DataSet rows into
 * Student or ExcelFormat objects or into counts, and writes build their rows with the objects'
 * toSQL methods. Callers reach it through the lazily created Instance, so they share one engine.
 * An attendance update reads the student, changes it and inserts it again, relying on the Student
 * table replacing a row with the same matrikelnummer.
 */
using Anwesenheitsprüfung.Controller;
using Anwesenheitsprüfung.Model.SQL;
using System;
using System.Collections.Generic;
using System.Data;

namespace Anwesenheitsprüfung.Model
{
    public class SQLiteDatabaseInterface : IDatabaseInterface
    {
        /// <summary>
        /// Every query of this instance goes through this engine, which the constructor creates
        /// once.
        /// </summary>
        private SQLiteEngine engine;
        private static IDatabaseInterface instance;
        public SQLiteDatabaseInterface()
        {
            engine = new SQLiteEngine();
        }

        public static IDatabaseInterface Instance
        {
            get
            {
                // The first read creates the shared object, and later reads return that same
                // object. The public constructor can still build separate instances with their own
                // engine.
                if (instance == null)
                {
                    instance = new SQLiteDatabaseInterface();
                    return instance;
                }
                else
                {
                    return instance;
                }
            }
        }

        private static string esc(string input)
        {
            return DataGenerator.SQLEscape(input);
        }

        /// <summary>
        /// Plain INSERT; the table's "On Conflict Replace" overwrites a student with the same
        /// Matrikelnummer.
        /// </summary>
        public void AddStudent(int matrikelnummer, Student student)
        {
            // if insert or replace used: APOstart and attendant flags reset can happen!
            engine.executeNonQuery(String.Format("INSERT INTO Student VALUES {0}", student.toSQL(matrikelnummer, true)));
        }

        /// <summary>
        /// Removes every student row in one statement.
        /// </summary>
        public void DeleteAllStudents()
        {
            engine.executeNonQuery("Delete From Student;");
        }

        /// <summary>
        /// Builds a new dictionary on each read, sorted by matrikelnummer. Convert.ToInt32 throws
        /// OverflowException for a stored number beyond int range, and Add would throw on a
        /// repeated key.
        /// </summary>
        public SortedDictionary<int, Student> AllStudents
        {
            get
            {
                SortedDictionary<int, Student> ret = new SortedDictionary<int, Student>();

                DataSet ds = engine.executeQuery("Select * From Student");

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    Student student = new Student(dr);
                    int matrikelnummer = Convert.ToInt32(dr.Field<long>("matrikelnummer"));
                    ret.Add(matrikelnummer, student);
                }
                return ret;
            }
        }
        public DateTime LastestScan
        {
            get
            {
                // Only students marked attendant count. scandate is read as an Int64 Unix
                // timestamp and converted by DataGenerator.
                string query = "Select scandate From Student Where attendant != 0 order by scandate desc limit 1;";
                DataSet result = engine.executeQuery(query);

                DataRowCollection drc = result.Tables[0].Rows;
                if (drc.Count == 0)
                {
                    // With no attendant student there is no scan time, so the current local time
                    // is returned; OldestScan does the same.
                    return DateTime.Now;
                }
                else
                {
                    return DataGenerator.UnixTimeStampToDateTime(drc[0].Field<Int64>("scandate"));
                }
            }
        }

        public DateTime OldestScan
        {
            get
            {
                string query = "Select scandate From Student Where attendant != 0 order by scandate asc limit 1;";
                DataSet result = engine.executeQuery(query);

                DataRowCollection drc = result.Tables[0].Rows;
                if (drc.Count == 0)
                {
                    return DateTime.Now;
                }
                else
                {
                    return DataGenerator.UnixTimeStampToDateTime(drc[0].Field<Int64>("scandate"));
                }
            }
        }

        public bool StudentIsAttendant(int matrikelnummer)
        {
            // Count(*) always yields exactly one row, so Rows[0] exists even when nothing matches.
            // SQLite returns the count as an integer read through Field<Int64>.
            DataSet result = engine.executeQuery(String.Format("Select Count(*) as count From Student Where attendant != 0 and matrikelnummer = '{0}';", esc(matrikelnummer.ToString())));
            return (Convert.ToInt32(result.Tables[0].Rows[0].Field<Int64>("count")) > 0);
        }

        public int NotAttendantStudentCount
        {
            get
            {
                // attendant == 0 and attendant != 0 split the students, so this count and
                // AttendantStudentCount add up to the rows whose attendant is not NULL.
                DataSet ds = engine.executeQuery("Select Count(*) as count From Student Where attendant == 0;");

                return Convert.ToInt32(ds.Tables[0].Rows[0].Field<Int64>("count"));
            }
        }

        public int NotSignedInStudentCount
        {
            get
            {
                DataSet ds = engine.executeQuery("Select Count(*) as count From Student Where signedin == 0;");

                return Convert.ToInt32(ds.Tables[0].Rows[0].Field<Int64>("count"));
            }
        }

        public int AttendantStudentCount
        {
            get
            {
                DataSet ds = engine.executeQuery("Select Count(*) as count From Student Where attendant != 0;");

                return Convert.ToInt32(ds.Tables[0].Rows[0].Field<Int64>("count"));
            }
        }

        public int TotalStudentCount
        {
            get
            {
                DataSet ds = engine.executeQuery(String.Format("Select Count(*) as count From Student;"));

                return Convert.ToInt32(ds.Tables[0].Rows[0].Field<Int64>("count"));
            }
        }

        public List<int> SortedMatrikelnummern
        {
            get
            {
                List<int> ret = new List<int>();
                DataSet ds = engine.executeQuery("Select matrikelnummer From Student Order by matrikelnummer asc");

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    int matrikelnummer = Convert.ToInt32(dr.Field<Int64>("matrikelnummer"));
                    ret.Add(matrikelnummer);
                }
                return ret;
            }
        }
        public int LatestStudent
        {
            get
            {
                // The student with the newest modifieddate comes first. Because
                // MarkStudentAsAttendent stamps DateModified, the scanned student becomes the
                // latest; an empty table gives -1.
                DataSet ds = engine.executeQuery(String.Format("Select matrikelnummer From Student Order By modifieddate desc"));

                DataRowCollection rows = ds.Tables[0].Rows;

                if (rows.Count == 0)
                    return (-1); //none found
                return Convert.ToInt32(rows[0].Field<Int64>("matrikelnummer"));
            }
        }

        public Dictionary<string, ExcelFormat> AllExcelFormats
        {
            get
            {
                // Keyed by the name column, so Add throws if two rows share a name.
                Dictionary<string, ExcelFormat> ret = new Dictionary<string, ExcelFormat>();

                DataSet ds = engine.executeQuery("Select * From ExcelFormat");

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    ExcelFormat format = new ExcelFormat(dr);
                    string name = dr.Field<string>("name");
                    ret.Add(name, format);
                }
                return ret;
            }
        }

        public void InsertDefaultExcelFormat()
        {
            engine.InsertDefaultExcelFormat();
        }

        public void DeleteStudent(int matrikelnummer)
        {
            engine.executeNonQuery(String.Format("Delete From Student Where matrikelnummer = '{0}'", esc(matrikelnummer.ToString())));
        }

        public Student GetStudent(int matrikelnummer)
        {
            // Only the first matching row is used. A null result tells callers such as
            // ScanPage.enterScan that the number is unknown.
            DataSet ds = engine.executeQuery(String.Format("Select * From Student Where matrikelnummer = '{0}';", esc(matrikelnummer.ToString())));

            DataRowCollection rows = ds.Tables[0].Rows;

            if (rows.Count == 0)
                return null; //none found

            return new Student(rows[0]);
        }

        public void MarkStudentAsAttendent(int matrikelnummer)
        {
            // A missing student makes the call a no-op. Both dates are set to the current UTC
            // time, so the student also becomes LatestStudent.
            Student student = GetStudent(matrikelnummer);
            if (student != null)
            {
                student.DateModified = DateTime.Now.ToUniversalTime();
                student.ScanDate = DateTime.Now.ToUniversalTime();
                student.Attendant = true;
                // AddStudent's INSERT replaces the row that GetStudent just found.
                AddStudent(matrikelnummer, student);
            }
        }
        public bool StudentExists(int matrikelnummer)
        {
            DataSet result = engine.executeQuery(String.Format("Select Count(*) as count From Student Where matrikelnummer = '{0}';", esc(matrikelnummer.ToString())));
            return (Convert.ToInt32(result.Tables[0].Rows[0].Field<Int64>("count")) > 0);
        }

        public ExcelFormat GetExcelFormat(string id)
        {
            DataSet ds = engine.executeQuery(String.Format("Select * From ExcelFormat Where name='{0}'", esc(id)));

            DataRowCollection rows = ds.Tables[0].Rows;

            if (rows.Count == 0)
                return null; //none found

            return new ExcelFormat(rows[0]);
        }

        public void DeleteAllExcelFormats()
        {
            // Removes every stored format; SettingsPage.readFromGUI calls this before inserting
            // its grid rows again.
            engine.executeNonQuery("Delete From ExcelFormat;");
        }

        public bool ExcelFormatExists(string id)
        {
            // Runs the same query as GetExcelFormat, but only whether any row came back matters.
            DataSet ds = engine.executeQuery(String.Format("Select * From ExcelFormat Where name='{0}'", esc(id)));

            return ds.Tables[0].Rows.Count > 0;
        }

        public void AddExcelFormat(string id, ExcelFormat format)
        {
            // Uses toSQL's positional tuple without a column list. SettingsPage.readFromGUI calls
            // this once per grid row.
            engine.executeNonQuery(String.Format("Insert Into ExcelFormat Values {0}", format.toSQL(id)));
        }
    }
}
