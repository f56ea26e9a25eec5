/*
 * Opens one SQLite connection to the database file in the data folder and keeps it for the
 * object's lifetime. Construction also makes sure the folder and both tables exist. Statements run
 * through two methods that serialize access by locking the connection: one executes without a
 * result, and one returns a filled DataSet.
 */
using Anwesenheitsprüfung.Controller;
using System;
using System.IO;

namespace Anwesenheitsprüfung.Model.SQL
{
    /// <summary>
    /// Manages the SQLite Database
    /// </summary>
    public class SQLiteEngine
    {
        public SQLiteEngine()
        {
            // The connection is created here, before any other method can lock or use it.
            configure();
        }


        private void configure()
        {

            Console.WriteLine("[SQLEngine] " + DataGenerator.DatabaseFilePath);

            if(!Directory.Exists(DataGenerator.AppDataPath)) Directory.CreateDirectory(DataGenerator.AppDataPath);
     

            // Existence is checked before Open, because opening creates a missing file; only a new
            // file gets the default Excel format.
            var fileExists = File.Exists(DataGenerator.DatabaseFilePath);

            //http://stackoverflow.com/questions/4233633/a-first-chance-exception-of-type-system-data-sqlite-sqliteexception-occurred-in
            connection = new System.Data.SQLite.SQLiteConnection("Data Source=\"" + DataGenerator.DatabaseFilePath + "\"");
            connection.Open();
            
            // ON CONFLICT REPLACE on the key means inserting a number that already exists replaces
            // that student's row. ExcelFormat behaves the same by name. Both statements are
            // harmless on an existing database because of IF NOT EXISTS.
            executeNonQuery("CREATE TABLE IF NOT EXISTS Student (matrikelnummer INTEGER NOT NULL PRIMARY KEY On Conflict Replace,firstname TEXT,lastname TEXT,comment TEXT,poversion TEXT,attendant INTEGER,signedin INTEGER,scandate INTEGER,modifieddate INTEGER);");
            executeNonQuery("CREATE TABLE IF NOT EXISTS ExcelFormat (name TEXT NOT NULL PRIMARY KEY On Conflict Replace,matrikelnummer TEXT,vorname TEXT,nachname TEXT,poversion TEXT);");

            if (!fileExists) InsertDefaultExcelFormat();
           
        }

        private static void log(string log)
        {
            Console.WriteLine("[SQL] {0}", log);
        }

        private System.Data.SQLite.SQLiteConnection connection;

        public void executeNonQuery(string sql)
        {

            // Locking the shared connection lets only one statement run at a time when several
            // threads call in.
            lock (connection)
            {
                log(sql);
                using (var command = new System.Data.SQLite.SQLiteCommand(connection))
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
        }

        public System.Data.DataSet executeQuery(string sql)
        {

            lock (connection)
            {

                log(sql);



                using (var command = new System.Data.SQLite.SQLiteCommand(connection))
                {
                    command.CommandText = sql;
                    // The command and adapter are disposed, but the filled DataSet stays usable
                    // after return.
                    using (var da = new System.Data.SQLite.SQLiteDataAdapter(command))
                    {
                        var ds = new System.Data.DataSet();
                        da.Fill(ds);
                        return ds;
                    }
                }
            }
        }

        public void InsertDefaultExcelFormat()
        {
            // The row is saved under the name "Standardformat".
            executeNonQuery(String.Format("Insert Into ExcelFormat Values {0}", ExcelFormat.StandardFormat.toSQL("Standardformat")));
        }
    }
}
