/*
 * Reads and writes workbook sheets through OLE DB by building SQL text. ReadFile builds a
 * connection string and logs the column schema. It then turns the wanted field names into a SELECT
 * list and fills a DataTable from the first table the provider reports; the importer reads that
 * table's cells by column position. WriteFile takes the first DataRow as column names, creates a
 * table of text columns and inserts each further row with positional parameters. Both escape names
 * the same way, so a header written here is found again by the same field name.
 */
using System;
using System.Data;
using System.Data.OleDb;

using Anwesenheitsprüfung.Windows;
using Anwesenheitsprüfung.Controller;

namespace Anwesenheitsprüfung.Engine
{
    /// <summary>
    /// Wrapper für die OLEDB API, um auf Excel-Dateien zuzugreifen.
    /// </summary>
    class ExcelTreiber
    {
        /// <summary>
        /// Joins field names with sep into a SELECT list and keeps one entry per position. For
        /// example, {"Matr.Nr", "", "Name"} gives `Matr#Nr`, '' as placeholder1, `Name`, so Name is
        /// still the third column of the result. An empty array gives an empty string.
        /// </summary>
        private static string mkSQLListString(string sep, string[] list)
        {
            string result = "";
            for (int i = 0; i < list.Length; i++)
            {
                // Put placeholders for empty strings
                if (list[i] != null && list[i] != "") {
                    // Backticks become underscores so a name cannot close its own quoting; dots
                    // become '#', the same renaming WriteFile applies to headers.
                    string nextField = list[i].Replace("`", "_");
                    nextField = nextField.Replace(".", "#");
                    nextField = "`" + nextField + "`";
                    result += nextField;
                } else {
                    // The constant column gets a numbered alias so each placeholder has its own
                    // name and still fills position i.
                    result += "'' as placeholder" + i;
                }

                if (i < list.Length - 1)
                {
                    result += (sep);
                }
            }
            return result;
        }

        /// <summary>
        /// The provider and the Extended Properties value select the OLE DB workbook driver; the
        /// finished string, file path included, goes to the console.
        /// </summary>
        private static string getConnectionString(string filePath)
        {
            OleDbConnectionStringBuilder connectionStringBuilder = new OleDbConnectionStringBuilder();
            connectionStringBuilder.Provider = "Microsoft.Jet.OLEDB.4.0";
            connectionStringBuilder.DataSource = filePath;
            connectionStringBuilder["Extended Properties"] = "Excel 8.0";

            string connectionString = connectionStringBuilder.ToString();

            Console.WriteLine("[" + typeof(ExcelTreiber).Name + "] " + connectionString);

            return connectionString;
        }

        /// <summary>
        /// Opens its own connection and returns the TABLE_NAME of the first schema row, so only
        /// that one sheet or range is read; a workbook whose schema lists no table makes Rows[0]
        /// throw.
        /// </summary>
        private static string getTableName(string connectionString)
        {
            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                connection.Open();
                DataTable tables = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
                string tableName = tables.Rows[0].Field<string>("TABLE_NAME");
                Console.WriteLine("Table name: " + tableName);
            
                return tableName;
            }
        }


        #region Testing/Debugging Stuff

        /// <summary>
        /// Writes each column schema row to the console, one line per column with all its fields;
        /// ReadFile calls it on every read, which opens an extra connection.
        /// </summary>
        private static void printColumnNames(string connectionString)
        {
            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                connection.Open();
                DataTable tables = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, null);


