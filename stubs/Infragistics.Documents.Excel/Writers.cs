// Stand-in for Infragistics.Documents.Excel, written from the SmartDispo client's calls: the two file
// formats the workbook saves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;

namespace Infragistics.Documents.Excel
{
    /// <summary>
    /// Writes an Office Open XML spreadsheet (.xlsx): a zip of workbook, styles and one part per sheet.
    /// </summary>
    internal static class XlsxWriter
    {
        private const string Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        private const string Rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        private const string ContentTypes = "http://schemas.openxmlformats.org/package/2006/content-types";
        private const string PackageRel = "http://schemas.openxmlformats.org/package/2006/relationships";

        public static void Write(Workbook workbook, Stream stream)
        {
            var sheets = workbook.Worksheets.Items;
            var styles = CellStyles.Collect(workbook);
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                Part(zip, "[Content_Types].xml", w =>
                {
                    w.WriteStartElement("Types", ContentTypes);
                    Empty(w, ContentTypes, "Default", "Extension", "rels", "ContentType", "application/vnd.openxmlformats-package.relationships+xml");
                    Empty(w, ContentTypes, "Default", "Extension", "xml", "ContentType", "application/xml");
                    Empty(w, ContentTypes, "Override", "PartName", "/xl/workbook.xml", "ContentType", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml");
                    Empty(w, ContentTypes, "Override", "PartName", "/xl/styles.xml", "ContentType", "application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml");
                    for (int i = 1; i <= sheets.Count; i++)
                    {
                        Empty(w, ContentTypes, "Override", "PartName", "/xl/worksheets/sheet" + i + ".xml", "ContentType", "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml");
                    }
                    w.WriteEndElement();
                });
                Part(zip, "_rels/.rels", w =>
                {
                    w.WriteStartElement("Relationships", PackageRel);
                    Empty(w, PackageRel, "Relationship", "Id", "rId1", "Type", Rel + "/officeDocument", "Target", "xl/workbook.xml");
                    w.WriteEndElement();
                });
                Part(zip, "xl/_rels/workbook.xml.rels", w =>
                {
                    w.WriteStartElement("Relationships", PackageRel);
                    for (int i = 1; i <= sheets.Count; i++)
                    {
                        Empty(w, PackageRel, "Relationship", "Id", "rId" + i, "Type", Rel + "/worksheet", "Target", "worksheets/sheet" + i + ".xml");
                    }
                    Empty(w, PackageRel, "Relationship", "Id", "rId" + (sheets.Count + 1), "Type", Rel + "/styles", "Target", "styles.xml");
                    w.WriteEndElement();
                });
                Part(zip, "xl/workbook.xml", w =>
                {
                    w.WriteStartElement("workbook", Main);
                    w.WriteAttributeString("xmlns", "r", null, Rel);
                    w.WriteStartElement("sheets", Main);
                    for (int i = 1; i <= sheets.Count; i++)
                    {
                        w.WriteStartElement("sheet", Main);
                        w.WriteAttributeString("name", sheets[i - 1].Name);
                        w.WriteAttributeString("sheetId", i.ToString(CultureInfo.InvariantCulture));
                        w.WriteAttributeString("id", Rel, "rId" + i);
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                    w.WriteEndElement();
                });
                Part(zip, "xl/styles.xml", w => WriteStyles(w, styles));
                for (int i = 1; i <= sheets.Count; i++)
                {
                    var sheet = sheets[i - 1];
                    Part(zip, "xl/worksheets/sheet" + i + ".xml", w => WriteSheet(w, sheet, styles));
                }
            }
        }

        private static void WriteStyles(XmlWriter w, List<WorksheetCell> styles)
        {
            w.WriteStartElement("styleSheet", Main);
            w.WriteRaw("<fonts count=\"1\"><font><sz val=\"11\"/><name val=\"Calibri\"/></font></fonts>"
                     + "<fills count=\"2\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill></fills>"
                     + "<borders count=\"1\"><border><left/><right/><top/><bottom/><diagonal/></border></borders>"
                     + "<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs>");
            w.WriteStartElement("cellXfs", Main);
            w.WriteAttributeString("count", styles.Count.ToString(CultureInfo.InvariantCulture));
            foreach (var sample in styles)
            {
                int numFmt = sample.Value is DateTime d ? (d.TimeOfDay == TimeSpan.Zero ? 14 : 22) : 0;
                w.WriteStartElement("xf", Main);
                w.WriteAttributeString("numFmtId", numFmt.ToString(CultureInfo.InvariantCulture));
                w.WriteAttributeString("fontId", "0");
                w.WriteAttributeString("fillId", "0");
                w.WriteAttributeString("borderId", "0");
                w.WriteAttributeString("xfId", "0");
                if (numFmt != 0)
                {
                    w.WriteAttributeString("applyNumberFormat", "1");
                }
                var format = sample.CellFormat;
                if (format.ShrinkToFit == ExcelDefaultableBoolean.True || format.VerticalAlignment == VerticalCellAlignment.Center)
                {
                    w.WriteAttributeString("applyAlignment", "1");
                    w.WriteStartElement("alignment", Main);
                    if (format.VerticalAlignment == VerticalCellAlignment.Center)
                    {
                        w.WriteAttributeString("vertical", "center");
                    }
                    if (format.ShrinkToFit == ExcelDefaultableBoolean.True)
                    {
                        w.WriteAttributeString("shrinkToFit", "1");
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteRaw("<cellStyles count=\"1\"><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\"/></cellStyles>");
            w.WriteEndElement();
        }

        private static void WriteSheet(XmlWriter w, Worksheet sheet, List<WorksheetCell> styles)
        {
            w.WriteStartElement("worksheet", Main);
            int frozen = sheet.DisplayOptions.PanesAreFrozen ? sheet.DisplayOptions.FrozenPaneSettings.FrozenRows : 0;
            if (frozen > 0)
            {
                w.WriteStartElement("sheetViews", Main);
                w.WriteStartElement("sheetView", Main);
                w.WriteAttributeString("workbookViewId", "0");
                Empty(w, Main, "pane", "ySplit", frozen.ToString(CultureInfo.InvariantCulture), "topLeftCell", "A" + (frozen + 1), "activePane", "bottomLeft", "state", "frozen");
                w.WriteEndElement();
                w.WriteEndElement();
            }
            w.WriteStartElement("sheetFormatPr", Main);
            if (sheet.DefaultColumnWidth > 0)
            {
                w.WriteAttributeString("defaultColWidth", (sheet.DefaultColumnWidth / 256.0).ToString("0.##", CultureInfo.InvariantCulture));
            }
            w.WriteAttributeString("defaultRowHeight", "15");
            w.WriteEndElement();
            w.WriteStartElement("sheetData", Main);
            foreach (var row in sheet.Rows.Items)
            {
                w.WriteStartElement("row", Main);
                w.WriteAttributeString("r", (row.Index + 1).ToString(CultureInfo.InvariantCulture));
                foreach (var cell in row.Cells.Items.Where(c => !c.IsEmpty))
                {
                    w.WriteStartElement("c", Main);
                    w.WriteAttributeString("r", ColumnName(cell.Index) + (row.Index + 1));
                    w.WriteAttributeString("s", CellStyles.IndexOf(styles, cell).ToString(CultureInfo.InvariantCulture));
                    if (cell.Value is bool b)
                    {
                        w.WriteAttributeString("t", "b");
                        w.WriteElementString("v", Main, b ? "1" : "0");
                    }
                    else if (cell.Value is DateTime d)
                    {
                        w.WriteElementString("v", Main, d.ToOADate().ToString("R", CultureInfo.InvariantCulture));
                    }
                    else if (cell.IsNumber)
                    {
                        w.WriteElementString("v", Main, cell.NumberText);
                    }
                    else
                    {
                        w.WriteAttributeString("t", "inlineStr");
                        w.WriteStartElement("is", Main);
                        w.WriteStartElement("t", Main);
                        w.WriteAttributeString("xml", "space", null, "preserve");
                        w.WriteString(XmlText(cell.Text));
                        w.WriteEndElement();
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteEndElement();
        }

        /// <summary>
        /// The letters of a zero-based column index: 0 is A, 26 is AA.
        /// </summary>
        private static string ColumnName(int index)
        {
            var name = "";
            for (index++; index > 0; index = (index - 1) / 26)
            {
                name = (char)('A' + (index - 1) % 26) + name;
            }
            return name;
        }

        private static void Part(ZipArchive zip, string name, Action<XmlWriter> write)
        {
            using (var stream = zip.CreateEntry(name).Open())
            using (var w = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                write(w);
            }
        }

        private static void Empty(XmlWriter w, string ns, string element, params string[] attributes)
        {
            w.WriteStartElement(element, ns);
            for (int i = 0; i < attributes.Length; i += 2)
            {
                w.WriteAttributeString(attributes[i], attributes[i + 1]);
            }
            w.WriteEndElement();
        }

        /// <summary>
        /// Drops the control characters XML cannot hold (tab, CR and LF stay).
        /// </summary>
        internal static string XmlText(string text)
        {
            return new string(text.Where(c => c >= ' ' || c == '\t' || c == '\n' || c == '\r').ToArray());
        }
    }

    /// <summary>
    /// Writes an Excel 2003 XML spreadsheet, which Excel opens as an .xls workbook.
    /// </summary>
    internal static class SpreadsheetXmlWriter
    {
        private const string Ss = "urn:schemas-microsoft-com:office:spreadsheet";
        private const string X = "urn:schemas-microsoft-com:office:excel";

        /// <summary>
        /// For Excel97To2003, Infragistics writes a binary BIFF8 .xls workbook. This stub writes
        /// Excel 2003 XML spreadsheet text instead, so the saved stream holds XML rather than a
        /// binary workbook.
        /// </summary>
        public static void Write(Workbook workbook, Stream stream)
        {
            var styles = CellStyles.Collect(workbook);
            using (var w = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false }))
            {
                w.WriteStartDocument();
                w.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                w.WriteStartElement("Workbook", Ss);
                w.WriteAttributeString("xmlns", "ss", null, Ss);
                w.WriteStartElement("Styles", Ss);
                for (int i = 0; i < styles.Count; i++)
                {
                    var format = styles[i].CellFormat;
                    w.WriteStartElement("Style", Ss);
                    w.WriteAttributeString("ID", Ss, "s" + i);
                    w.WriteStartElement("Alignment", Ss);
                    if (format.VerticalAlignment == VerticalCellAlignment.Center)
                    {
                        w.WriteAttributeString("Vertical", Ss, "Center");
                    }
                    if (format.ShrinkToFit == ExcelDefaultableBoolean.True)
                    {
                        w.WriteAttributeString("ShrinkToFit", Ss, "1");
                    }
                    w.WriteEndElement();
                    if (styles[i].Value is DateTime d)
                    {
                        w.WriteStartElement("NumberFormat", Ss);
                        w.WriteAttributeString("Format", Ss, d.TimeOfDay == TimeSpan.Zero ? "Short Date" : "General Date");
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                foreach (var sheet in workbook.Worksheets.Items)
                {
                    WriteSheet(w, sheet, styles);
                }
                w.WriteEndElement();
                w.WriteEndDocument();
            }
        }

        private static void WriteSheet(XmlWriter w, Worksheet sheet, List<WorksheetCell> styles)
        {
            w.WriteStartElement("Worksheet", Ss);
            w.WriteAttributeString("Name", Ss, sheet.Name);
            w.WriteStartElement("Table", Ss);
            if (sheet.DefaultColumnWidth > 0)
            {
                // A character is about 7 pixels, 5.25 points, wide.
                w.WriteAttributeString("DefaultColumnWidth", Ss, (sheet.DefaultColumnWidth / 256.0 * 5.25).ToString("0.##", CultureInfo.InvariantCulture));
            }
            foreach (var row in sheet.Rows.Items)
            {
                w.WriteStartElement("Row", Ss);
                w.WriteAttributeString("Index", Ss, (row.Index + 1).ToString(CultureInfo.InvariantCulture));
                foreach (var cell in row.Cells.Items.Where(c => !c.IsEmpty))
                {
                    w.WriteStartElement("Cell", Ss);
                    w.WriteAttributeString("Index", Ss, (cell.Index + 1).ToString(CultureInfo.InvariantCulture));
                    w.WriteAttributeString("StyleID", Ss, "s" + CellStyles.IndexOf(styles, cell));
                    w.WriteStartElement("Data", Ss);
                    if (cell.Value is bool b)
                    {
                        w.WriteAttributeString("Type", Ss, "Boolean");
                        w.WriteString(b ? "1" : "0");
                    }
                    else if (cell.Value is DateTime d)
                    {
                        w.WriteAttributeString("Type", Ss, "DateTime");
                        w.WriteString(d.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture));
                    }
                    else if (cell.IsNumber)
                    {
                        w.WriteAttributeString("Type", Ss, "Number");
                        w.WriteString(cell.NumberText);
                    }
                    else
                    {
                        w.WriteAttributeString("Type", Ss, "String");
                        w.WriteString(XlsxWriter.XmlText(cell.Text));
                    }
                    w.WriteEndElement();
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
            int frozen = sheet.DisplayOptions.PanesAreFrozen ? sheet.DisplayOptions.FrozenPaneSettings.FrozenRows : 0;
            if (frozen > 0)
            {
                w.WriteStartElement("WorksheetOptions", X);
                w.WriteElementString("FreezePanes", X, "");
                w.WriteElementString("FrozenNoSplit", X, "");
                w.WriteElementString("SplitHorizontal", X, frozen.ToString(CultureInfo.InvariantCulture));
                w.WriteElementString("TopRowBottomPane", X, frozen.ToString(CultureInfo.InvariantCulture));
                w.WriteElementString("ActivePane", X, "2");
                w.WriteEndElement();
            }
            w.WriteEndElement();
        }
    }
}
