// Stand-in for the Crystal Reports engine, a report renderer that no registry serves: Load needs the
// report file to exist, and the PDF export is a plain PDF that lists the data source's rows as text.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Web;

namespace CrystalDecisions.Shared
{
    /// <summary>
    /// Only these six format names exist here; Crystal Reports' ExportFormatType has more, among
    /// them HTML and character-separated formats.
    /// </summary>
    public enum ExportFormatType { NoFormat, CrystalReport, RichText, WordForWindows, Excel, PortableDocFormat }
}

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument : IDisposable
    {
        private string reportPath;
        private DataTable data;

        public void Load(string path)
        {
            if (!File.Exists(path)) throw new FileNotFoundException("Report file not found.", path);
            reportPath = path;
        }

        public void SetDataSource(DataTable table) { data = table; }

        public void ExportToHttpResponse(CrystalDecisions.Shared.ExportFormatType format, HttpResponse response, bool asAttachment, string name)
        {
            // Any format but PDF throws NotSupportedException here, whereas Crystal Reports also
            // exports to Word, Excel, rich text and its own report format.
            if (format != CrystalDecisions.Shared.ExportFormatType.PortableDocFormat) throw new NotSupportedException("Only PDF export is available.");
            byte[] pdf = Pdf(Lines());
            response.Clear();
            response.ContentType = "application/pdf";
            response.AddHeader("Content-Disposition", (asAttachment ? "attachment" : "inline") + "; filename=\"" + name + ".pdf\"");
            response.BinaryWrite(pdf);
            response.End();
        }

        public void Dispose() { data = null; }

        private List<string> Lines()
        {
            List<string> lines = new List<string> { Path.GetFileNameWithoutExtension(reportPath), "" };
            if (data == null) return lines;
            for (int r = 0; r < data.Rows.Count; r++)
            {
                StringBuilder line = new StringBuilder("Row " + (r + 1) + ":");
                foreach (DataColumn c in data.Columns)
                {
                    object value = data.Rows[r][c];
                    if (value is DBNull || value is byte[]) continue;
                    string part = " " + c.ColumnName + "=" + value + ";";
                    if (line.Length + part.Length > 110) { lines.Add(line.ToString()); line = new StringBuilder("   "); }
                    line.Append(part);
                }
                lines.Add(line.ToString());
            }
            return lines;
        }

        private static byte[] Pdf(List<string> lines)
        {
            const int perPage = 70;
            int pages = Math.Max(1, (lines.Count + perPage - 1) / perPage);
            List<string> objects = new List<string>();
            objects.Add("<< /Type /Catalog /Pages 2 0 R >>");
            StringBuilder kids = new StringBuilder();
            for (int p = 0; p < pages; p++) kids.Append(4 + 2 * p).Append(" 0 R ");
            objects.Add("<< /Type /Pages /Kids [" + kids + "] /Count " + pages + " >>");
            objects.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Courier >>");
            for (int p = 0; p < pages; p++)
            {
                StringBuilder content = new StringBuilder("BT /F1 7 Tf 9 TL 20 820 Td\n");
                for (int i = p * perPage; i < Math.Min(lines.Count, (p + 1) * perPage); i++)
                    content.Append("(").Append(Escape(lines[i])).Append(") Tj T*\n");
                content.Append("ET");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * p) + " 0 R >>");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        private static string Escape(string text)
        {
            StringBuilder s = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '\\' || c == '(' || c == ')') s.Append('\\').Append(c);
                else s.Append(c >= 32 && c < 127 ? c : '?');
            }
            return s.ToString();
        }
    }
}
