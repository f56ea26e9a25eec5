/*
 * Holds one student's record and converts it to and from the database's Student table. The DataRow
 * constructor reads columns by their table names. toSQL builds a value tuple in the same column
 * order, with the key passed in because it is not kept on the object.
 */
using Anwesenheitsprüfung.Controller;
using System;
using System.Data;

namespace Anwesenheitsprüfung.Model
{
    public class Student
    {
        public Student() { }

        public Student(System.Data.DataRow row )
        {
            try
            {
                // Text columns that are NULL come back as null. An Int64 column that is NULL
                // throws, which stops the reading here.
                FirstName = row.Field<string>("firstname");
                LastName = row.Field<string>("lastname");
                Comment = row.Field<string>("comment");
                PoVersion = row.Field<string>("poversion");
                // Flags are stored as integers, and any value above 0 counts as true.
                Attendant = row.Field<Int64>("attendant") > 0;
                SignedIn = row.Field<Int64>("signedin") > 0;
                var scandate = row.Field<Int64>("scandate");
                var modifieddate = row.Field<Int64>("modifieddate");
                // Both timestamps are stored as Unix seconds.
                ScanDate = DataGenerator.UnixTimeStampToDateTime(scandate);
                DateModified = DataGenerator.UnixTimeStampToDateTime(modifieddate);
                
                

            }
            catch(Exception ex)
            {
                // A failure is only logged, so properties set before it keep their values and the
                // rest stay at their defaults.
                Console.WriteLine("[Student.cs] " + ex.Message);
            }

           
                
        
        }

       
        public String FirstName { get; set; }
        public String LastName { get; set; }
        public String Comment { get; set; }
        public String PoVersion { get; set; }

        public Boolean Attendant { get; set; }
        public Boolean SignedIn { get; set; }

        public DateTime ScanDate { get; set; }
        public DateTime DateModified { get; set; }

        public String toSQL(int matrikelnummer, Boolean modified)
        {
            // Passing modified stamps the current UTC time as the change time; otherwise the
            // loaded DateModified is kept.
            DateTime time = modified ? DateTime.Now.ToUniversalTime() : DateModified;
            // Text is quoted and escaped, while numbers stay unquoted. For example, 123 with first
            // name "A", last name "B", a null comment, PO "P", present, not registered and a scan
            // at the epoch gives (123, 'A', 'B', '', 'P', 1, 0, 0, t), where t is the change time
            // in seconds.
            return string.Format("({0}, '{1}', '{2}', '{3}', '{4}', {5}, {6}, {7}, {8})", 
                DataGenerator.SQLEscape(matrikelnummer.ToString()),
                DataGenerator.SQLEscape(FirstName),
                DataGenerator.SQLEscape(LastName),
                DataGenerator.SQLEscape(Comment),
                DataGenerator.SQLEscape(PoVersion),
                DataGenerator.SQLEscape(Convert.ToInt16(Attendant).ToString()),
                DataGenerator.SQLEscape(Convert.ToInt16(SignedIn).ToString()),
                DataGenerator.SQLEscape(DataGenerator.DateTimeToUnixTimestamp(ScanDate).ToString()),
                DataGenerator.SQLEscape(DataGenerator.DateTimeToUnixTimestamp(time).ToString())
                );
        }

      






    }
}
