// Stand-in for a SAP system: it can't be had here. It is read from a JSON file on this machine
// (see Destinations.cs for where), of this form:
//   { "tables":    { "T001W": [ { "WERKS": "1000", "LAND1": "DE" }, ... ], ... },
//     "functions": { "BAPI_PO_GETDETAIL": [ { "imports": { "PURCHASEORDER": "4500000001" },
//                                            "exports": { "PO_HEADER": { ... }, "PO_ITEMS": [ ... ] } },
//                                          { "imports": { ... }, "exception": "text" } ], ... } }
// RFC_READ_TABLE is computed over "tables". Any other function is answered by its first entry whose
// "imports" all equal the values set on the call (a string a field, an object a structure, an
// array a table row by row; no "imports" matches any call): its "exports" are set (a string a
// field, an object a structure, an array a table), or its "exception" is thrown.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SAP.Middleware.Connector
{
    internal class StandInSystem
    {
        private const string ReadTable = "RFC_READ_TABLE";

        /// <summary>One clause of a read's OPTIONS: FIELD = 'value' (a quote doubled inside), then AND or the end.</summary>
        private static readonly Regex Clause = new Regex(@"^\s*([\w/]+)\s*=\s*'((?:[^']|'')*)'\s*(?:AND\s+(?=\S)|$)", RegexOptions.IgnoreCase);

        private readonly JObject tables;
        private readonly JObject functions;

        private StandInSystem(JObject system)
        {
            tables = system["tables"] as JObject ?? new JObject();
            functions = system["functions"] as JObject ?? new JObject();
        }

        internal static StandInSystem Load(RfcConfigParameters parameters)
        {
            string folder = parameters.Value(RfcConfigParameters.AppServerHost) ?? parameters.Value(RfcConfigParameters.MessageServerHost);
            string file = Path.Combine(folder ?? "", (parameters.Value(RfcConfigParameters.SystemID) ?? "") + ".json");
            if (folder == null || !File.Exists(file))
            {
                throw new RfcCommunicationException("SAP system not reached: no file " + file);
            }
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(file))) { DateParseHandling = DateParseHandling.None })
            {
                return new StandInSystem(JObject.Load(reader));
            }
        }

        internal bool Knows(string function) => function == ReadTable || functions[function] is JArray;

        /// <summary>The fields that the function's entries name for each of its tables.</summary>
        internal IDictionary<string, List<string>> LineTypes(string function) =>
            Entries(function).SelectMany(entry => new[] { entry["imports"], entry["exports"] }).OfType<JObject>()
                .SelectMany(values => values.Properties()).Where(p => p.Value is JArray)
                .GroupBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.SelectMany(p => p.Value.OfType<JObject>()).SelectMany(row => row.Properties())
                    .Select(field => field.Name).Distinct().ToList(), StringComparer.OrdinalIgnoreCase);

        internal void Invoke(RfcFunction function)
        {
            if (!Knows(function.Name))
            {
                throw new RfcBaseException("Function module " + function.Name + " does not exist in the SAP system.");
            }
            if (function.Name == ReadTable)
            {
                Read(function);
                return;
            }
            JObject entry = Entries(function.Name).FirstOrDefault(e => !(e["imports"] is JObject imports)
                || imports.Properties().All(p => Matches(p.Value, function, p.Name)));
            if (entry == null)
            {
                throw new RfcBaseException(function.Name + ": the SAP system has no answer for these imports.");
            }
            if (entry["exception"] != null)
            {
                throw new RfcBaseException((string)entry["exception"]);
            }
            foreach (JProperty export in (entry["exports"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
            {
                Fill(function, export.Name, export.Value);
            }
        }

        private IEnumerable<JObject> Entries(string function) => (functions[function] as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();

        /// <summary>
        /// RFC_READ_TABLE: the rows of QUERY_TABLE that meet OPTIONS, each as one line (WA of DATA)
        /// of the FIELDS (all columns when none is named), each field padded to its LENGTH (its
        /// longest value) and DELIMITER between them; the call fills OFFSET and LENGTH of FIELDS.
        /// </summary>
        private void Read(RfcFunction function)
        {
            string tableName = function.GetString("QUERY_TABLE").Trim();
            if (!(tables[tableName] is JArray table))
            {
                throw new RfcBaseException("TABLE_NOT_AVAILABLE: " + tableName);
            }
            List<JObject> rows = table.OfType<JObject>().ToList();
            List<string> columns = rows.SelectMany(row => row.Properties()).Select(p => p.Name).Distinct().ToList();
            var fields = (RfcTable)function.GetTable("FIELDS");
            if (fields.RowCount == 0)
            {
                foreach (string column in columns)
                {
                    fields.Append();
                    fields.Last.SetValue("FIELDNAME", column);
                }
            }
            string delimiter = function.GetString("DELIMITER");
            var names = new List<string>();
            var lengths = new List<int>();
            int offset = 0;
            foreach (IRfcStructure field in fields)
            {
                names.Add(Column(columns, field.GetString("FIELDNAME").Trim(), "FIELD_NOT_VALID"));
                lengths.Add(rows.Select(row => Text(row[names.Last()]).Length).Append(1).Max());
                field.SetValue("OFFSET", offset);
                field.SetValue("LENGTH", lengths.Last());
                offset += lengths.Last() + delimiter.Length;
            }
            string where = string.Join(" ", ((RfcTable)function.GetTable("OPTIONS")).Select(option => option.GetString("TEXT")));
            var conditions = new List<KeyValuePair<string, string>>();
            while (where.Trim().Length > 0)
            {
                Match clause = Clause.Match(where);
                if (!clause.Success)
                {
                    throw new RfcBaseException("OPTION_NOT_VALID: " + where);
                }
                conditions.Add(new KeyValuePair<string, string>(Column(columns, clause.Groups[1].Value, "OPTION_NOT_VALID"), clause.Groups[2].Value.Replace("''", "'")));
                where = where.Substring(clause.Length);
            }
            var data = (RfcTable)function.GetTable("DATA");
            data.Clear();
            foreach (JObject row in rows.Where(row => conditions.All(c => Same(c.Value, Text(row[c.Key])))))
            {
                data.Append();
                data.Last.SetValue("WA", string.Join(delimiter, names.Select((name, i) => Text(row[name]).PadRight(lengths[i]))).TrimEnd());
            }
        }

        private static string Column(List<string> columns, string name, string error) =>
            columns.FirstOrDefault(column => string.Equals(column, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new RfcBaseException(error + ": " + name);

        private static bool Matches(JToken expected, RfcContainer values, string name)
        {
            if (expected is JObject structure)
            {
                var actual = (RfcContainer)values.GetStructure(name);
                return structure.Properties().All(p => Matches(p.Value, actual, p.Name));
            }
            if (expected is JArray rows)
            {
                IRfcTable actual = values.GetTable(name);
                return rows.Count == actual.RowCount && rows.Select((row, i) =>
                    row is JObject fields && fields.Properties().All(p => Matches(p.Value, (RfcContainer)actual[i], p.Name))).All(match => match);
            }
            return Same(Text(expected), values.GetString(name));
        }

        /// <summary>Equal up to trailing blanks, or as numbers (100.5 and 100.50).</summary>
        private static bool Same(string expected, string actual) =>
            expected.TrimEnd() == actual.TrimEnd() || (decimal.TryParse(expected, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal a)
                && decimal.TryParse(actual, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal b) && a == b);

        private static void Fill(RfcContainer values, string name, JToken value)
        {
            if (value is JObject structure)
            {
                var target = (RfcContainer)values.GetStructure(name);
                foreach (JProperty field in structure.Properties())
                {
                    Fill(target, field.Name, field.Value);
                }
            }
            else if (value is JArray rows)
            {
                var table = (RfcTable)values.GetTable(name);
                table.Clear();
                foreach (JObject row in rows.OfType<JObject>())
                {
                    table.Append();
                    foreach (JProperty field in row.Properties())
                    {
                        Fill(table.Last, field.Name, field.Value);
                    }
                }
            }
            else
            {
                values.SetValue(name, Text(value));
            }
        }

        private static string Text(JToken value) => value is JValue scalar ? RfcContainer.Text(scalar.Value) : "";
    }
}
