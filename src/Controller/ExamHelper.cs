/*
 * Resets the stored exam settings to their defaults and saves them.
 */
using Anwesenheitsprüfung.Model;
using Anwesenheitsprüfung.Model.Settings_Files;
using System;

namespace Anwesenheitsprüfung.Controller
{
    public class ExamHelper
    {

        public static void ResetExam()
        {

            // The date is set to MinValue rather than taken from a declared default like the text
            // fields below.
            Exam.Default.Date = DateTime.MinValue;

            Exam.Default.Modulname = (string)Exam.Default.Properties["Modulname"].DefaultValue;

            Exam.Default.Modulnummer = (string)Exam.Default.Properties["Modulnummer"].DefaultValue;

            Exam.Default.Pruefer = (string)Exam.Default.Properties["Pruefer"].DefaultValue;

            Exam.Default.Semester = (string)Exam.Default.Properties["Semester"].DefaultValue;
            
            Exam.Default.Termin = (string)Exam.Default.Properties["Termin"].DefaultValue;

            Exam.Default.Save();

        }
    }
}
