/*
 * Writes two A4 reports about the Exam singleton into a folder: a two-column table of counts and
 * scan times, and a numbered list of the students a predicate selects. Both build the file name
 * from Exam.GenerateFileName plus a suffix and replace characters a file name cannot hold. Both
 * attach a PageHandler before opening the document. PageHandler draws a header line and a footer
 * on each page. It keeps one template into which the writer's page number at close is written, so
 * every "Seite n von" footer shows that same number. Font, margins and header colour are static
 * fields shared by both reports.
 */
using Anwesenheitsprüfung.Controller;
using Anwesenheitsprüfung.Model;
using System;
using System.IO;
using System.Windows.Controls;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Anwesenheitsprüfung.Engine
{
    class PDFGenerator
    {
        /// <summary>
        /// Times Roman at 8 points is used for all table cells and handed to PageHandler, whose
        /// header and footer use its base font at the same size.
        /// </summary>
        static iTextSharp.text.Font font = new iTextSharp.text.Font(iTextSharp.text.Font.FontFamily.TIMES_ROMAN, 8);
        /// <summary>
        /// 20 mm on every side, converted to points: 20 × 72 / 25.4 ≈ 56.7.
        /// </summary>
        static float margin = iTextSharp.text.Utilities.MillimetersToPoints(20);
        /// <summary>
        /// Fill for the header and sum rows: the GlobalConsts colour with alpha 200 of 255.
        /// </summary>
        static BaseColor cydavikGreenBase = new BaseColor(GlobalConsts.CYDAVIK_GREEN.R, GlobalConsts.CYDAVIK_GREEN.G, GlobalConsts.CYDAVIK_GREEN.B, 200);

        /// <summary>
        /// Replaces each character that may not appear in a file name with '_', path separators
        /// included, which is why it runs on the file name alone and not on savepath: "A/B_X.pdf"
        /// becomes "A_B_X.pdf".
        /// </summary>
        private static string ReplaceInvalidPathChars(string s)
        {
            string result = s;
            char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();

            foreach (char ic in invalidChars)
            {
                result = result.Replace(ic, '_');
            }

            return result;
        }

        /// <summary>
        /// Hours come from TotalHours cut to a whole number, so a span over a day keeps counting
        /// hours: 1 day 2 h 5 min 3 s gives "26 Stunden 5 Minuten 3 Sekunden".
        /// </summary>
        private static string FormatTimeSpan(TimeSpan time)
        {
            return String.Format("{0} Stunden {1} Minuten {2} Sekunden", (int)time.TotalHours, time.Minutes, time.Seconds);
        }

        // this method is called if the print statistics button was pressed
        public static void GenerateStatisticsPDF(String savepath)
        {
            // create Document

            Document document = new Document(PageSize.A4, margin, margin, margin, margin);

            /****** FileNameSaving ********/
            PdfWriter pdfWriter;

            String filename = ReplaceInvalidPathChars(Exam.Instance.GenerateFileName() + "_" + "Statistik" + ".pdf");

            // FileMode.Create overwrites a file of the same name, and the folder in savepath must
            // already exist; with CloseStream set, document.Close also closes this stream.
            pdfWriter = PdfWriter.GetInstance(document, new FileStream(savepath + "\\" + filename, FileMode.Create));
            pdfWriter.SetFullCompression();
            pdfWriter.CloseStream = true;
            // The handler is attached before Open because its OnOpenDocument sets the content byte
            // and template that every OnEndPage uses; attached later, those fields would stay
            // null.
            pdfWriter.PageEvent = new PageHandler("Statistiken der Anwesenheitsprüfung", font);

            document.Open();
            document.NewPage();

            // here are the relative widths of each column
            float[] WidthCol = new float[2] { 2f, 3f };

            // here the table will be created
            PdfPTable table = new PdfPTable(2);
            table.HeaderRows = 0;

            table.SetWidths(WidthCol);

            table.WidthPercentage = 100;
            
            // Both ends come from scan times of attendant students and fall back to Datum when
            // nobody attended, so the duration is then zero.
            TimeSpan examDuration = Exam.Instance.LastScan - Exam.Instance.EarliestScan;
            string avgScanTimeTotal = FormatTimeSpan(examDuration);
            string avgScanTimeStudent;
            // With no attendants the long division by zero throws and the cell shows " - ";
            // otherwise 30 minutes over 10 attendants gives "0 Stunden 3 Minuten 0 Sekunden".
            try {
                avgScanTimeStudent = FormatTimeSpan(new TimeSpan(examDuration.Ticks / Exam.Instance.AttendantStudentCount));
            } catch {
                avgScanTimeStudent = " - ";
            }

            // Labels pair with table_content by index, so both arrays must keep the same length
            // and order; the empty entry marks where the first table ends.
            String[] table_header = {
                "Angemeldete Studenten",
                "Anwesende Studenten",
                "Abwesende Studenten",
                "Nicht angemeldete Studenten", "",
                "Scan begonnen",
                "Scan abgeschlossen",
                "Scandauer",
                "Durchschnittl. Scandauer pro Student"
            };

            String[] table_content = {
                Exam.Instance.TotalStudentCount.ToString(),
                Exam.Instance.AttendantStudentCount.ToString(),
                Exam.Instance.NotAttendantStudentCount.ToString(),
                Exam.Instance.NotSignedInStudentCount.ToString(), "",
                Exam.Instance.EarliestScan.ToString(),
                Exam.Instance.LastScan.ToString(),
                avgScanTimeTotal, avgScanTimeStudent
            };


            var phrase = new Paragraph("\n\n");

            document.Add(phrase);

            for (int i = 0; i < table_header.Length; i++)
            {

                // left cell
                PdfPCell leftCell = new PdfPCell();

                leftCell.Phrase = new Phrase(table_header[i], font);

                // right cell
                PdfPCell rightCell = new PdfPCell();
                rightCell.Phrase = new Phrase(table_content[i], font);

                // An empty label adds the table built so far and some blank lines, then starts a
                // new table with the same layout; the empty pair itself becomes the first row of
                // that new table.
                if (table_header[i] == "") {
                    document.Add(table);

                    var phrase1 = new Paragraph("\n\n\n");
                    document.Add(phrase1);
                    
                    table = new PdfPTable(2);
                    table.HeaderRows = 0;

                    table.SetWidths(WidthCol);
                    table.WidthPercentage = 100;
                }

                table.AddCell(leftCell);
                table.AddCell(rightCell);
            }

            document.Add(table);
            // Close fires PageHandler.OnCloseDocument, which writes the page number into the
            // template, and then closes the file.
            document.Close();
            document = null;
        }

        /// <summary>
        /// Lists each student for whom predicate returns true; fileNameExtra goes into the file
        /// name and, followed by "Studenten", into the page header.
        /// </summary>
        public static void GenerateStudentListPDF(String savepath, Predicate<Student> predicate, String fileNameExtra)
        {
            // create Document

            Document document = new Document(PageSize.A4, margin, margin, margin, margin);

            /****** FileNameSaving ********/
            PdfWriter pdfWriter;

            String filename = ReplaceInvalidPathChars(Exam.Instance.GenerateFileName() + "_" + fileNameExtra  + ".pdf");

            pdfWriter = PdfWriter.GetInstance(document, new FileStream(savepath + "\\" + filename, FileMode.Create));
            pdfWriter.SetFullCompression();
            pdfWriter.CloseStream = true;
            pdfWriter.PageEvent = new PageHandler(fileNameExtra + " Studenten", font);

            document.Open();
            document.NewPage();

            string[] tokens = Student.Tokens;

            // here are the relative widths of each column
            float[] WidthCol = new float[8] { 1.2f, 2.2f, 8f, 2.5f, 5f, 5f, 2f, 2.7f};

            // The widths array has eight entries for tokens.Length + 2 columns, so it fits only
            // when Student.Tokens has six; center holds 0 for every column, which iText reads as
            // left alignment.
            int[] center = new int[8];

            // here the table will be created
            PdfPTable table = new PdfPTable(tokens.Length + 2);
            // The first row, the green header, is repeated at the top of each page.
            table.HeaderRows = 1;

            table.SetWidths(WidthCol);

            table.WidthPercentage = 100;

            // A row that does not fit on the page is moved to the next one, and split only when it
            // is taller than a whole page.
            table.SplitLate = true;
            table.SplitRows = true;

            //table will have headerrow
            PdfPCell cell = new PdfPCell();
            cell.BackgroundColor = cydavikGreenBase;
            cell.Phrase = new Phrase("Nr.", font);
            table.AddCell(cell);

            cell = new PdfPCell();
            cell.BackgroundColor = cydavikGreenBase;
            cell.Phrase = new Phrase("Matr.", font);
            table.AddCell(cell);

            foreach (string token in tokens)
            {
                cell = new PdfPCell();
                cell.BackgroundColor = cydavikGreenBase;
                cell.Phrase = new Phrase(token, font);
                table.AddCell(cell);
            }

            // i counts only listed students; it numbers the rows, picks the stripe colour (row 1
            // white, row 2 grey) and ends up as the total in the sum row.
            int i = 0;

            // Keys are sorted as strings, not numbers, so "100" comes before "99".
            foreach (String matrikelnummer in Exam.Instance.SortedMatrikelnummern)
            {
                Student student = Exam.Instance.GetStudent(matrikelnummer);
                if (predicate(student))
                {
                    BaseColor grey = new BaseColor(235, 235, 235);
                    i += 1;
                    cell = new PdfPCell();
                    cell.Phrase = new Phrase(i + "", font);
                    cell.BackgroundColor = i % 2 == 0 ? grey : BaseColor.WHITE;
                    table.AddCell(cell);
                    
                    cell = new PdfPCell();
                    cell.Phrase = new Phrase(matrikelnummer + "", font);
                    cell.BackgroundColor = i % 2 == 0 ? grey : BaseColor.WHITE;
                    table.AddCell(cell);

                    for (int k = 0; k < tokens.Length; k++) {
                        cell = new PdfPCell();
                        cell.HorizontalAlignment = center[k];
                        // The cell text comes from the Student indexer with the same token that
                        // labels the column above it.
                        cell.Phrase = new Phrase(student[tokens[k]], font);
                        cell.BackgroundColor = i % 2 == 0 ? grey : BaseColor.WHITE;
                        table.AddCell(cell);                
                    }
                }
            }

            // The sum row puts "Summe:" across Nr. and Matr. and the count across all token
            // columns, 2 + tokens.Length cells' width, so it fills exactly one row.
            cell = new PdfPCell();
            cell.Colspan = 2;
            cell.BackgroundColor = cydavikGreenBase;
            cell.Phrase = new Phrase("Summe:", font);
            table.AddCell(cell);

            cell = new PdfPCell();
            cell.Colspan = tokens.Length;
            cell.BackgroundColor = cydavikGreenBase;
            cell.Phrase = new Phrase(i + "", font);
            table.AddCell(cell);


            document.Add(table);

            document.Close();
            document = null;
        }


    }

    // handle repititive stuff (header and footer)
    public class PageHandler : PdfPageEventHelper
    {
        /// <summary>
        /// Direct content of the writer, set in OnOpenDocument; text drawn on it lies over the page
        /// content.
        /// </summary>
        PdfContentByte cb;

        // we will put the final number of pages in a template
        PdfTemplate template;

        /// <summary>
        /// Exam.Instance is read once here, so the header shows the exam that was current when the
        /// handler was created.
        /// </summary>
        Exam exam;

        String fileName;
        Font font;

        DateTime PrintTime = DateTime.Now;

        public PageHandler(String fileName, Font font)
        {
            exam = Exam.Instance;
            this.fileName = fileName;
            this.font = font;
        }

        // we override the overridden methods
        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            try
            {
                PrintTime = DateTime.Now;
                cb = writer.DirectContent;
                // A 50 by 50 point template reserves the space where the page number is drawn once
                // the document closes.
                template = cb.CreateTemplate(50, 50);
            }
            catch (DocumentException de)
            {
                Console.WriteLine(de.ToString());
            }
            catch (IOException ioe)
            {
                Console.WriteLine(ioe.ToString());
            }
        }

        /// <summary>
        /// Runs after each page: the header line sits 40 points in from the left and top edges; 30
        /// points above the bottom edge come the page number on the left and the creation time
        /// right-aligned 40 points from the right.
        /// </summary>
        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);
            // oben Links
            Rectangle r = document.PageSize;
            cb.SetColorFill(BaseColor.BLACK);
            cb.BeginText();
            cb.SetFontAndSize(font.GetCalculatedBaseFont(false), 8);
            cb.SetTextMatrix(r.GetLeft(40), r.GetTop(40));
            cb.ShowText(exam.Datum.ToShortDateString() + " - " + fileName + " - " + exam.GetInformation());
            cb.EndText();

            // unten Links
            int pageN = writer.PageNumber;
            String text = "Seite " + pageN + " von ";
            // Width of "Seite n von " at the 8 points used below, so the template starts exactly
            // where that text ends.
            float length = font.GetCalculatedBaseFont(false).GetWidthPoint(text, 8);
            cb.SetColorFill(BaseColor.BLACK);
            cb.BeginText();
            cb.SetFontAndSize(font.GetCalculatedBaseFont(false), 8);
            cb.SetTextMatrix(r.GetLeft(40), r.GetBottom(30));
            cb.ShowText(text);
            cb.EndText();

            // Every page adds the same template object, so the one number written on close appears
            // in all footers.
            cb.AddTemplate(template, r.GetLeft(40) + length, r.GetBottom(30));

            // unten Rechts
            cb.BeginText();
            cb.SetFontAndSize(font.GetCalculatedBaseFont(false), 8);
            cb.ShowTextAligned(PdfContentByte.ALIGN_RIGHT, "Erstellt am " + PrintTime.ToString(), r.GetRight(40), r.GetBottom(30), 0);
            cb.EndText();
        }

        /// <summary>
        /// Writes writer.PageNumber at close time into the template at its origin, which sits on
        /// the footer baseline right after "Seite n von ".
        /// </summary>
        public override void OnCloseDocument(PdfWriter writer, Document document)
        {
            base.OnCloseDocument(writer, document);
            template.BeginText();
            template.SetFontAndSize(font.GetCalculatedBaseFont(false), 8);
            template.SetTextMatrix(0, 0);
            template.ShowText("" + writer.PageNumber);
            template.EndText();
        }


    }
}
