/*
 * Turns stored students and the Exam settings into text and paths. Students are mapped to the
 * display columns named in StudentTokens, and those rows make the table that the backup export
 * writes. Exam values give file names, a PDF header line and a regex that reads exam data back out
 * of an import file's name. The paths used by the database and the exports are derived from the
 * settings and the per-user configuration folder. Helpers escape strings for SQL literals and
 * convert between DateTime and Unix seconds.
 */
using Anwesenheitsprüfung.Model;
using Anwesenheitsprüfung.Model.Settings_Files;
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Windows.Media;

namespace Anwesenheitsprüfung.Controller
{
    public static class DataGenerator
    {
        public static string[] StudentTokens
        {
            get
            {
                // A new array is built on every access. Its order fixes the order of columns 1
                // onward in GenerateDataTableFromStudents, after Matrikelnummer in column 0.
                return new string[] { "Name",  "Anwesend", "Scandatum", "Bemerkung", "PO-Version", "Angemeldet" };
            }

        }

        public static string GetFieldFromStudent(Student student, string field)
        {
            // Vorname and Nachname are answered here although StudentTokens does not list them.
            // Any other name, including a different case such as "name", falls through to the
            // empty string at the end.
            switch (field)
            {

                case "Name":

                    return FullNameFromStudent(student);
                   
                case "Vorname":

                    return student.FirstName;
                    

                case "Nachname":

                    return student.LastName;
                    

             
                case "Scandatum":

                    return OutputScanzeitpunktFromStudent(student);
                    
                case "Bemerkung":

                    return student.Comment;
                    
                case "PO-Version":

                    return student.PoVersion;
                    
                case "Anwesend":

                    return OutputAnwesendFromStudent(student);
                  
                case "Angemeldet":

                    return OutputAngemeldetFromStudent(student);
                    

            }

            return "";

        }

        public static string FullNameFromStudent(Student student)
        {
            // A blank part is dropped rather than leaving a stray space: first "A" and last "B"
            // give "A B". A blank first name returns the last name as it is, even when that is
            // blank or null too.
            if (String.IsNullOrWhiteSpace(student.FirstName))
            {
                return student.LastName;
            }
            else if (String.IsNullOrWhiteSpace(student.LastName))
            {
                return student.FirstName;
            }

            return String.Format("{0} {1}", student.FirstName, student.LastName);
        }
        

        public static string OutputScanzeitpunktFromStudent(Student student)
        {
            // Absent students get an empty cell. ScanDate comes from UnixTimeStampToDateTime with
            // an unspecified kind, which ToLocalTime treats as UTC, so the stored seconds show in
            // the machine's local time.
            return student.Attendant ? student.ScanDate.ToLocalTime().ToString() : "";
        }

        public static string OutputAnwesendFromStudent(Student student)
        {
            return student.Attendant ? "Ja" : "";
        }

        public static string OutputAngemeldetFromStudent(Student student)
        {
            return student.SignedIn ? "Ja" : "";
        }

        public static System.Data.DataTable GenerateDataTableFromStudents()
        {
            var dt = new System.Data.DataTable();

            // Columns are added without names, so the header text is held in the first data row
            // instead. ExcelTreiber.WriteFile relies on this: it takes row 0 as the column names
            // and inserts from row 1.
            dt.Columns.Add();


            foreach(var s in StudentTokens)
            {
                dt.Columns.Add();
            }

            var header = dt.NewRow();

            header.SetField(0, "Matrikelnummer");

            for(int i = 0; i < StudentTokens.Length; i++)
            {
                header.SetField(i + 1, StudentTokens[i]);
            }

            dt.Rows.Add(header);

            // Each stored student adds one row after the header, so an empty database yields a
            // table holding only the header row.
            var students = SQLiteDatabaseInterface.Instance.AllStudents;

            foreach(var matrikelnummer in students.Keys)
            {
                var student = students[matrikelnummer];

                var row = dt.NewRow();

                row.SetField(0, matrikelnummer);

                for(int i = 0; i < StudentTokens.Length; i++)
                {
                    String val = GetFieldFromStudent(student, StudentTokens[i]);

                    row.SetField(i + 1, val);
                }

                dt.Rows.Add(row);

            }

            return dt;
        


        }

