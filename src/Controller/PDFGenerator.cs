/*
 * Builds two kinds of A4 PDF reports with iTextSharp: a statistics sheet of attendance counts and
 * scan times, and a numbered table of the students that pass a caller-given predicate. Both name
 * the output file from DataGenerator's generated name plus a suffix, with characters that are
 * invalid in file names replaced, and write it into the given folder, overwriting any file of that
 * name. Each document gets a PageHandler as its page event, which draws a header and a "Seite n
 * von N" footer on every page. N is written only when the document closes, into a template that
 * every page's footer already references. All figures are read from the SQLiteDatabaseInterface
 * singleton at generation time.
 */
using System;
using System.IO;
using System.Windows;

using iTextSharp.text;
using iTextSharp.text.pdf;

using Anwesenheitsprüfung.Model;

namespace Anwesenheitsprüfung.Controller
{
    static class PDFGenerator
    {
        /// <summary>
        /// Replaces every character that Path.GetInvalidFileNameChars lists with an underscore, so
        /// "a/b:c.pdf" becomes "a_b_c.pdf". Callers apply it to the file name alone, before joining
        /// it to the folder, because the backslash separator is itself an invalid file-name
        /// character.
        /// </summary>
        private static string ReplaceInvalidPathChars(string s)
        {
            string str = s;
            char[] invalidPathChars = Path.GetInvalidFileNameChars();

            foreach (char invalidPathChar in invalidPathChars)
            {
                str = str.Replace(invalidPathChar, '_');
            }
            return str;
        }


        /// <summary>
        /// Shared by every text cell of both reports and passed to PageHandler for the header and
        /// footer.
        /// </summary>
        private static Font font = new Font(Font.TIMES_ROMAN, 8);

        /// <summary>
        /// 20 mm converted to points, used for all four page margins.
        /// </summary>
        private static float margin = Utilities.MillimetersToPoints(20);

        /// <summary>
        /// Header and sum-row fill: the configured green at alpha 200.
        /// </summary>
        private static BaseColor cydavikGreenBase = new BaseColor(Model.Settings_Files.Constants.Default.CYDAVIK_GREEN.R
                                                            , Model.Settings_Files.Constants.Default.CYDAVIK_GREEN.G
                                                            , Model.Settings_Files.Constants.Default.CYDAVIK_GREEN.B
                                                            , 200);



        /// <summary>
        /// Hours come from TotalHours cast to int, so durations over a day keep counting up: 1 day
        /// 2 h 3 min 4 s gives "26 Stunden 3 Minuten 4 Sekunden".
        /// </summary>
        static string FormatTimeSpan(TimeSpan time)
        {
            return string.Format("{0} Stunden {1} Minuten {2} Sekunden", (int)time.TotalHours, time.Minutes, time.Seconds);
        }


        public static void GenerateStatisticsPDF(string savepath)
        {
            Document document = new Document(PageSize.A4, margin, margin, margin, margin);
            PdfWriter writer;
            string completePath = ReplaceInvalidPathChars(DataGenerator.GenerateFileNameForPDFFiles +"_Statistik.pdf");
            // CloseStream below makes the writer own this FileStream, so document.Close also
            // closes the file.
            writer = PdfWriter.GetInstance(document, new FileStream(savepath + "\\" + completePath, FileMode.Create));

            writer.SetFullCompression();
            writer.CloseStream = true;            
            // Must be set before document.Open, because PageHandler creates its page-count
            // template in OnOpenDocument.
            writer.PageEvent = new PageHandler("Statistiken der Anwesenheitsprüfung", font);

            document.Open();
            document.NewPage();

            //- Initialize Table Area -

            float[] widths = new float[] { 2f, 3f };
            PdfPTable table = new PdfPTable(2);
            table.HeaderRows = 0;
            table.SetWidths(widths);
            table.WidthPercentage = 100;

            TimeSpan difference = SQLiteDatabaseInterface.Instance.LastestScan - SQLiteDatabaseInterface.Instance.OldestScan;
            string scanDurationString = FormatTimeSpan(difference);
            string avgScanDurationPerStudentString;
            try
            {
                // Average per attendant student: 2 hours over 4 students gives 30 minutes. Any
                // exception here, such as the division by zero when no student is attendant,
                // yields " - " instead.
                avgScanDurationPerStudentString = FormatTimeSpan(new TimeSpan(difference.Ticks / SQLiteDatabaseInterface.Instance.AttendantStudentCount));
            }
            catch
            {
                avgScanDurationPerStudentString = " - ";
            }
            
            // Names and values are parallel arrays matched by index. An empty name marks a section
            // break that splits the output into two tables.
            string[] statisticsDataNames = {"Angemeldete Studenten"
                , "Anwesende Studenten"
                , "Abwesende Studenten"
                , "Nicht angemeldete Studenten", ""
                , "Scan begonnen"
                , "Scan abgeschlossen"
                , "Scandauer"
                , "Durchschnittl. Scandauer pro Student" };

            string[] statistiksDataValues = {SQLiteDatabaseInterface.Instance.TotalStudentCount.ToString()
                , SQLiteDatabaseInterface.Instance.AttendantStudentCount.ToString()
                , SQLiteDatabaseInterface.Instance.NotAttendantStudentCount.ToString()
                , SQLiteDatabaseInterface.Instance.NotSignedInStudentCount.ToString(), ""
                , SQLiteDatabaseInterface.Instance.OldestScan.ToLocalTime().ToString()
                , SQLiteDatabaseInterface.Instance.LastestScan.ToLocalTime().ToString()
                , scanDurationString
                , avgScanDurationPerStudentString };



            document.Add(new iTextSharp.text.Paragraph("\n\n")); //add some space to the table

            for (int x = 0; x < statisticsDataNames.Length; x++)
            {
                PdfPCell nameCell = new PdfPCell();
                nameCell.Phrase = new iTextSharp.text.Phrase(statisticsDataNames[x], font);
                PdfPCell valueCell = new PdfPCell();
                valueCell.Phrase = new iTextSharp.text.Phrase(statistiksDataValues[x], font);


                // At a blank name the table built so far is written, spacing is added and a fresh
                // table starts. The blank name and value cells are then added to that new table,
                // so it opens with an empty row.
                if (string.IsNullOrWhiteSpace(statisticsDataNames[x]))
                {
                    document.Add(table);
                    document.Add(new iTextSharp.text.Paragraph("\n\n\n")); //add some space to the table
                    table = new PdfPTable(2);
                    table.HeaderRows = 0;
                    table.SetWidths(widths);
                    table.WidthPercentage = 100;
                }


                table.AddCell(nameCell);
                table.AddCell(valueCell);
            }
            // Writes the table holding the entries after the last break.
            document.Add(table);

            //***** ENTERING DATA INTO FILE *****
            document.Close();
            document = null;
        }

