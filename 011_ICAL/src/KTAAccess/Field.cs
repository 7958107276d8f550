/*
 * Represents one named field of a capture document. It reads the field's value, validity, error
 * text and page rectangle from the capture document service on first access and caches them. Every
 * getter and setter of those values goes through EnsurePropertiesLoaded, so the first touch costs
 * one service call; SetProperties followed by MarkPropertiesLoaded fills the same state without
 * that call. Setters record real changes as flags in modified, AddModifiedProperties turns them
 * into update entries, and MarkUnmodified clears them. Candidates and the table are created lazily
 * and cached.
 */
using Agility.Sdk.Model.Capture;
using ICAL.ComponentAccess;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using TotalAgility.Sdk;

namespace ICAL.KTAAccess
{
    public class Field : IField
    {
        internal static FieldSystemPropertyIdentityCollection SystemPropertyIdentityCollection
        {
            get { return Field.systemPropertyIdentityCollection; }
        }
        public bool HasTable
        {
            get { return this.hasTable; }
        }
        /// <summary>
        /// Builds the shared list of system property names requested for every field.
        /// LoadProperties asks for exactly these, plus the table properties when the field has a
        /// table.
        /// </summary>
        static Field()
        {
            Field.systemPropertyIdentityCollection = new FieldSystemPropertyIdentityCollection();
            Field.systemPropertyIdentityCollection.Add(new FieldSystemPropertyIdentity { Name = "Value" });
            Field.systemPropertyIdentityCollection.Add(new FieldSystemPropertyIdentity { Name = "Valid" });
            Field.systemPropertyIdentityCollection.Add(new FieldSystemPropertyIdentity { Name = "ErrorDescription" });
            Field.systemPropertyIdentityCollection.Add(new FieldSystemPropertyIdentity { Name = "Left" });
            Field.systemPropertyIdentityCollection.Add(new FieldSystemPropertyIdentity { Name = "Top" });
            Field.systemPropertyIdentityCollection.Add(new FieldSystemPropertyIdentity { Name = "PageIndex" });
            Field.systemPropertyIdentityCollection.Add(new FieldSystemPropertyIdentity { Name = "Width" });
            Field.systemPropertyIdentityCollection.Add(new FieldSystemPropertyIdentity { Name = "Height" });
        }
        /// <summary>
        /// hasTable is fixed here and never changes. It decides whether Table returns an object and
        /// whether table properties are requested.
        /// </summary>
        public Field(CoreDocument document, string fieldName, bool hasTable = false)
        {
            this.document = document;
            this.name = fieldName;
            // A field gets a table when hasTable is set or when it is named exactly "LineItems".
            this.hasTable = hasTable || (fieldName == "LineItems");
        }
        /// <summary>
        /// Creates its own CoreDocument from the session and document id. hasTable stays false, so
        /// Table returns null, even for a field named "LineItems".
        /// </summary>
        public Field(string sessionId, string documentId, string fieldName)
        {
            this.document = new CoreDocument(sessionId, documentId);
            this.name = fieldName;
        }
        /// <summary>
        /// Treats null and the empty string as equal. Because of this, assigning "" to a field
        /// whose value is null does not mark it modified.
        /// </summary>
        internal static bool AreEqual(string str1, string str2)
        {
            if (str1 == null)
            {
                str1 = "";
            }
            if (str2 == null)
            {
                str2 = "";
            }
            return str1 == str2;
        }
        internal CaptureDocumentService DocumentService
        {
            get { return this.document.DocumentService; }
        }
        /// <summary>
        /// The first read calls LoadAlternatives through the service. Later reads return the cached
        /// list, which is not refreshed.
        /// </summary>
        public ICandidateList Candidates
        {
            get
            {
                if (this.alternatives == null)
                {
                    this.LoadAlternatives();
                }
                return this.alternatives;
            }
        }
        public string ErrorDescription
        {
            get
            {
                this.EnsurePropertiesLoaded();
                return this.errorDescription;
            }
            set
            {
                this.EnsurePropertiesLoaded();
                if (false == Field.AreEqual(this.errorDescription, value))
                {
                    this.errorDescription = value;
                    this.modified |= Modification.ErrorDescription;
                }
            }
        }
        public int Height
        {
            get
            {
                this.EnsurePropertiesLoaded();
                return this.height;
            }
        }
        /// <summary>
        /// Returns true when the field has no page position (PageIndex -1, the default before or
        /// without loaded values). Otherwise it is false if any document word with confidence below
        /// 1 on the same page has its top-left corner inside the field's rectangle. The rectangle
        /// is half-open: with Left 100 and Width 50, a word at Left 149 counts and one at Left 150
        /// does not. Only a word's corner is tested, not its full extent.
        /// </summary>
        public bool IsOCRConfident
        {
            get
            {
                if (this.PageIndex <= -1)
                {
                    return true;
                }
                return (this.document.Words.Find(word => word.Confidence < 1 && word.PageIndex == this.PageIndex && word.Top >= this.Top && word.Top < (this.Top + this.Height) && word.Left >= this.Left && word.Left < (this.Left + this.Width)) == null);
            }
        }
        public int Left
        {
            get
            {
                this.EnsurePropertiesLoaded();
                return this.left;
            }
        }
        public string Name
        {
            get { return this.name; }
        }
        public int PageIndex
        {
            get
            {
                this.EnsurePropertiesLoaded();
                return this.pageIndex;
            }
        }
        /// <summary>
        /// Returns null when the field has no table. Otherwise it creates a FieldTable once and
        /// keeps it, so later reads and AddModifiedProperties share one instance.
        /// </summary>
        public ITable Table
        {
            get
            {
                if (!this.hasTable)
                {
                    return null;
                }
                if (this.table == null)
                {
                    this.table = new FieldTable(this.document, this);
                }
                return this.table;
            }
        }
        /// <summary>
        /// A null value is reported as the empty string.
        /// </summary>
        public string Text
        {
            get
            {
                this.EnsurePropertiesLoaded();
                if (this.text == null)
                {
                    return string.Empty;
                }
                return this.text;
            }
            set
            {
                // The comparison goes through the Text getter, so null and "" count as the same.
                // The Text flag is set only on an actual change.
                this.EnsurePropertiesLoaded();
                if (false == Field.AreEqual(this.Text, value))
                {
                    this.text = value;
                    this.modified |= Modification.Text;
                }
            }
        }
        public int Top
        {
            get
            {
                this.EnsurePropertiesLoaded();
                return this.top;
            }
        }
        public bool Valid
        {
            get
            {
                this.EnsurePropertiesLoaded();
                return this.valid;
            }
            set
            {
                this.EnsurePropertiesLoaded();
                if (this.valid != value)
                {
                    this.valid = value;
                    this.modified |= Modification.Valid;
                }
            }
        }
        public int Width
        {
            get
            {
                this.EnsurePropertiesLoaded();
                return this.width;
            }
        }
        /// <summary>
        /// The edit helpers rewrite the whole text and assign it through the Text setter. That way
        /// change tracking applies to them too.
        /// </summary>
        public void Insert(int charIndex, string value)
        {
            this.Text = TextContainer.Insert(this.Text, charIndex, value);
        }
        public void Remove(int charIndex, int length = 1)
        {
            this.Text = TextContainer.Remove(this.Text, charIndex, length);
        }
        public void Substitute(int charIndex, int length, string value)
        {
            this.Text = TextContainer.Substitute(this.Text, charIndex, length, value);
        }
        public bool Modified
        {
            get { return this.modified != Modification.None; }
        }
        public T unwrap<T>()
        {
            return default(T);
        }
        private void EnsurePropertiesLoaded()
        {
            if (false == this.propertiesLoaded)
            {
                this.LoadProperties();
            }
        }
        /// <summary>
        /// Fetches this field's properties with one service call. The table case builds a new
        /// identity collection instead of adding to the static one, which is shared by all fields.
        /// If the service returns nothing, the defaults stay (-1 geometry, null text), and the
        /// field is still marked loaded, so the call is not retried. The elapsed time is logged.
        /// </summary>
        private void LoadProperties()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            FieldSystemPropertyIdentityCollection identityCollection = Field.systemPropertyIdentityCollection;
            if (this.hasTable)
            {
                identityCollection = new FieldSystemPropertyIdentityCollection();
                identityCollection.AddRange(Field.systemPropertyIdentityCollection);
                identityCollection.AddRange(FieldTable.TablePropertyIdentityCollection);
            }
            var identityPropertyCollection = new FieldPropertiesIdentityCollection();
            identityPropertyCollection.Add(new FieldPropertiesIdentity(this.name, identityCollection));
            FieldPropertiesCollection values = this.DocumentService.GetDocumentFieldPropertyValues(this.document.SessionId, null, this.document.DocumentID, identityPropertyCollection);
            if (values.Count > 0)
            {
                this.SetProperties(values[0].PropertyCollection);
            }
            this.MarkPropertiesLoaded();
            KTAComponent.LogPerformance("Loading of field " + Name, sw.ElapsedMilliseconds);
        }
        /// <summary>
        /// Copies known property values into the cached fields by name; names not in the switch are
        /// ignored. When any property name starts with "Table", the whole collection is handed to
        /// the FieldTable, which is reached through Table and so created on demand.
        /// </summary>
        internal void SetProperties(FieldSystemPropertyCollection properties)
        {
            var tableValuesExist = false;
            foreach (FieldSystemProperty property in properties)
            {
                string name = property.SystemFieldIdentity.Name;
                switch (name)
                {
                    case "PageIndex":
                        this.pageIndex = (int)property.Value;
                        break;

                    case "Top":
                        this.top = (int)property.Value;
                        break;

                    case "Left":
                        this.left = (int)property.Value;
                        break;

                    case "Width":
                        this.width = (int)property.Value;
                        break;

                    case "Height":
                        this.height = (int)property.Value;
                        break;

                    case "Value":
                        this.text = (string)property.Value;
                        break;

                    case "Valid":
                        this.valid = (bool)property.Value;
                        break;

                    case "ErrorDescription":
                        this.errorDescription = (string)property.Value;
                        break;
                }

                if (property.SystemFieldIdentity.Name.StartsWith("Table"))
                {
                    tableValuesExist = true;
                }
            }

            if (tableValuesExist)
            {
                ((FieldTable)Table).SetProperties(properties);
            }
        }
        /// <summary>
        /// Lets values supplied through SetProperties count as loaded, so later getters do not call
        /// the service again.
        /// </summary>
        internal void MarkPropertiesLoaded()
        {
            this.propertiesLoaded = true;
        }
        /// <summary>
        /// Requests this field's alternatives from the service. An entry is dropped only when it
        /// has zero or lower confidence and also empty text; every other entry becomes an
        /// Alternative.
        /// </summary>
        private void LoadAlternatives()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            string sessionId = this.document.SessionId;
            string documentID = this.document.DocumentID;
            FieldAlternative2Collection col = this.DocumentService.GetDocumentFieldAlternatives2(sessionId, documentID, new FieldIdentity(this.name, -1, -1), 99999);
            List<Alternative> alternatives = new List<Alternative>();
            foreach (FieldAlternative2 item in col)
            {
                if (item.Confidence > 0 || false == string.IsNullOrEmpty(item.Text))
                {
                    alternatives.Add(new Alternative(this.document, item));
                }
            }
            this.alternatives = new Alternatives(this.name, alternatives);
            KTAComponent.LogPerformance("Loading of alternatives of " + Name, sw.ElapsedMilliseconds);
        }
        /// <summary>
        /// True when Valid or ErrorDescription changed. These flags are reported here and are not
        /// written by AddModifiedProperties.
        /// </summary>
        public bool StatusValuesModified
        {
            get { return Modification.Valid == (this.modified & Modification.Valid) || Modification.ErrorDescription == (this.modified & Modification.ErrorDescription); }
        }
        /// <summary>
        /// Adds an update for "Value" only when the text changed, writing null as an empty string.
        /// Table changes are appended only if Table has already been accessed; otherwise none
        /// exist.
        /// </summary>
        internal void AddModifiedProperties(FieldPropertiesCollection collection)
        {
            if (Modification.Text == (this.modified & Modification.Text))
            {
                var updates = new FieldSystemPropertyCollection();
                updates.Add(new FieldSystemProperty(new FieldSystemPropertyIdentity { Name = "Value" }, this.text ?? string.Empty));
                collection.Add(new FieldProperties(new RuntimeFieldIdentity(this.Name, -1, -1), updates));
            }

            if (null != this.table)
            {
                this.table.AddModifiedProperties(collection);
            }
        }
        /// <summary>
        /// Clears every change flag, so Modified and StatusValuesModified report false until the
        /// next change.
        /// </summary>
        internal void MarkUnmodified()
        {
            this.modified = Modification.None;
        }
        private static FieldSystemPropertyIdentityCollection systemPropertyIdentityCollection;
        private CoreDocument document;
        private bool propertiesLoaded;
        private string name;
        private bool valid;
        private string errorDescription;
        /// <summary>
        /// -1 means no position is known. IsOCRConfident relies on this to skip the word check.
        /// </summary>
        private int pageIndex = -1;
        private int top = -1;
        private int left = -1;
        private int width = -1;
        private int height = -1;
        private string text;
        /// <summary>
        /// Used as a set of bit flags: setters OR flags in, and readers test them with &amp;.
        /// </summary>
        private Modification modified;
        private Alternatives alternatives;
        private FieldTable table;
        private bool hasTable;
    }
}