        public static String AppDataPath
        {
            get
            {
                String path = "";

                try
                {

                    // The folder containing the per-user configuration file serves as the
                    // application's data folder.
                    var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);

                    path = Directory.GetParent(config.FilePath).FullName;

                }
                catch (ConfigurationException e)
                {

                    // When the configuration cannot be loaded, the exception still names the file,
                    // so the same folder is found.
                    path = Directory.GetParent(e.Filename).FullName;
                }

                // The path is worked out and logged anew on every access, and DatabaseFilePath and
                // SQLiteEngine read it several times.
                Console.WriteLine("[DataGenerator] AppDataPath: " + path);

                return path;
            }
        
        }

        public static string BackupPath
        {
            get
            {
                // Both export folders sit under the DataFolder setting, joined with a Windows
                // backslash.
                return Settings.Default.DataFolder + "\\" + Constants.Default.DATA_FOLDER_BACKUP;
            }
        }

        public static String ReportPath
        {
            get{
                return Settings.Default.DataFolder + "\\" + Constants.Default.DATA_FOLDER_REPORTS;
            }
        }

        public static string DatabaseFilePath
        {
            get
            {
                return String.Format("{0}\\database.db", AppDataPath);
            }
        }

        public static Color ConvertColor(System.Drawing.Color c)
        {
            // The alpha channel of c is dropped, and FromRgb yields a fully opaque colour.
            return Color.FromRgb(c.R, c.G, c.B);
        }

       

        public static string ExamInformationForPDFHeader
        {
            get
            {
                // With Modulname M, Modulnummer 7, Pruefer P, Semester S and Termin T, this gives
                // "M (7) - Prüfer: P - Semester: S - Termin: T".
                return  Exam.Default.Modulname + " (" + Exam.Default.Modulnummer + ") - Prüfer: " + Exam.Default.Pruefer + " - Semester: " + Exam.Default.Semester + " - Termin: " + Exam.Default.Termin;
            }
        }

        public static string GenerateFileNameForPDFFiles
        {
            get
            {
       
                // Joins the same five values with underscores, giving "M_7_P_S_T" for the example
                // above. Evaluator builds the backup file name from it.
                return Exam.Default.Modulname + "_" + Exam.Default.Modulnummer + "_" + Exam.Default.Pruefer + "_" + Exam.Default.Semester + "_" + Exam.Default.Termin;

            }
        }

       

        public static String GenerateFileNameRegexFromFilenameexpression
        {

            get
            {
                string fne = Settings.Default.FileNameExpression;

               
                    // Each "[token]" becomes a named group, so "[modulnummer]_[modulname]" turns
                    // into "(?<modulnummer>.*)_(?<modulname>.*)". All other text in the setting
                    // stays regex syntax. Replace is case-sensitive, so tokens must be lowercase
                    // as in ExamTokens.
                    foreach (string token in ExamTokens)
                    {
                   
                        fne = fne.Replace("[" + token + "]", String.Format("(?<{0}>.*)", token));

                    }
               
                // Nothing is anchored, so Regex.Match may find the pattern anywhere in the name. A
                // token missing from the expression leaves its group empty when ExcelImporter
                // reads it.
                return fne + ".*\\.xls";
            }
        }



        public static string[] ExamTokens => new string[] { "modulnummer", "modulname", "datum", "pruefer", "semester", "termin" };

        public static String[] ExcelFormatFields(ExcelFormat f)
        {
            // ExcelImporter reads the result by position: 0 is the number, 1 the first name, 2 the
            // last name and 3 the PO version.
            return new [] { f.Matrikelnummer, f.FirstName, f.LastName, f.POVersion };
        }

        public static string SQLEscape(string input)
        {
            // Doubling each quote keeps a value inside its single-quoted SQL literal: O'Neil
            // becomes O''Neil. A null value becomes an empty literal.
            if (input == null) return "";

            return input.Replace("'", "''");
        }

        public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
        {
            // Fractional seconds are kept: 90.5 gives the epoch plus one and a half minutes. The
            // result's Kind is unspecified.
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            dtDateTime = dtDateTime.AddSeconds(unixTimeStamp);
            return dtDateTime;
        }

        public static long DateTimeToUnixTimestamp(DateTime time)
        {
            DateTime unixTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            // The cast truncates toward zero, so a span of 90.9 seconds gives 90. Kind is ignored
            // in the subtraction, so local and UTC values are treated alike.
            return (long)(time - unixTime).TotalSeconds;

        }

    }
}