        /// <summary>
        /// fileNameExtra serves both as the file-name suffix and, followed by " Studenten", as the
        /// page header title.
        /// </summary>
        public static void GenerateStudentListPDF(string savepath, Predicate<Student> predicate, string fileNameExtra)
        {
            //- FILE CREATION AND INITIALIZATION -
            Document document = new Document(PageSize.A4, margin, margin, margin , margin);
            PdfWriter writer;
            string completePath = ReplaceInvalidPathChars(DataGenerator.GenerateFileNameForPDFFiles + "_" + fileNameExtra + ".pdf");

            writer = PdfWriter.GetInstance(document, new FileStream(savepath + "\\" + completePath, FileMode.Create));

            writer.SetFullCompression();
            writer.CloseStream = true;
            writer.PageEvent = new PageHandler( fileNameExtra + " Studenten", font);

            document.Open();
            document.NewPage();

            //- Initialize Table Area -

            string[] tokens = DataGenerator.StudentTokens;

            // SetWidths needs exactly one width per column, and the table has tokens.Length + 2
            // columns, so these eight widths fit only when StudentTokens has six entries.
            float[] widths = new float[] { 1.2f, 2.2f, 8f, 2.5f, 5f, 5f, 2, 2.7f };
            // Every entry stays at the int default 0. It is applied as the horizontal alignment of
            // each token cell, indexed by token position.
            int[] alignments = new int[widths.Length];

            PdfPTable table = new PdfPTable(tokens.Length + 2); //Here we need a dynamically allocated variable for column numbers
            // The first row, built below from "Nr.", "Matr." and the tokens, is marked as the
            // header that repeats on each new page.
            table.HeaderRows = 1;
            table.SetWidths(widths);
            table.WidthPercentage = 100;
            table.SplitLate = true;
            table.SplitRows = true;

            //- Generate Table Header -
            PdfPCell row = new PdfPCell();

            row.BackgroundColor = cydavikGreenBase;

            row.Phrase = new iTextSharp.text.Phrase("Nr.", font);
            table.AddCell(row);

            row = new PdfPCell();
            row.BackgroundColor = cydavikGreenBase;
            row.Phrase = new iTextSharp.text.Phrase("Matr.", font);
            table.AddCell(row);

            foreach (string token in tokens)
            {
                row = new PdfPCell();
                row.BackgroundColor = cydavikGreenBase;
                row.Phrase = new iTextSharp.text.Phrase(token, font);
                table.AddCell(row);
            }

            //***** ENTERING DATA INTO FILE *****
            int n = 0;
            var studentList = SQLiteDatabaseInterface.Instance.AllStudents;
            // SortedDictionary enumerates keys in ascending order, so rows follow matriculation
            // number. n counts only students that pass the predicate and gives their row numbers
            // 1..n.
            foreach (int matnr in studentList.Keys)
            {
                Student student = studentList[matnr];
                if (predicate(student))
                {
                    BaseColor grey = new BaseColor(235, 235, 235);
                  
                    n++;
                    row = new PdfPCell();
                    row.Phrase = new iTextSharp.text.Phrase(n.ToString(), font);
                    // Rows alternate by n: odd rows are white and even rows light grey.
                    row.BackgroundColor = (n % 2 == 0) ? grey : BaseColor.White;
                    table.AddCell(row);


                    row = new PdfPCell();
                    row.Phrase = new iTextSharp.text.Phrase(matnr.ToString(), font);
                    row.BackgroundColor = (n % 2 == 0) ? grey : BaseColor.White;
                    table.AddCell(row);
                    
                    
                    for (int i = 0; i < tokens.Length ; i++)
                    {
                        row = new PdfPCell();
                        row.HorizontalAlignment = alignments[i];
                        row.Phrase = new iTextSharp.text.Phrase(DataGenerator.GetFieldFromStudent(student, tokens[i]), font);
                        row.BackgroundColor = (n % 2 == 0) ? grey : BaseColor.White;
                        table.AddCell(row);
                    }
                    
                }
            }

            //- Add summ field -
            row = new PdfPCell();
            // The two-column label plus a cell spanning tokens.Length columns together fill
            // exactly one full row.
            row.Colspan = 2;
            row.BackgroundColor = cydavikGreenBase;
            row.Phrase = new iTextSharp.text.Phrase("Summe:", font);
            table.AddCell(row);
            row = new PdfPCell();
            row.Colspan = tokens.Length;

            row.BackgroundColor = cydavikGreenBase;
            row.Phrase = new iTextSharp.text.Phrase(n.ToString(), font);
            table.AddCell(row);

            document.Add(table);

            //***** ENTERING DATA INTO FILE *****
            document.Close();
            document = null;
        }

    }

