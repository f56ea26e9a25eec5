/*
 * Holds one named column mapping for student imports as four strings. The strings are read from an
 * ExcelFormat table row, written back by toSQL as a positional INSERT tuple, and shown by ToString
 * as a comma-separated list.
 */
using System;
using Anwesenheitsprüfung.Controller;
using System.Data;

namespace Anwesenheitsprüfung.Model
{
    public class ExcelFormat
    {
        public ExcelFormat()
        {
        }

        /// <summary>
        /// Reads the columns by these exact names. Field&lt;string&gt; throws if a column is
        /// missing and yields null for a database NULL.
        /// </summary>
        public ExcelFormat(DataRow row)
        {
            Matrikelnummer = row.Field<string>("matrikelnummer");
            FirstName = row.Field<string>("vorname");
            LastName = row.Field<string>("nachname");
            POVersion = row.Field<string>("poversion");
        }

        public string Matrikelnummer { get; set; }
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string POVersion { get; set; }

        /// <summary>
        /// The id comes first, then the fields in this order. AddExcelFormat's INSERT names no
        /// columns, so this order must match the table's column order.
        /// </summary>
        public string toSQL(string id)
        {
            return String.Format("('{0}', '{1}', '{2}', '{3}', '{4}')", esc(id), esc(Matrikelnummer), esc(FirstName), esc(LastName), esc(POVersion));
        }

        public static ExcelFormat StandardFormat
        {
            get
            {
                // Builds a new object on every read, so a caller can change it without altering
                // the preset.
                return new ExcelFormat()
                {
                    Matrikelnummer = "mtknr",
                    FirstName = "",
                    LastName = "sos.nachname",
                    POVersion = "Feld125",
                };
            }
        }

        public override string ToString()
        {
            string ret = "";
            if (!string.IsNullOrWhiteSpace(Matrikelnummer))
            {
                ret += string.Format("{0}, ", Matrikelnummer);
            }
            if (!string.IsNullOrWhiteSpace(FirstName))
            {
                ret += string.Format("{0}, ", FirstName);
            }
            if (!string.IsNullOrWhiteSpace(LastName))
            {
                ret += string.Format("{0}, ", LastName);
            }
            if (!string.IsNullOrWhiteSpace(POVersion))
            {
                ret += string.Format("{0}, ", POVersion);
            }
            // Drops the trailing ", " left by the last field. For example, "m", null, "n", null
            // builds "m, n, " and returns "m, n", while all-blank fields return "" unchanged.
            return ret.Length >= 2 ? ret.Remove(ret.Length - 2) : ret;
        }

        private static string esc(string input)
        {
            return DataGenerator.SQLEscape(input);
        }
    }
}
