using Galdelin.Valroren.Pro.Core.Enums;
using Galdelin.Valroren.Pro.Core.Helpers;
using Galdelin.Valroren.Pro.Core.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace Galdelin.Valroren.Pro.Core.Clients
{
    public class GoogleSheetClient
    {
        private SheetDataSource dataSource;

        public async Task<IEnumerable<T>> GetItems<T>(string workbookId, string sheetId) where T : BaseModel
        {
            var startDate = DateTime.UtcNow;

            dataSource = new SheetDataSource
            {
                SpreadSheetId = workbookId,
                SheetId = sheetId
            };

            var table = await GetTable(dataSource);

            var items = new List<T>();
            if (table == null)
                return items;

            var index = 0;

            foreach (var row in table.rows)
            {
                var convertedRow = ConvertRowToType<T>(row, table, index);
                if (convertedRow != null)
                    items.Add(convertedRow);
                index++;
            }
#if DEBUG
            var endDate = DateTime.UtcNow;
            App.Logger.Log(LogType.Info, "GoogleSheetRepository", $"GetItems successful. name: {typeof(T).Name} rows: {items.Count} executionTime: {endDate - startDate}");
#endif

            return items;
        }

        public T ConvertRowToType<T>(Row row, Table table, int rowIndex)
        {
            var fieldName = string.Empty;
            var fieldValue = string.Empty;
            try
            {
                T converted = Activator.CreateInstance<T>();

                foreach (PropertyInfo p in typeof(T).GetRuntimeProperties())
                {
                    if (p.GetMethod == null)
                        continue;

                    fieldName = p.Name;

                    var columnIndex = GetColumnIndex(fieldName, table);
                    if (columnIndex != -1 && p.SetMethod != null && row.c[columnIndex] != null)
                    {
                        object obj = row.c[columnIndex].v;

                        fieldValue = obj?.ToString();

                        if (p.PropertyType == typeof(DateTimeOffset) || p.PropertyType == typeof(DateTimeOffset?))
                        {
                            //value in google sheet
                            if (DateTimeOffset.TryParseExact(obj?.ToString(), Extensions.DateFormat, Extensions.DateCulture, DateTimeStyles.None, out DateTimeOffset dateTimeOffset))
                            {
                                p.SetValue(converted, dateTimeOffset);
                            }
                            else
                            {
                                App.Logger.Log(LogType.Warning, $"GoogleSheetRepository/{nameof(ConvertRowToType)}", $"Unable to parse DateTimeOffset. make sure you use the following format: {Extensions.DateFormat}. Make sure the dateTime column is formattedd as Plain Text, not DateTime. Value:{row.c[columnIndex].v?.ToString()},  fieldName:{fieldName}, columnIndex:{columnIndex}, rowIndex:{rowIndex}, workbookId:{dataSource.SpreadSheetId}, sheetId:{(dataSource.SheetId)}");
                            }
                        }
                        else if (p.PropertyType == typeof(int))
                        {
                            //value in google sheet
                            if (int.TryParse(obj?.ToString(), out int result))
                            {
                                p.SetValue(converted, result);
                            }
                        }
                        else if (p.PropertyType == typeof(int[]))
                        {
                            var result = obj?.ToString().Split(',').Select(int.Parse).ToArray();
                            //value in google sheet
                            p.SetValue(converted, result);
                        }
                        else if (p.PropertyType == typeof(UnitState))
                        {
                            //value in google sheet
                            p.SetValue(converted, (obj?.ToString()).ToEnum<UnitState>());
                        }
                        else if (p.PropertyType == typeof(UnitType))
                        {
                            //value in google sheet
                            p.SetValue(converted, (obj?.ToString()).ToEnum<UnitType>());
                        }
                        else if (p.PropertyType == typeof(RideType))
                        {
                            //value in google sheet
                            p.SetValue(converted, (obj?.ToString()).ToEnum<RideType>());
                        }
                        else if (p.PropertyType == typeof(UsageType))
                        {
                            //value in google sheet
                            p.SetValue(converted, (obj?.ToString()).ToEnum<UsageType>());
                        }
                        else
                        {
                            p.SetValue(converted, obj);
                        }
                    }
                }
                return converted;
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, $"GoogleSheetRepository/{nameof(ConvertRowToType)}", $"Value:{fieldValue}, fieldName:{fieldName}, rowIndex:{rowIndex} (not the same as rownumber: 0 is the 1st row after header), workbookId:{dataSource.SpreadSheetId}, sheetId:{(dataSource.SheetId)}, ex: {ex.ToString()}");
                return default(T);
            }
        }

        public virtual async Task<Table> GetTable(SheetDataSource dataSource)
        {
            try
            {
                var json = await GetJson(dataSource);
                var root = JsonConvert.DeserializeObject<Rootobject>(json);
                return root.table;
            }
            catch (JsonReaderException)
            {
                //cannot read the sheet (it might be null or empty)
                return null;
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, $"GoogleSheetService/{nameof(GetTable)}", ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Get json from Google API
        /// using GViz: http://code.google.com/apis/visualization/documentation/querylanguage.html#limits
        /// docs are outdated, instead use this info https://developers.google.com/chart/interactive/docs/querylanguage#where
        /// </summary>
        /// <returns>resulting json</returns>
        public virtual async Task<string> GetJson(SheetDataSource dataSource)
        {
            try
            {
                if (dataSource == null || string.IsNullOrEmpty(dataSource.SpreadSheetId) || string.IsNullOrEmpty(dataSource.SheetId))
                    return null;

                var columns = "";

                if (dataSource.Columns != null)
                {
                    columns = "&tq=" + WebUtility.UrlEncode("select " + dataSource.Columns.ToUniqueColumns());
                }

                if (dataSource.Cell != null)
                {
                    columns = "&tq=" + WebUtility.UrlEncode("select " + dataSource.Cell.Column);
                }

                var url = $"{Environment.GetEnvironmentVariable("VALROREN_SHEETS_URL") ?? "https://docs.google.com"}/spreadsheets/d/{dataSource.SpreadSheetId}/gviz/tq?gid={dataSource.SheetId}{columns}";
                return await GetJson(url);
            }
            catch (Exception ex)
            {
                App.Logger.Log(LogType.Exception, $"GoogleSheetService/{nameof(GetJson)}", ex.ToString());
                return null;
            }
        }

        private async Task<string> GetJson(string url)
        {
            var response = await RequestHelper.Get(url);
            //remov unnescessary part of response
            response = response.CleanupJson();
            return response;
        }

        private int GetColumnIndex(string displayColumn, Table table)
        {
            var index = Array.IndexOf(table.cols.Select(x => x.DisplayText).ToArray(), displayColumn);
            if (index == -1)
            {
                index = Array.IndexOf(table.cols.Select(x => x.id).ToArray(), displayColumn);
            }

            return index;
        }
    }
}
