/*
 * Writes the exam's outputs to disk. One method writes the PDF reports into the report folder, and
 * the other writes an .xls backup of all students into the backup folder. Each method creates its
 * folder first if needed.
 */
using Anwesenheitsprüfung.Model;
using Anwesenheitsprüfung.Model.Settings_Files;
using System.IO;

namespace Anwesenheitsprüfung.Controller
{
    class Evaluator
    {
        public static void ExportReportPDF()
        {

            var folderpath = DataGenerator.ReportPath;

            if (!Directory.Exists(folderpath)) Directory.CreateDirectory(folderpath);

            // Three student lists are written, filtered as all, present and absent, and each is
            // labelled with the last argument; a statistics PDF follows.
            PDFGenerator.GenerateStudentListPDF(folderpath, s => true, "Alle");
            PDFGenerator.GenerateStudentListPDF(folderpath, s => s.Attendant, "Anwesende");
            PDFGenerator.GenerateStudentListPDF(folderpath, s => !s.Attendant, "Abwesende");
            PDFGenerator.GenerateStatisticsPDF(folderpath);
        }

        public static void ExportBackupXls()
        {

            var folderpath = DataGenerator.BackupPath;

            if (!Directory.Exists(folderpath)) Directory.CreateDirectory(folderpath);

            var filepath = folderpath + "\\backup_" + DataGenerator.GenerateFileNameForPDFFiles + ".xls";

            // An old backup for the same exam is removed, so WriteFile starts from a new file in
            // which it creates table1.
            if (File.Exists(filepath)) File.Delete(filepath);


            var dt = DataGenerator.GenerateDataTableFromStudents();

            ExcelTreiber.WriteFile(dt, filepath);

        }

       
        


    }
}
