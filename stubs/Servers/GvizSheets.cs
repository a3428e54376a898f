// Stand-in for the Google Sheets gviz endpoint (/spreadsheets/d/{workbook}/gviz/tq?gid={gid}):
// builds the response of one sheet from the CSV file {gid}.csv. The header row gives the column
// labels; each column is typed "number" or "boolean" when all its non-empty values are numbers or
// TRUE/FALSE, otherwise "string" (dates stay text, as the app's sheets keep them). A value starting
// with ' is text, as in Sheets. Empty cells are null cells. The response has the form the real
// service sends: /*O_o*/ google.visualization.Query.setResponse({...});
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Servers
{
    public class GvizSheets
    {
        private readonly string folder;

        public GvizSheets(string folder)
        {
            this.folder = folder;
        }

        /// <summary>
        /// The gviz response text of the sheet, or null when there is no such sheet. The file is
        /// read on every request, so a changed file is served at once.
        /// </summary>
        public string GetResponse(string gid)
        {
            var records = ReadSheet(gid);
            if (records == null)
                return null;
            var header = records.Count > 0 ? records[0] : new List<string>();
            var rows = records.Skip(1).Where(r => r.Any(v => v.Length > 0)).ToList();
            return "/*O_o*/\ngoogle.visualization.Query.setResponse(" + ToJson(header, rows) + ");";
        }

        /// <summary>
        /// The sheet's rows as column label to trimmed cell text, empty cells left out (the
        /// tracking API stand-in seeds its state from them); empty when there is no such sheet.
        /// </summary>
        public List<Dictionary<string, string>> ReadRows(string gid)
        {
            var records = ReadSheet(gid) ?? new List<List<string>>();
            var header = records.Count > 0 ? records[0] : new List<string>();
            return records.Skip(1)
                .Select(r => header.Select((label, i) => (label, value: Cell(r, i))).Where(c => c.value.Length > 0).ToDictionary(c => c.label, c => c.value))
                .Where(r => r.Count > 0)
                .ToList();
        }

        private List<List<string>> ReadSheet(string gid)
        {
            if (gid.Any(ch => !char.IsAsciiLetterOrDigit(ch) && ch != '-' && ch != '_'))
                return null;
            var file = Path.Combine(folder, gid + ".csv");
            return File.Exists(file) ? ReadCsv(File.ReadAllText(file)) : null;
        }

        private static string ToJson(List<string> header, List<List<string>> rows)
        {
            var types = header.Select((_, i) => ColumnType(rows.Select(r => Cell(r, i)))).ToArray();
            using var stream = new MemoryStream();
            using (var json = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                json.WriteStartObject();
                json.WriteString("version", "0.6");
                json.WriteString("reqId", "0");
                json.WriteString("status", "ok");
                json.WriteString("sig", "0");
                json.WriteStartObject("table");
                json.WriteStartArray("cols");
                for (int i = 0; i < header.Count; i++)
                {
                    json.WriteStartObject();
                    json.WriteString("id", ColumnId(i));
                    json.WriteString("label", header[i]);
                    json.WriteString("type", types[i]);
                    if (types[i] == "number")
                        json.WriteString("pattern", "General");
                    json.WriteEndObject();
                }
                json.WriteEndArray();
                json.WriteStartArray("rows");
                foreach (var row in rows)
                {
                    json.WriteStartObject();
                    json.WriteStartArray("c");
                    for (int i = 0; i < header.Count; i++)
                        WriteCell(json, Cell(row, i), types[i]);
                    json.WriteEndArray();
                    json.WriteEndObject();
                }
                json.WriteEndArray();
                json.WriteNumber("parsedNumHeaders", 1);
                json.WriteEndObject();
                json.WriteEndObject();
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        private static void WriteCell(Utf8JsonWriter json, string value, string type)
        {
            if (value.Length == 0)
            {
                json.WriteNullValue();
                return;
            }
            json.WriteStartObject();
            json.WritePropertyName("v");
            if (type == "number")
            {
                // Like the real service, whole numbers are written as 1.0, so every number reads as a double.
                var number = ParseNumber(value).Value.ToString("R", CultureInfo.InvariantCulture);
                json.WriteRawValue(number.Contains('.') || number.Contains('E') ? number : number + ".0");
                json.WriteString("f", value);
            }
            else if (type == "boolean")
            {
                var flag = bool.Parse(value);
                json.WriteBooleanValue(flag);
                json.WriteString("f", flag ? "TRUE" : "FALSE");
            }
            else
            {
                json.WriteStringValue(value.StartsWith('\'') ? value.Substring(1) : value);
            }
            json.WriteEndObject();
        }

        private static string ColumnType(IEnumerable<string> values)
        {
            var filled = values.Where(v => v.Length > 0).ToList();
            if (filled.Count > 0 && filled.All(v => ParseNumber(v) != null))
                return "number";
            if (filled.Count > 0 && filled.All(v => bool.TryParse(v, out _)))
                return "boolean";
            return "string";
        }

        private static double? ParseNumber(string value)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) && double.IsFinite(number)
                ? number
                : null;
        }

        private static string Cell(List<string> row, int index)
        {
            return index < row.Count ? row[index].Trim() : "";
        }

        /// <summary>
        /// Column letters as in the sheet: A..Z, AA, AB, ...
        /// </summary>
        private static string ColumnId(int index)
        {
            var id = "";
            for (index++; index > 0; index = (index - 1) / 26)
                id = (char)('A' + (index - 1) % 26) + id;
            return id;
        }

        /// <summary>
        /// RFC 4180 CSV: comma-separated, fields may be quoted with "" for a quote inside.
        /// </summary>
        private static List<List<string>> ReadCsv(string text)
        {
            var records = new List<List<string>>();
            var record = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (quoted)
                {
                    if (ch == '"' && i + 1 < text.Length && text[i + 1] == '"')
                        field.Append(text[++i]);
                    else if (ch == '"')
                        quoted = false;
                    else
                        field.Append(ch);
                }
                else if (ch == '"')
                    quoted = true;
                else if (ch == ',')
                {
                    record.Add(field.ToString());
                    field.Clear();
                }
                else if (ch == '\n')
                {
                    record.Add(field.ToString());
                    field.Clear();
                    records.Add(record);
                    record = new List<string>();
                }
                else if (ch != '\r' && ch != '\uFEFF')
                    field.Append(ch);
            }
            if (field.Length > 0 || record.Count > 0)
            {
                record.Add(field.ToString());
                records.Add(record);
            }
            return records;
        }
    }
}
