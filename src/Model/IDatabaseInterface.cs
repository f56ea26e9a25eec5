using System;
using System.Collections.Generic;
using Student = Anwesenheitsprüfung.Model.Student;

namespace Anwesenheitsprüfung.Model
{
    /// <summary>
    /// Generic interface for studentdatabase access.
    /// </summary>
    public interface IDatabaseInterface
    {
        #region Method signatures
        /// <summary>
        /// Add a new student to the database.
        /// </summary>
        void AddStudent(int matrikelnummer, Student student);


        /// <summary>
        /// Delete a single student from the database.
        /// </summary>
        void DeleteStudent(int matrikelnummer);

        /// <summary>
        /// Delete ALL students from the database. (Mainly used for reset)
        /// </summary>
        void DeleteAllStudents();


        /// <summary>
        /// Keyed by matriculation number and sorted ascending. The PDF student list relies on this
        /// order for its row numbering.
        /// </summary>
        SortedDictionary<int, Student> AllStudents { get; }



        /// <summary>
        /// Fetch a student by Matrikelnummer.
        /// </summary>
        Student GetStudent(int matrikelnummer);


        /// <summary>
        /// Mark a student as attendant.
        /// </summary>
        void MarkStudentAsAttendent(int matrikelnummer);




        /// <summary>
        /// Database getter: returns the latest scan date.
        /// </summary>
        DateTime LastestScan { get; }

        /// <summary>
        /// Database getter: returns the oldest scan date.
        /// </summary>
        DateTime OldestScan { get; }

        /// <summary>
        /// Database getter: returns the count of students with Anwesend = false .
        /// </summary>
        int NotAttendantStudentCount { get; }

        /// <summary>
        /// Database getter: returns the count of students with Angemeldet = false .
        /// </summary>
        int NotSignedInStudentCount { get; }

        /// <summary>
        /// Database getter: returns the count of students with Anwesend= true.
        /// </summary>
        int AttendantStudentCount { get; }

        /// <summary>
        /// Database getter: count of all students in database.
        /// </summary>
        int TotalStudentCount { get; }



        /// <summary>
        /// Check if a student with given matrikelnummer exists.
        /// </summary>
        bool StudentExists(int matrikelnummer);

        /// <summary>
        /// Get a sorted list of all Matrikelnummern in database. (ascending asc)
        /// </summary>
        List<int> SortedMatrikelnummern { get; }

        int LatestStudent { get;  }

        /// <summary>
        /// Checks if student is attendant.
        /// </summary>
        bool StudentIsAttendant(int matrikelnummer);
        #endregion

        #region ExcelFormat
        /// <summary>
        /// Get a ExcelFormat by Format name
        /// </summary>
        ExcelFormat GetExcelFormat(string formatname);

        /// <summary>
        /// Get all ExcelFormats
        /// </summary>
        Dictionary<string, ExcelFormat> AllExcelFormats { get; }

        /// <summary>
        /// Delete all ExcelFormats
        /// </summary>
        void DeleteAllExcelFormats();

        /// <summary>
        /// Checks if there is an ExcelFormat by the given format name
        /// </summary>
        bool ExcelFormatExists(string formatname);

        /// <summary>
        /// Adds an ExcelFormat
        /// </summary>
        void AddExcelFormat(string formatname, ExcelFormat formatspecification);

        /// <summary>
        /// Adds default ExcelFormat
        /// </summary>
        void InsertDefaultExcelFormat();
        #endregion
    }
}
