// Stand-in for the SAP connector's function, structure and table types (SAP.Middleware.Connector).
// The stand-in system has no data dictionary: a field holds whatever was set, and one never set
// reads as empty (0 as a number).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace SAP.Middleware.Connector
{
    /// <summary>The members that functions and structures share.</summary>
    public interface IRfcDataContainer
    {
        void SetValue(string name, object value);
        object GetValue(string name);
        string GetString(string name);
        int GetInt(string name);
        float GetFloat(string name);
        char GetChar(string name);
        IRfcStructure GetStructure(string name);
        IRfcTable GetTable(string name);
    }

    public interface IRfcStructure : IRfcDataContainer
    {
    }

    public interface IRfcFunction : IRfcDataContainer
    {
        /// <summary>Runs the function in the destination's system.</summary>
        void Invoke(RfcDestination destination);
    }

    public interface IRfcTable : IEnumerable<IRfcStructure>
    {
        int RowCount { get; }
        IRfcStructure this[int index] { get; }
        RfcTableMetadata Metadata { get; }

        /// <summary>Adds a blank row at the end.</summary>
        void Append();

        /// <summary>Adds a blank row at the top.</summary>
        void Insert();

        void Delete(int index);
    }

    public class RfcTableMetadata
    {
        internal RfcTableMetadata(IList<string> fields)
        {
            LineType = new RfcStructureMetadata(fields);
        }

        public RfcStructureMetadata LineType { get; }
    }

    public class RfcStructureMetadata
    {
        private readonly IList<string> fields;

        internal RfcStructureMetadata(IList<string> fields)
        {
            this.fields = fields;
        }

        /// <summary>-1 for a field that the line doesn't have.</summary>
        public int TryNameToIndex(string name) => fields.IndexOf(name);
    }

    internal class RfcContainer : IRfcDataContainer
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public void SetValue(string name, object value) => values[name] = value;

        public object GetValue(string name) => values.TryGetValue(name, out object value) && value != null ? value : "";

        public string GetString(string name) => Text(GetValue(name));

        public int GetInt(string name) => (int)Number(name);

        public float GetFloat(string name) => (float)Number(name);

        public char GetChar(string name) => GetString(name).Length > 0 ? GetString(name)[0] : ' ';

        public IRfcStructure GetStructure(string name) => Element(name, () => new RfcStructure());

        public IRfcTable GetTable(string name) => Element(name, () => NewTable(name));

        /// <summary>
        /// A table reached through a structure, or one that the function's entries never name, gets
        /// an empty line type, so its Metadata.LineType.TryNameToIndex gives -1 for every field; in
        /// the SAP connector the line type comes from the system's data dictionary.
        /// </summary>
        protected virtual RfcTable NewTable(string name) => new RfcTable(new List<string>());

        private T Element<T>(string name, Func<T> create)
        {
            if (!(values.TryGetValue(name, out object value) && value is T element))
            {
                values[name] = element = create();
            }
            return element;
        }

        private decimal Number(string name)
        {
            string text = GetString(name).Trim();
            return text.Length == 0 ? 0 : decimal.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        internal static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? "";
    }

    internal class RfcStructure : RfcContainer, IRfcStructure
    {
    }

    internal class RfcFunction : RfcContainer, IRfcFunction
    {
        private readonly IDictionary<string, List<string>> lineTypes;

        internal RfcFunction(string name, IDictionary<string, List<string>> lineTypes)
        {
            Name = name;
            this.lineTypes = lineTypes;
        }

        internal string Name { get; }

        public void Invoke(RfcDestination destination) => destination.System.Invoke(this);

        protected override RfcTable NewTable(string name) =>
            new RfcTable(lineTypes.TryGetValue(name, out List<string> fields) ? fields : new List<string>());
    }

    internal class RfcTable : IRfcTable
    {
        private readonly List<RfcStructure> rows = new List<RfcStructure>();

        internal RfcTable(IList<string> lineType)
        {
            Metadata = new RfcTableMetadata(lineType);
        }

        public int RowCount => rows.Count;

        public IRfcStructure this[int index] => rows[index];

        public RfcTableMetadata Metadata { get; }

        public void Append() => rows.Add(new RfcStructure());

        /// <summary>
        /// The new row always goes to index 0, since this stub keeps no current row; the SAP
        /// connector's Insert puts the new row at the table's current position.
        /// </summary>
        public void Insert() => rows.Insert(0, new RfcStructure());

        public void Delete(int index) => rows.RemoveAt(index);

        internal void Clear() => rows.Clear();

        internal RfcStructure Last => rows[rows.Count - 1];

        public IEnumerator<IRfcStructure> GetEnumerator() => ((IEnumerable<IRfcStructure>)rows).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
