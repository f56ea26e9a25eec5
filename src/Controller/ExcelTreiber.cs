/*
 * Reads and writes .xls workbooks through the Jet OLE DB provider, using SQL text built from
 * strings. ReadFile selects the given columns from the first table the provider lists. WriteFile
 * creates table1 from the first row of a DataTable and inserts each later row. Column names are
 * changed the same way in both directions, so a file written here can be read back with the same
 * field names.
 */
using System;
using System.Data;
using System.Data.OleDb;

namespace Anwesenheitsprüfung.Controller
{
    static class ExcelTreiber
    {

        /// <summary>
        /// Builds a column list for SELECT. Each name is wrapped in backticks, with backticks
        /// inside it replaced by "_" and dots by "#". A blank name becomes an empty literal named
        /// placeholderN, so the columns keep their positions: ["Nr.", "", "Name"] with ", " gives
        /// "`Nr#`, '' as placeholder1, `Name`".
        /// </summary>
        static string mkSQLListString(string sep, string[] list)
        {
            string result = "";

            for (int i = 0; i < list.Length; i++)
            {
                if (!string.IsNullOrWhiteSpace(list[i]))
                {
                    var entry = list[i].Replace("`", "_");
                    entry = entry.Replace(".", "#");

                    entry = ("`" + entry + "`");

                    result += entry;
                }
                else
                {
                    // The index in the alias keeps two blank entries from getting the same column
                    // name.
                    result += "'' as placeholder"  + i;
                }
                // The separator goes only between entries, so nothing trails the last one.
                if (i < list.Length - 1)
                    result += sep;
            }


            return result;
        }

        static string getConnectionString(string filePath)
        {

            var connectionStringBuilder = new OleDbConnectionStringBuilder();
            connectionStringBuilder.Provider = "Microsoft.Jet.OLEDB.4.0";
            connectionStringBuilder.DataSource = filePath;
            // Excel 8.0 selects the .xls workbook format for the Jet provider.
            connectionStringBuilder["Extended Properties"] = "Excel 8.0";

            string connectionString = connectionStringBuilder.ToString();

            Console.WriteLine(@"[ExcelTreiber] " + connectionString);

            return connectionString;
        }

        static string getTableName(string connectionString)
        {

            using (var connection = new OleDbConnection(connectionString))
            {
                connection.Open();
                // The sheet used is whichever appears first in the Tables schema. An empty schema
                // makes Rows[0] throw.
                var sheets = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);

                string tableName = sheets.Rows[0].Field<string>("TABLE_NAME");

                Console.WriteLine("Table name: " + tableName);

                return tableName;
            }

        }

        /// <summary>
        /// Only logs every column schema row of the workbook; the result does not depend on it.
        /// </summary>
        static void printColumnNames(string connectionString)
        {
            using (var connection = new OleDbConnection(connectionString))
            {
                connection.Open();
                var columns = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, null);

                foreach (DataRow row in columns.Rows)
                {
                    foreach (var a in row.ItemArray)
                    {
                        Console.Write(a.ToString() + ", ");
                    }

                    Console.WriteLine();
                }
            }
        }


        public static DataTable ReadFile(string filePath, string[] fieldList)
        {

            var connectionString = getConnectionString(filePath);

            printColumnNames(connectionString);

            string fields = mkSQLListString(", ", fieldList);

            // The command object only supplies its text; the adapter below builds its own command
            // and connection from that text.
            OleDbCommand selectCommand = new OleDbCommand("SELECT " + fields + " FROM [" + getTableName(connectionString) + "]");


            var adapter = new OleDbDataAdapter(selectCommand.CommandText, connectionString);

            Console.WriteLine(fields);

            Console.WriteLine(connectionString);

            Console.WriteLine(selectCommand.CommandText);

            DataSet dsDataSet = new DataSet();
            // Fill opens and closes the connection itself. Result columns follow fieldList order,
            // which is why callers index them by position.
            adapter.Fill(dsDataSet, "data");

            var dataTable = dsDataSet.Tables["data"];

            return dataTable;


        }



        public static void WriteFile(DataTable dataTable, string filePath)
        {
            var connectionString = getConnectionString(filePath);

            using (OleDbConnection objConn = new OleDbConnection(connectionString))
            {
                objConn.Open();


                OleDbCommand cmd = new OleDbCommand();
                cmd.Connection = objConn;

                // Row 0 supplies the column names, so a table with no rows makes this line throw.
                DataRow firstRow = dataTable.Rows[0];

                string createTableString = "CREATE TABLE [table1] (";

                // Each value in the first row must be a string, otherwise the cast throws. Names
                // are changed as mkSQLListString changes them, so ReadFile finds them again.
                foreach (string column in firstRow.ItemArray)
                {
                    createTableString += "`" + column.Replace("`", "_").Replace(".", "#") + "` VARCHAR, ";
                }

                // Removes the ", " left after the last column before the closing parenthesis.
                createTableString = createTableString.TrimEnd(new Char[] { ',', ' ' });

                createTableString += ");";

                Console.WriteLine(@"[ExcelTreiber] " + createTableString);

          
                cmd.CommandText = createTableString;
                cmd.ExecuteNonQuery();

                // Data starts at row 1 because row 0 was used as the header.
                for(int i = 1; i < dataTable.Rows.Count; i++)
                {
                    createTableString = "";

                    DataRow row = dataTable.Rows[i];

                    string insertCommand = "INSERT INTO [table1] VALUES(";

                    foreach (object a in row.ItemArray)
                    {
                        // Strings are escaped and quoted. Any other value, DBNull included, is
                        // written as an empty string, since every column was created as VARCHAR.
                        if(a.GetType() == typeof(String)) insertCommand += ("'" + esc((String)a) + "', ");
                        else insertCommand += "'', ";
                
                    }

                    insertCommand = insertCommand.TrimEnd(new Char[] { ',', ' ' });

                    insertCommand += ");";

                    Console.WriteLine(@"[ExcelTreiber] " + insertCommand);

                    cmd.CommandText = insertCommand;
                    cmd.ExecuteNonQuery();
          
                }
            
            }

        }

        private static String esc(String input)
        {
            // Uses the same quote doubling as the SQL built for the database.
            return DataGenerator.SQLEscape(input);
        }

    }
}