    /// <summary>
    /// Page event that draws header and footer text straight onto each page's content. It keeps the
    /// writer's direct content and one shared template from document open until close.
    /// </summary>
    public class PageHandler : PdfPageEventHelper
    {
        PdfContentByte cb;
        PdfTemplate template;

        string fileName;
        Font font;

        /// <summary>
        /// Reset in OnOpenDocument. This timestamp appears as "Erstellt am" on every page.
        /// </summary>
        DateTime PrintTime = DateTime.Now;

        public PageHandler(string fileName, Font font)
        {
            this.fileName = fileName;
            this.font = font;
        }

        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            try
            {
                PrintTime = DateTime.Now;

                cb = writer.DirectContent;
                // Placeholder for the total page count. Each page embeds it in OnEndPage, and its
                // text is written only in OnCloseDocument, once the count is known.
                template = cb.CreateTemplate(50, 50);
            }
            catch (DocumentException de)
            {
                System.Console.WriteLine(de.ToString());

            }
            catch (System.IO.IOException ioe)
            {
                System.Console.WriteLine(ioe.ToString());
            }
        }

        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);

            Rectangle pageSize = document.PageSize;
            cb.SetColorFill(BaseColor.Black);
            cb.BeginText();
            cb.SetFontAndSize(font.GetCalculatedBaseFont(false), 8);
            // Header line sits 40 pt in from the left and top page edges, inside the 20 mm
            // document margin.
            cb.SetTextMatrix(pageSize.GetLeft(40), pageSize.GetTop(40));
            cb.ShowText(
                Anwesenheitsprüfung.Model.Settings_Files.Exam.Default.Date.ToShortDateString() 
                + " - " + fileName 
                + " - " + DataGenerator.ExamInformationForPDFHeader
                );
            cb.EndText();

            int pageN = writer.PageNumber;
            String text = "Seite " + pageN + " von ";
            // The width of "Seite n von " in 8 pt locates where the template is placed, directly
            // after that text.
            float len = font.GetCalculatedBaseFont(false).GetWidthPoint(text, 8);

            cb.SetColorFill(BaseColor.Black);
            cb.BeginText();
            cb.SetFontAndSize(font.GetCalculatedBaseFont(false), 8);
            cb.SetTextMatrix(pageSize.GetLeft(40), pageSize.GetBottom(30));
            cb.ShowText(text);
            cb.EndText();
            // Draws the still-empty template. The number written into it later shows up on all
            // pages at once.
            cb.AddTemplate(template, pageSize.GetLeft(40) + len, pageSize.GetBottom(30));

            cb.BeginText();
            cb.SetFontAndSize(font.GetCalculatedBaseFont(false), 8);
            // Right-aligned at 40 pt from the right edge, on the same baseline as the page
            // counter.
            cb.ShowTextAligned(PdfContentByte.ALIGN_RIGHT, "Erstellt am " + PrintTime.ToString(), pageSize.GetRight(40), pageSize.GetBottom(30), 0);
            cb.EndText();
        }

        public override void OnCloseDocument(PdfWriter writer, Document document)
        {
            base.OnCloseDocument(writer, document);
            template.BeginText();
            template.SetFontAndSize(font.GetCalculatedBaseFont(false), 8);
            template.SetTextMatrix(0, 0);
            // By this point the writer's page number is one past the last page, so a three-page
            // report reads 4 here and "3" is written.
            template.ShowText("" + (writer.PageNumber - 1));
            template.EndText();
        }
    }

}