                foreach (DataRow dataRow in tables.Rows)
                {
                    foreach (Object obj in dataRow.ItemArray)
                    {
                        Console.Write(obj.ToString() + ", ");
                    }

                    Console.WriteLine();
                }
            }

        }
        #endregion


        /// <summary>
        /// Die Methode Liest die der Methode übergebene Excel-Datei ein.
        /// </summary>
        /// <param name="filePath">Der Pfad zur Excel-Datei</param>
        /// <param name="fieldList">Die Spalten, die eingelesen werden sollen.</param>
        /// <returns>Ein <DataTable> aus der Klasse System.Data, in dem die Excel-Tabelle hinterlegt werden.</returns>
        public static DataTable ReadFile(string filePath, string[] fieldList)
        {
            string connectionString = getConnectionString(filePath);
            printColumnNames(connectionString);
            // The order of fieldList becomes the column order of the result, which the importer
            // reads by index.
            string mapping = mkSQLListString(", ", fieldList);
            
            OleDbCommand cmd = new OleDbCommand();
            cmd.CommandText = "SELECT " + mapping + " FROM [" + getTableName(connectionString) + "]";

            // The adapter gets only the SQL text and the connection string, and opens and closes
            // its own connection during Fill; cmd only carries the text.
            OleDbDataAdapter adapter = new OleDbDataAdapter(cmd.CommandText, connectionString);
            
            Console.WriteLine(mapping);
            Console.WriteLine(connectionString);
            Console.WriteLine(cmd.CommandText);
            DataSet dataSet = new DataSet();
            adapter.Fill(dataSet, "data");
            DataTable dataTable = dataSet.Tables["data"];

            return dataTable;
        }

        /// <summary>
        /// Row 0 of dataTable holds the column names, not data; an empty table throws on Rows[0],
        /// and a header cell that is not a string throws on the cast.
        /// </summary>
        public static void WriteFile(DataTable dataTable, String filePath)
        {
            string connectionString = getConnectionString(filePath);
            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                connection.Open();
                // to execute the SQL command that creates the table
                OleDbCommand cmd = new OleDbCommand();
                cmd.Connection = connection;
                // Use the header row to create a table called table1
                DataRow firstRow = dataTable.Rows[0];
                // Each header becomes a VARCHAR column, escaped as in mkSQLListString; the loop
                // leaves a trailing ", " that TrimEnd strips before the closing bracket.
                string sqlCreateTable = "CREATE TABLE [table1] (";
                foreach (Object obj in firstRow.ItemArray)
                {
                    sqlCreateTable += "`" + ((String)obj).Replace("`", "_").Replace(".", "#") + "` VARCHAR, ";
                }
                sqlCreateTable = sqlCreateTable.TrimEnd(',', ' ');
                sqlCreateTable += ");";
                Console.WriteLine("[" + typeof(ExcelTreiber).Name + "] " + sqlCreateTable);
                cmd.CommandText = sqlCreateTable;

                cmd.ExecuteNonQuery();

                // Transfer Rows
                for (int i = 1; i < dataTable.Rows.Count; i++)
                {
                    sqlCreateTable = "";

                    DataRow currentRow = dataTable.Rows[i];

                    string sqlInsertPart = "INSERT INTO [table1] VALUES(";
                    // Parameters are cleared for each row so names restart at @p0; OLE DB binds
                    // the ? markers by position, so the names only need to be distinct.
                    cmd.Parameters.Clear();
                    foreach (Object obj in currentRow.ItemArray)
                    {
                        // Only string values are bound as they are; any other value, DBNull
                        // included, is written as an empty string, so each item still gets one
                        // marker.
                        if (obj.GetType() == typeof(String))
                        {
                            sqlInsertPart += "?, ";
                            cmd.Parameters.AddWithValue("@p" + cmd.Parameters.Count, (String)obj);
                        }
                        else
                        {
                            sqlInsertPart += "?, ";
                            cmd.Parameters.AddWithValue("@p" + cmd.Parameters.Count, "");
                        }
                    }
                    sqlInsertPart = sqlInsertPart.TrimEnd(',', ' ');
                    sqlInsertPart += ");";
                    Console.WriteLine("[" + typeof(ExcelTreiber).Name + "] " + sqlInsertPart);
                    cmd.CommandText = sqlInsertPart;

                    cmd.ExecuteNonQuery();
                }
            }
        }
        
    }
}
