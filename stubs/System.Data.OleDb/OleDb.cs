// Stand-in for System.Data.OleDb with the Jet OLE DB provider ("Microsoft.Jet.OLEDB.4.0",
// "Excel 8.0"), which exist on Windows only. The program's net48 build keeps .NET Framework's own
// OleDb; under .NET on Linux its OleDb types are forwarded to an assembly of this name, which the
// tests reference. Only the members that Controller/ExcelTreiber.cs calls, plus OleDbException.
// The .xls work is handed to NPOI (HSSF); the SQL it understands is the SQL that ExcelTreiber
// writes, read as Jet reads it:
// - the first row of a worksheet gives the column names, and a '.' in a name reads as '#';
// - the tables schema lists each worksheet as "<name>$";
// - SELECT `name`, '' as placeholderN, ... FROM [sheet$] fills a table with those columns in that
//   order: numbers as double, empty cells as DBNull; a name the sheet lacks throws;
// - CREATE TABLE [t] (`a` VARCHAR, ...) adds the worksheet t with its header row;
// - INSERT INTO [t] VALUES('...', ...) appends a row, '' inside a value being one quote.
// An open connection holds its file open, as Jet does; each command that changes the workbook
// writes the file at once.
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace System.Data.OleDb
{
    public sealed class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string Provider
        {
            get { return (string)this["Provider"]; }
            set { this["Provider"] = value; }
        }

        public string DataSource
        {
            get { return (string)this["Data Source"]; }
            set { this["Data Source"] = value; }
        }
    }

    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
        public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
    }

    public sealed class OleDbException : DbException
    {
        internal OleDbException(string message) : base(message)
        {
        }
    }

    public sealed class OleDbConnection : DbConnection
    {
        private ConnectionState state = ConnectionState.Closed;
        private FileStream file;

        internal IWorkbook Workbook { get; private set; }

        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString { get; set; }

        public override string DataSource
        {
            get { return new OleDbConnectionStringBuilder { ConnectionString = ConnectionString }.DataSource; }
        }

        public override string Database
        {
            get { return ""; }
        }

        public override string ServerVersion
        {
            get { return "04.00.0000"; }
        }

        public override ConnectionState State
        {
            get { return state; }
        }

        /// <summary>
        /// Holds the file open until Close, as Jet does, so that no one can open it exclusively
        /// meanwhile. Reads the workbook; a missing or empty file is an empty workbook.
        /// </summary>
        public override void Open()
        {
            file = new FileStream(DataSource, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            var copy = new MemoryStream();
            file.CopyTo(copy);
            copy.Position = 0;
            Workbook = copy.Length > 0 ? new HSSFWorkbook(copy) : new HSSFWorkbook();
            state = ConnectionState.Open;
        }

        public override void Close()
        {
            if (file != null) file.Dispose();
            file = null;
            Workbook = null;
            state = ConnectionState.Closed;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        internal void Save()
        {
            var copy = new MemoryStream();
            Workbook.Write(copy);
            byte[] bytes = copy.ToArray();
            file.SetLength(0);
            file.Write(bytes, 0, bytes.Length);
            file.Flush();
        }

        internal static string SheetName(string tableName)
        {
            return tableName.TrimEnd('$');
        }

        /// <summary>
        /// The column names of a worksheet, from its first row, in order.
        /// </summary>
        internal static string[] ColumnNames(ISheet sheet)
        {
            IRow header = sheet.GetRow(sheet.FirstRowNum);
            if (header == null) return new string[0];
            return Enumerable.Range(0, Math.Max((int)header.LastCellNum, 0))
                .Select(i => header.GetCell(i) == null ? "" : header.GetCell(i).ToString().Replace('.', '#'))
                .ToArray();
        }

        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            var table = new DataTable();
            table.Columns.Add("TABLE_NAME");
            if (schema == OleDbSchemaGuid.Tables)
            {
                for (int i = 0; i < Workbook.NumberOfSheets; i++)
                    table.Rows.Add(Workbook.GetSheetName(i) + "$");
            }
            else if (schema == OleDbSchemaGuid.Columns)
            {
                table.Columns.Add("COLUMN_NAME");
                table.Columns.Add("ORDINAL_POSITION", typeof(long));
                for (int i = 0; i < Workbook.NumberOfSheets; i++)
                {
                    string[] names = ColumnNames(Workbook.GetSheetAt(i));
                    for (int c = 0; c < names.Length; c++)
                        table.Rows.Add(Workbook.GetSheetName(i) + "$", names[c], c + 1);
                }
            }
            else
            {
                throw new ArgumentException("Unknown schema: " + schema);
            }
            return table;
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException();
        }

        protected override DbCommand CreateDbCommand()
        {
            return new OleDbCommand { Connection = this };
        }
    }

    public sealed class OleDbCommand : DbCommand
    {
        private static readonly Regex selectSql = new Regex(@"^\s*SELECT\s+(.*)\s+FROM\s+\[([^\]]+)\]\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex selectField = new Regex(@"`([^`]*)`|''\s+as\s+(\w+)", RegexOptions.IgnoreCase);
        private static readonly Regex createSql = new Regex(@"^\s*CREATE\s+TABLE\s+\[([^\]]+)\]\s*\((.*)\)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex quotedName = new Regex(@"`([^`]*)`");
        private static readonly Regex insertSql = new Regex(@"^\s*INSERT\s+INTO\s+\[([^\]]+)\]\s*VALUES\s*\((.*)\)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex quotedValue = new Regex(@"'((?:[^']|'')*)'");

        public OleDbCommand()
        {
        }

        public OleDbCommand(string cmdText)
        {
            CommandText = cmdText;
        }

        public override string CommandText { get; set; }

        public new OleDbConnection Connection { get; set; }

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (OleDbConnection)value; }
        }

        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbTransaction DbTransaction { get; set; }

        protected override DbParameterCollection DbParameterCollection
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// CREATE TABLE or INSERT INTO; the file is written afterwards.
        /// </summary>
        public override int ExecuteNonQuery()
        {
            IWorkbook workbook = Connection.Workbook;
            Match create = createSql.Match(CommandText);
            Match insert = insertSql.Match(CommandText);
            int affected;
            if (create.Success)
            {
                ISheet sheet = workbook.CreateSheet(OleDbConnection.SheetName(create.Groups[1].Value));
                IRow header = sheet.CreateRow(0);
                var names = quotedName.Matches(create.Groups[2].Value);
                for (int i = 0; i < names.Count; i++)
                    header.CreateCell(i).SetCellValue(names[i].Groups[1].Value);
                affected = 0;
            }
            else if (insert.Success)
            {
                ISheet sheet = Sheet(workbook, insert.Groups[1].Value);
                IRow row = sheet.CreateRow(sheet.LastRowNum + 1);
                var values = quotedValue.Matches(insert.Groups[2].Value);
                for (int i = 0; i < values.Count; i++)
                    row.CreateCell(i).SetCellValue(values[i].Groups[1].Value.Replace("''", "'"));
                affected = 1;
            }
            else
            {
                throw new OleDbException("Syntax error in SQL statement: " + CommandText);
            }
            Connection.Save();
            return affected;
        }

        /// <summary>
        /// Runs the SELECT, for DbDataAdapter.Fill.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            Match select = selectSql.Match(CommandText);
            if (!select.Success)
                throw new OleDbException("Syntax error in SQL statement: " + CommandText);

            ISheet sheet = Sheet(Connection.Workbook, select.Groups[2].Value);
            string[] sheetColumns = OleDbConnection.ColumnNames(sheet);

            var result = new DataTable();
            var sources = new System.Collections.Generic.List<int>();
            foreach (Match field in selectField.Matches(select.Groups[1].Value))
            {
                if (field.Groups[1].Success)
                {
                    int index = Array.FindIndex(sheetColumns, c => string.Equals(c, field.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
                    if (index < 0)
                        throw new OleDbException("No value given for one or more required parameters.");
                    result.Columns.Add(field.Groups[1].Value, typeof(object));
                    sources.Add(index);
                }
                else
                {
                    result.Columns.Add(field.Groups[2].Value, typeof(string));
                    sources.Add(-1);
                }
            }

            for (int r = sheet.FirstRowNum + 1; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null) continue;
                result.Rows.Add(sources.Select(i => i < 0 ? "" : Value(row.GetCell(i))).ToArray());
            }
            return result.CreateDataReader();
        }

        private static ISheet Sheet(IWorkbook workbook, string tableName)
        {
            ISheet sheet = workbook.GetSheet(OleDbConnection.SheetName(tableName));
            if (sheet == null)
                throw new OleDbException("The Microsoft Jet database engine could not find the object '" + tableName + "'.");
            return sheet;
        }

        private static object Value(ICell cell)
        {
            if (cell == null || cell.CellType == CellType.Blank)
                return DBNull.Value;
            if (cell.CellType == CellType.Numeric)
                return cell.NumericCellValue;
            return cell.ToString();
        }

        public override void Cancel()
        {
        }

        public override object ExecuteScalar()
        {
            throw new NotSupportedException();
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            throw new NotSupportedException();
        }
    }

    public sealed class OleDbDataAdapter : DbDataAdapter
    {
        public OleDbDataAdapter(string selectCommandText, string selectConnectionString)
        {
            ((IDbDataAdapter)this).SelectCommand = new OleDbCommand(selectCommandText) { Connection = new OleDbConnection(selectConnectionString) };
        }
    }
}
