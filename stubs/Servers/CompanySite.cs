// Stand-in for the company website: the terms-and-conditions document the app downloads and
// shows. A one-page PDF written here, saying it is the demo terms.
using System.Text;

namespace Servers
{
    public static class CompanySite
    {
        public static readonly byte[] TermsAndConditionsPdf = WritePdf(
            "Galdelin - Terms and conditions (demo)",
            "These are the demo terms and conditions of the Valroren Pro app.",
            "They are served by the stand-in for the company website.");

        /// <summary>
        /// A minimal PDF 1.4: catalog, pages, one A4 page, Helvetica, and the lines as text.
        /// </summary>
        private static byte[] WritePdf(string title, params string[] lines)
        {
            var content = new StringBuilder($"BT /F1 18 Tf 72 770 Td ({Escape(title)}) Tj /F1 11 Tf");
            foreach (var line in lines)
                content.Append($" 0 -24 Td ({Escape(line)}) Tj");
            content.Append(" ET");

            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                $"<< /Length {content.Length} >>\nstream\n{content}\nendstream",
            };

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
            foreach (var offset in offsets)
                pdf.Append($"{offset:D10} 00000 n \n");
            pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
        }
    }
}
