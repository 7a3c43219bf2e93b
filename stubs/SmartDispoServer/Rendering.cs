// Stand-in for the SmartDispo server's renderer, which is not rebuilt: a rendering is a plain PDF
// that lists the entity's type, name and fields as text.
using ElneRel.SmartDispo.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ElneRel.SmartDispo.StandInServer
{
    public partial class Server
    {
        /// <summary>
        /// GetRenderEntityContent(type, id): the PDF of a delivery note to print, of a service task
        /// to export.
        /// </summary>
        object RenderEntityContent(Call c) => Render(Get(c, c.Arg<EntityTypes>(0), c.Arg<long>(1)));

        byte[] Render(EntityBase e) => Pdf(e.InheritEntityType.ToString().Substring(2) + ": " + e.EntityName, Fields(e));

        /// <summary>
        /// A line for each column of the entity's table and for each of its attribute values,
        /// named by its attribute type.
        /// </summary>
        IEnumerable<string> Fields(EntityBase e)
        {
            foreach (string column in e.Columns)
            {
                object value = e.GetFieldValue(column);
                yield return column + ": " + (value is DateTime d ? Utc(d).ToString("yyyy-MM-dd HH:mm:ss") + " UTC" : Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            foreach (ElneRel.SmartDispo.BusinessObjects.Attribute a in e.Attributes)
                yield return (_store.Find(EntityTypes.etAttributeType, a.AttributeTypeID)?.EntityName ?? "Attribute " + a.AttributeTypeID) + ": " + a.ValueAsString;
        }

        /// <summary>
        /// A PDF 1.4 of A4 pages with the title and the lines in 10 pt Helvetica, 60 lines a page.
        /// Characters outside Latin-1 show as '?'.
        /// </summary>
        static byte[] Pdf(string title, IEnumerable<string> lines)
        {
            List<string> all = new[] { title, "" }.Concat(lines).ToList();
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>" };
            var pages = new List<string>();
            for (int i = 0; i < all.Count; i += 60)
            {
                var text = new StringBuilder("BT /F1 10 Tf 12 TL 50 800 Td");
                foreach (string line in all.Skip(i).Take(60))
                    text.Append(" (").Append(PdfText(line)).Append(") '");
                text.Append(" ET");
                objects.Add("<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + objects.Count + " 0 R >>");
                pages.Add(objects.Count + " 0 R");
            }
            objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", pages) + "] /Count " + pages.Count + " >>";
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int n = 0; n < objects.Count; n++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(n + 1).Append(" 0 obj\n").Append(objects[n]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>
        /// The text of a PDF string in ASCII: brackets and backslashes escaped, Latin-1 letters as
        /// octal codes, control characters as spaces.
        /// </summary>
        static string PdfText(string s)
        {
            var text = new StringBuilder();
            foreach (char ch in s ?? "")
            {
                if (ch == '\\' || ch == '(' || ch == ')')
                    text.Append('\\').Append(ch);
                else if (ch < 32)
                    text.Append(' ');
                else if (ch < 127)
                    text.Append(ch);
                else
                    text.Append(ch >= 160 && ch < 256 ? "\\" + Convert.ToString(ch, 8) : "?");
            }
            return text.ToString();
        }
    }
}
