using Galdelin.Valroren.Pro.Core.Models;
using Newtonsoft.Json;
using System;
using System.Linq;

namespace Galdelin.Valroren.Pro.Core.Clients
{
    /// <summary>
    /// Extensions for Google Sheets API
    /// </summary>
    public static class GoogleSheetsExtensions
    {
        #region GViz

        /// <summary>
        /// Determines whether a table has all the columns in data source.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="dataSource">The data source.</param>
        /// <returns>
        ///   <c>true</c> if the specified table has all columns in data source; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasAllColumnsInDataSource(this Table table, SheetDataSource dataSource)
        {
            // Throws if Columns is null; entries are compared to column ids exactly, so spaces
            // after commas make a column count as missing.
            var dataSourceColumns = dataSource.Columns.Split(',');
            foreach (var column in dataSourceColumns)
            {
                if (!table.cols.Any(x => x.id == column))
                    return false;
            }

            return true;
        }

        public static Table ToTable(this string json)
        {
            try
            {
                // The response wrapper is removed here as well, so raw service text can be passed
                // in directly.
                json = json.CleanupJson();

                var root = JsonConvert.DeserializeObject<Rootobject>(json);
                return root.table;
            }
            catch (Exception)
            {
                // Any parse failure, including a wrapper left in place, gives null instead of
                // throwing.
                return null;
            }
        }

        public static SheetDataSource ToDataSource(this string dataSource)
        {
            // Reads back the short property names "s", "c", "o" and "i" written by
            // ToDataSourceString.
            return JsonConvert.DeserializeObject<SheetDataSource>(dataSource);
        }

        public static string ToDataSourceString(this SheetDataSource dataSource)
        {
            return JsonConvert.SerializeObject(dataSource);
        }

        /// <summary>
        /// Strips the script wrapper so that only the JSON object remains for deserialising.
        /// </summary>
        public static string CleanupJson(this string json)
        {
            //remove comment start
            json = json.Replace("/*O_o*/", "");

            //Remove break lines at the end
            json = json.Replace(Environment.NewLine, "");
            // The wrapper is removed only after the newlines, so that the trailing ");" sits at
            // the very end.
            json = json.Replace("google.visualization.Query.setResponse(", "");

            //remove comment end
            if (json.EndsWith(");"))
                json = json.Remove(json.Length - 2);

            return json;
        }

        public static string ToUniqueColumns(this string columns)
        {
            if (string.IsNullOrEmpty(columns))
                return columns;

            // Empty entries and repeats are dropped, e.g. "A,,B,A" becomes "A,B"; the order of
            // first appearance is kept.
            return string.Join(",", columns.Split(',').Where(x => !string.IsNullOrEmpty(x)).Distinct().ToArray());
        }

        #endregion GViz
    }
}
