/*
 * Represents named string parameters exchanged with the server and converts a cursor parameter's
 * JSON text into a DataTable. QueryParamList keeps parameters in insertion order. Name lookup
 * returns the first exact, case-sensitive match.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CarabiServerAPI.SystemTasks
{
    /// <summary>
    /// Параметр запроса. Значение курсора (тип CURSOR) - JSON {"columns": [...], "rows": [[...], ...]}
    /// </summary>
    public class QueryParam
    {
        public QueryParam(string name, string value)
        {
            ParamName = name;
            ParamValue = value;
        }

        public string ParamName { get; set; }
        public string ParamValue { get; set; }
        /// <summary>
        /// CoreService overwrites this default with the type field the server sends, which may be
        /// null.
        /// </summary>
        public string ParamType { get; set; } = "VARCHAR";

        /// <summary>
        /// Строки и столбцы курсора
        /// </summary>
        public DataTable GetDataTable()
        {
            // ParamValue must be a JSON object with columns and rows arrays. JObject.Parse throws
            // on any other text.
            JObject cursor = JObject.Parse(ParamValue);
            DataTable dt = new DataTable(ParamName);
            foreach (var column in cursor["columns"])
                dt.Columns.Add(column.ToString());
            // Every cell becomes its JSON text, and JSON null becomes DBNull. For example, columns
            // ["ID","NAME"] and row [7, null] give ID "7" and NAME DBNull. A row with more values
            // than there are columns makes Rows.Add throw.
            foreach (JArray row in cursor["rows"])
                dt.Rows.Add(row.Select(v => v.Type == JTokenType.Null ? DBNull.Value : (object)v.ToString()).ToArray());
            return dt;
        }
    }

    public class QueryParamList
    {
        public List<QueryParam> Params { get; } = new List<QueryParam>();

        public void Add(QueryParam param)
        {
            Params.Add(param);
        }

        public QueryParam GetParamByName(string name)
        {
            // Returns null when no parameter has this name.
            return Params.Find(p => p.ParamName == name);
        }
    }
}
