/*
 * Mirrors the JSON returned by the sheet query endpoint: a root object wraps a table of column
 * descriptors and rows whose cells each hold a raw value and a formatted string.
 */
namespace Galdelin.Valroren.Pro.Core.Clients
{
    public class Rootobject
    {
        public string version { get; set; }
        public string reqId { get; set; }
        public string status { get; set; }
        public string sig { get; set; }
        public Table table { get; set; }
    }

    public class Table
    {
        public Col[] cols { get; set; }
        public Row[] rows { get; set; }
    }

    public class Col
    {
        public string id { get; set; }
        public string label { get; set; }
        public string type { get; set; }
        public string pattern { get; set; }

        /// <summary>
        /// Prefers the label and falls back to the id when the label is null or empty, e.g. label
        /// "" with id "B" gives "B".
        /// </summary>
        public string DisplayText
        {
            get
            {
                if (!string.IsNullOrEmpty(label))
                    return label;
                return id;
            }
        }
    }

    public class Row
    {
        public C[] c { get; set; }
    }

    public class C
    {
        public object v { get; set; }
        public string f { get; set; }
    }
}
