/*
 * Collects a table in memory and writes it as a CSV file or an Excel workbook. The constructor
 * fixes the column count and starts an empty current row. SetHeader records each column's title
 * and optional type, SetColumn fills cells of the current row, and NextRow appends that row to the
 * stored rows and starts a fresh one. Write first appends the current row if any cell was set
 * since the last NextRow. It then picks a writer from the requested format or, for TEF_Auto, from
 * the file extension. The header comes first, followed by the stored rows in order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using Infragistics.Documents.Excel;

namespace WPF_Smart
{
    public class ExportTable
    {
        /// <summary>
        /// Field delimiter placed between CSV fields; the Excel writers do not use it.
        /// </summary>
        public char Separator = ';';
        /// <summary>
        /// Column count fixed by the constructor and never negative; the header list, the type list
        /// and every row have exactly this many slots.
        /// </summary>
        private int numcolumns;
        private List<string> header;
        /// <summary>
        /// Per-column type set by SetHeader, or by SetColumn with a non-null type; only WriteXLS
        /// reads it, to pick each column's SQL type.
        /// </summary>
        private List<Type> types;
        /// <summary>
        /// Completed rows in insertion order; each row is a list of numcolumns cells, and any cell
        /// may be null.
        /// </summary>
        private List<List<object>> cells;

        /// <summary>
        /// Row being filled by SetColumn; currentchanged records whether any cell of it was set, so
        /// Write knows whether the row still has to be appended.
        /// </summary>
        private List<object> currentrow;
        private bool currentchanged;

        /// <summary>
        /// Win32 error codes that IsFileLocked compares with the low 16 bits of an IOException's
        /// HRESULT.
        /// </summary>
        private const int ERROR_SHARING_VIOLATION = 32;
        private const int ERROR_LOCK_VIOLATION = 33;
     

       



        /// <summary>
        /// Replaces the current row with a new list of numcolumns null cells and clears the change
        /// flag; the previous list object is not touched, so a row already added to cells keeps its
        /// values.
        /// </summary>
        private void NewRow()
        {
            currentrow = new List<object>(numcolumns);
            for (var i = 0; i < numcolumns; i++)
            {
                currentrow.Add(null);
            }
            currentchanged = false;
        }


        private string tablename = "";

        /// <summary>
        /// TableName is only needed by the Excel writers, which refuse a null or empty name; it
        /// becomes the worksheet or table name.
        /// </summary>
        public ExportTable(int NumColumns, string TableName)
        {
            tablename = TableName;


            numcolumns = NumColumns;
            // A negative count is clamped to zero; with zero columns no header, type or row lists
            // are created and no current row is started.
            if (numcolumns < 0)
            {
                numcolumns = 0;
            }

            if (numcolumns == 0)
            {
                return;
            }

            header = new List<string>(numcolumns);
            for (var i = 0; i < numcolumns; i++)
            {
                header.Add(null);
            }

            types = new List<Type>();
            for (var i = 0; i < numcolumns; i++)
            {
                types.Add(null);
            }

            cells = new List<List<object>>();

            NewRow();
        }

        /// <summary>
        /// Returns false for an index outside 0 to numcolumns-1; a null type clears any type set
        /// earlier for that column.
        /// </summary>
        public bool SetHeader(int column, string title, Type type = null)
        {
            if (column >= numcolumns)
            {
                return false;
            }
            if (column < 0)
            {
                return false;
            }
            header[column] = title;
            types[column] = type;
            return true;
        }

        /// <summary>
        /// Stores data in the current row and marks the row changed; unlike SetHeader, a null type
        /// leaves the column's recorded type unchanged. An out-of-range column returns false and
        /// changes nothing.
        /// </summary>
        public bool SetColumn(int column, object data, Type type = null)
        {
            if (column >= numcolumns)
            {
                return false;
            }
            if (column < 0)
            {
                return false;
            }
            currentrow[column] = data;
            currentchanged = true;
            if (type != null)
            { 
                types[column] = type;    
            }
            
        
            return true; 


        }

        /// <summary>
        /// Appends the current row even when no cell was set, which adds a row of nulls, and then
        /// starts a new row.
        /// </summary>
        public void NextRow()
        {
            cells.Add(currentrow);
            NewRow();
        }

        /// <summary>
        /// Returns the last num characters of s, or all of s when it is shorter; returns null for a
        /// null string or a negative count. For example, Right("a.csv", 4) gives ".csv".
        /// </summary>
        private string Right(string s, int num)
        {
            if (s == null)
            {
                return null;
            }
            if (num < 0)
            {
                return null;
            }
            if (num == 0)
            {
                return "";
            }
            if (s.Length < num)
            {
                return s;
            }
            return s.Substring(s.Length - num);
        }

        public enum TableExportFormats
        {
            TEF_Auto,
            TEF_CSV,
            TEF_XLS,
            TEF_XLSX
        }

        /// <summary>
        /// Flushing the pending row first lets a caller skip the final NextRow; a row already
        /// closed with NextRow is not added twice, because NextRow clears currentchanged.
        /// </summary>
        public bool Write(string filename, TableExportFormats format = TableExportFormats.TEF_Auto)
        {
            if (currentchanged)
            {
                NextRow();
            }
            switch (format)
            {
                case TableExportFormats.TEF_CSV:
                    return WriteCSV(filename);
                case TableExportFormats.TEF_XLS:
                    // TEF_XLS uses the same Infragistics writer, but in the Excel 97-2003 format.
                    return WriteXLSX(filename, true);
                case TableExportFormats.TEF_XLSX:
                    return WriteXLSX(filename);
                default:
                    // Extension matching ignores case. For example, "Report.xlsx" gives "xlsx" for
                    // its last four characters, which matches neither .CSV nor .XLS, and ".XLSX"
                    // for its last five, which selects the Excel 2007 format; any other extension
                    // writes nothing and returns false.
                    if (Right(filename, 4).ToUpper().Equals(".CSV"))
                    {
                        return WriteCSV(filename);
                    }
                    if (Right(filename, 4).ToUpper().Equals(".XLS"))
                    {
                        return WriteXLSX(filename, true);
                    }
                    if (Right(filename, 5).ToUpper().Equals(".XLSX"))
                    {
                        return WriteXLSX(filename, false);
                    }

                    break;
            }
            return false;
        }


        /// <summary>
        /// Writes the table through an OLE DB Jet Excel connection. Any existing file is deleted
        /// first, a CREATE TABLE built from the cleaned header titles defines the sheet, and each
        /// stored row is inserted with one positional parameter per column.
        /// </summary>
        private bool WriteXLS(string filename)
        {
            if (tablename == null)
            {
                return false;
            }
            if (tablename.Length < 1)
            {
                return false;
            }

            var fi = new FileInfo(filename);
            try
            {
                if (fi.Exists)
                {
                    fi.Delete();
                }
            }
            catch
            {
                return false;
            }

            // Brackets quote the table name; any ']' inside the name is replaced by '_' so the
            // quoting cannot end early.
            var quotedtablename = "[" + tablename.Replace("]", "_") + "]";

            using (var connection =
                    new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filename +
                                        ";Extended Properties=Excel 8.0"))
            {
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                }

                var command = "CREATE TABLE " + quotedtablename + " (";
                var insert = "";
                List<object> row = null;
                // Column types are taken from the first stored row only; with no rows, every
                // column becomes VARCHAR(10) and nothing is inserted.
                if (cells.Count() > 0)
                {
                    row = cells[0];
                }
                for (var i = 0; i < numcolumns; i++)
                {
                    var title = header[i];
                    // An untitled column is named COLUMN plus its zero-based index, such as
                    // COLUMN2. Umlauts and ß are then transliterated, and any character other than
                    // an ASCII letter, digit, space or underscore becomes '_', so "Größe (m)"
                    // becomes "Groesse _m_".
                    if (string.IsNullOrEmpty(title))
                    {
                        title = string.Format("COLUMN{0}",  i);
                    }
                    var cleantitle = title.Trim();
                    cleantitle = cleantitle.Replace("Ä", "Ae");
                    cleantitle = cleantitle.Replace("ä", "ae");
                    cleantitle = cleantitle.Replace("Ö", "Oe");
                    cleantitle = cleantitle.Replace("ö", "oe");
                    cleantitle = cleantitle.Replace("Ü", "Ue");
                    cleantitle = cleantitle.Replace("ü", "ue");
                    cleantitle = cleantitle.Replace("ß", "ss");
                    var allowed = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz _0123456789";
                    var cleaned = "";
                    for (var j = 0; j < cleantitle.Length; j++)
                    {
                        if (allowed.IndexOf(cleantitle[j]) < 0)
                        {
                            cleaned += "_";
                        }
                        else
                        {
                            cleaned += cleantitle[j];
                        }
                    }

                    if (i > 0)
                    {
                        command += ", ";
                        insert += ", ";
                    }
                    command = command + "[" + cleaned + "]";
                    insert = insert + "[" + cleaned + "]";
                    if (row != null)
                    {
                        var type = types[i];
                        // An explicit column type takes precedence; otherwise the runtime type of
                        // the first row's value is used, and a null value leaves the type unknown.
                        if (type == null)
                        {
                            var o = row[i];
                            if (o != null)
                            {
                                type = o.GetType();
                            }
                        }
                        if (type != null)
                        {
                            // Integral types map to INTEGER, floating types to DOUBLE, DateTime to
                            // DATETIME and strings to VARCHAR(200); any other or unknown type maps
                            // to VARCHAR(10).
                            if (type.Equals(typeof (int)))
                            {
                                command = command + "INTEGER";
                            }
                            else if (type.Equals(typeof (long)))
                            {
                                command = command + "INTEGER";
                            }
                            else if (type.Equals(typeof (Int32)))
                            {
                                command = command + "INTEGER";
                            }
                            else if (type.Equals(typeof (Int64)))
                            {
                                command = command + "INTEGER";
                            }
                            else if (type.Equals(typeof (double)))
                            {
                                command = command + "DOUBLE";
                            }
                            else if (type.Equals(typeof (Double)))
                            {
                                command = command + "DOUBLE";
                            }
                            else if (type.Equals(typeof (double?)))
                            {
                                command = command + "DOUBLE";
                            }
                            else if (type.Equals(typeof (float)))
                            {
                                command = command + "DOUBLE";
                            }
                            else if (type.Equals(typeof (float?)))
                            {
                                command = command + "DOUBLE";
                            }
                            else if (type.Equals(typeof (DateTime)))
                            {
                                command = command + "DATETIME";
                            }
                            else if (type.Equals(typeof (string)))
                            {
                                command = command + "VARCHAR(200)";
                            }
                            else if (type.Equals(typeof (String)))
                            {
                                command = command + "VARCHAR(200)";
                            }
                            else
                            {
                                command = command + "VARCHAR(10)";
                            }
                        }
                        else
                        {
                            command = command + "VARCHAR(10)";
                        }
                    }
                    else
                    {
                        command = command + "VARCHAR(10)";
                    }
                }
                command = command + ")";

                using (var cmd = new OleDbCommand(command, connection))
                {
                    cmd.ExecuteNonQuery();
                }

                if (row != null)
                {
                    string insertcommand = "Insert Into " + quotedtablename + " (" + insert + ") Values (";
                    for (var i = 0; i < numcolumns; i++)
                    {
                        if (i > 0)
                        {
                            insertcommand = insertcommand + ", ";
                        }
                        insertcommand = insertcommand + string.Format("@Property{0}",  i);
                    }

                    insertcommand = insertcommand + ")";
                    using (var cmd = new OleDbCommand(insertcommand, connection))
                    {
                        for (var i = 0; i < cells.Count; i++)
                        {
                            row = cells[i];
                            if (row != null)
                            {
                                // Parameters are rebuilt for each row, and a null cell is sent as
                                // DBNull.Value.
                                cmd.Parameters.Clear();
                                for (var j = 0; j < numcolumns; j++)
                                {
                                    cmd.Parameters.AddWithValue(
                                        string.Format("@Property{0}",  j),
                                        row[j] ?? DBNull.Value);
                                }
                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            return true;
        }

        private string CleanString(string h)
        {
            // Returns the title unchanged; WriteXLSX passes every header title through it.
            return h;    
        }
        
        /// <summary>
        /// Builds an Infragistics workbook with one worksheet named after tablename, writes the
        /// header into row 0 and stored row i into row i+1, then saves. oldxlsformat selects the
        /// Excel 97-2003 format instead of Excel 2007.
        /// </summary>
        private bool WriteXLSX(string filename, bool oldxlsformat = false)
        {
            if (tablename == null)
            {
                return false;
            }
            if (tablename.Length < 1)
            {
                return false;
            }


            var wb = new Workbook();
            var ws = wb.Worksheets.Add(tablename);
            if (!oldxlsformat)
            {
                wb.SetCurrentFormat(WorkbookFormat.Excel2007);
            }
            else
            {
                wb.SetCurrentFormat(WorkbookFormat.Excel97To2003);
            }

            for (var i = 0; i < numcolumns; i++)
            {
                var title = this.CleanString(header[i]);
                SetCellValue(ws.Rows[0].Cells[i], title);


            }
            for (var i = 0; i < cells.Count; i++)
            {
                
                var row = ws.Rows[i + 1];
                currentrow = cells[i];
                if (currentrow != null)
                {
                    for (var j = 0; j < numcolumns; j++)
                    {
                        // Null cells are written as DBNull.Value.
                        SetCellValue(row.Cells[j], currentrow[j] ?? DBNull.Value);

                    }
                }
            }
            setColumnFormatting(ws);
            try
            {
                // FileMode.Create overwrites an existing file, and FileShare.None holds the file
                // exclusively while saving; any failure, such as the file being open elsewhere, is
                // shown in a message box and reported as false.
                using (var file = File.Open(filename, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    wb.Save(file);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every header and data cell gets the same format: text shrinks to fit, centred
        /// vertically, with default horizontal alignment.
        /// </summary>
        private void SetCellValue(WorksheetCell cell, object value)
        {
            cell.Value = value;

            cell.CellFormat.ShrinkToFit = ExcelDefaultableBoolean.True;
            cell.CellFormat.VerticalAlignment = VerticalCellAlignment.Center;
            cell.CellFormat.Alignment = HorizontalCellAlignment.Default;
        }

        private void setColumnFormatting(Worksheet worksheet)
        {
            // Freeze the panes, so first row is always displayed.
            worksheet.DisplayOptions.PanesAreFrozen = true;
            // Freeze the top row.
            worksheet.DisplayOptions.FrozenPaneSettings.FrozenRows = 1;
            worksheet.DefaultColumnWidth = 5000;
        }

        /// <summary>
        /// Turns a value into a CSV field: removes CR, LF and tab, turns double quotes into single
        /// quotes and wraps the result in double quotes, so no field spans lines or holds an inner
        /// quote. For example, ab"c followed by a newline becomes "ab'c"; null becomes an empty
        /// quoted field.
        /// </summary>
        private string Pack(string t)
        {
            if (t == null)
            {
                t = "";
            }
            t = t.Replace("\r", "");
            t = t.Replace("\n", "");
            t = t.Replace("\t", "");
            t = t.Replace('"', '\'');
            t = "\"" + t + "\"";
            return t;
        }

        /// <summary>
        /// Writes UTF-8 text with one header line and one line per stored row, every field quoted
        /// by Pack and joined with Separator; an existing file is overwritten.
        /// </summary>
        private bool WriteCSV(string filename)
        {
            try
            {
                using (var textWriter = new StreamWriter(filename, false, Encoding.UTF8))
                {
                    var s = "";
                    for (var i = 0; i < numcolumns; i++)
                    {
                        if (i > 0)
                        {
                            s = s + Separator.ToString();
                        }
                        s = s + Pack(header[i]);
                    }
                    textWriter.WriteLine(s);

                    for (var i = 0; i < cells.Count(); i++)
                    {
                        var row = cells[i];
                        s = "";
                        for (var j = 0; j < numcolumns; j++)
                        {
                            var t = "";
                            var o = row[j];
                            if (j > 0)
                            {
                                s = s + Separator.ToString();
                            }

                            // A null cell becomes an empty quoted field. Floating values use the
                            // current culture's general format, so the decimal mark follows the
                            // system locale, and dates use the fixed pattern dd.MM.yyyy HH:mm:ss;
                            // every other value uses its ToString.
                            if (o == null)
                            {
                                t = "";
                            }
                            else if (o.GetType().Equals(typeof (Double)))
                            {
                                t = ((Double) o).ToString("G");
                            }
                            else if (o.GetType().Equals(typeof (double)))
                            {
                                t = ((double) o).ToString("G");
                            }
                            else if (o.GetType().Equals(typeof (float)))
                            {
                                t = ((float) o).ToString("G");
                            }
                            else if (o.GetType().Equals(typeof (DateTime)))
                            { 
                                t = ((DateTime)o).ToString("dd.MM.yyyy HH:mm:ss");
                            }
                            else
                            {
                                t = o.ToString();
                            }
                            s = s + Pack(t);
                        }

                        textWriter.WriteLine(s);
                    }
                }
            }

            catch (IOException ex)
            {
                // A sharing or lock violation shows a message that the file is already in use by
                // another program. Every IOException and every other exception ends in false, so
                // callers only see the result.
                if (IsFileLocked(ex))
                {
                    if (MessageBox.Show("Die Datei wird bereits von einem anderen Programm verwendet.",
                                        "Export",
                                        MessageBoxButton.OK) == MessageBoxResult.OK)
                    {
                            return false;
                        
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes the low 16 bits of the exception's HRESULT, which for Win32-based HRESULTs hold
        /// the Win32 error code; for example, 0x80070020 gives 0x20, which is 32, a sharing
        /// violation.
        /// </summary>
        static bool IsFileLocked(Exception exception)
        {
            int errorCode = Marshal.GetHRForException(exception) & ((1 << 16) - 1);
            return errorCode == ERROR_SHARING_VIOLATION || errorCode == ERROR_LOCK_VIOLATION;
        }
    }
}
