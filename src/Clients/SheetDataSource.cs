using Newtonsoft.Json;

namespace Galdelin.Valroren.Pro.Core.Clients
{
    /// <summary>
    /// GViz Query Language limitation: http://code.google.com/apis/visualization/documentation/querylanguage.html#limits
    //  selectors are the comma-separated list of columns values to query
    //  filters is a WHERE clause that sets a condition on values from a column
    //  escoped region for name colum(sometime you have a complex name with white spaces) use ` instead of '
    //  docs are outdated, instead use this info https://developers.google.com/chart/interactive/docs/querylanguage#where
    /// </summary>
    public class SheetDataSource
    {
        /// <summary>
        /// Needed by JSON deserialisation; SheetId still defaults to "0".
        /// </summary>
        public SheetDataSource()
        {
        }

        /// <summary>
        /// The parameter is stored as the spreadsheet id, not the sheet id.
        /// </summary>
        public SheetDataSource(string spreadSheetId)
        {
            SpreadSheetId = spreadSheetId;
        }

        /// <summary>
        /// One-letter names keep the stored string short; changing them breaks the reading of
        /// strings saved earlier.
        /// </summary>
        [JsonProperty(PropertyName = "s")]
        public string SpreadSheetId { get; set; }

        /// <summary>
        /// When set, this replaces any Columns selection in the query; Row is not used in the
        /// query.
        /// </summary>
        [JsonProperty(PropertyName = "c")]
        public Cell Cell { get; set; }

        [JsonProperty(PropertyName = "o")]
        public string Columns { get; set; }

        /// <summary>
        /// "0" selects the gid of the first sheet when no id is given.
        /// </summary>
        [JsonProperty(PropertyName = "i")]
        public string SheetId { get; set; } = "0";
    }

    public class Cell
    {
        public Cell(string column, int row)
        {
            Row = row;
            Column = column;
        }

        [JsonProperty(PropertyName = "c")]
        public string Column { get; set; }

        [JsonProperty(PropertyName = "r")]
        public int Row { get; set; }
    }
}
