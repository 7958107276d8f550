// Part of the capture engine stand-in: builds a document, or a project with its classes and search
// databases, from a JSON file, where the engine would read them from its images and project. What
// the engine's locators found is given in the file; they are not rebuilt here.
//
// Document: { "guid", "fileName", "class", "originalClass",
//   "pages": [ { "width", "height", "xRes", "yRes", "file" } ],
//   "representations": [ { "words": [ { "text", "page", "box": [left, top, width, height], "confidence" } ] } ],
//   "fields" and "locators": [ { "name", "text", "page", "box", "words": [word indexes], "confidence",
//       "valid", "alternatives": [ { "text", "confidence", "page", "box", "words",
//           "subFields": [ { "name", "text", "confidence", "page", "box", "words" } ], "table" } ],
//       "table": { "columns": [names], "rows": [ [cell text, or { "text", "page", "box", "words" }] ] } } ],
//   "xValues": { name: value } }
// Text and box left out are taken from the words listed. Lines and blocks are made from the words.
// Project: { "classes": [ { "name", "parent", "locators": [ { "name", "database", "minConfidence" },
//   { "name", "format": true } ] } ], "databases": [ { "name", "associative", "columns": [names],
//   "search": [names of the columns searched], "records": [ [values] ] } ] }
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kofax.Cascade.Project;
using Kofax.Cascade.XDoc;
using Newtonsoft.Json.Linq;

namespace CaptureEngine
{
    public static class Loader
    {
        /// <summary>
        /// The largest gap inside a text block, in millimetres.
        /// </summary>
        const double BlockGap = 5;

        public static XDocument LoadDocument(string path)
        {
            JObject json = JObject.Parse(File.ReadAllText(path));
            var pages = new Items<XPage>(Items(json["pages"]).Select(page => new XPage
            {
                Width = (double?)page["width"] ?? 0,
                Height = (double?)page["height"] ?? 0,
                XRes = (int?)page["xRes"] ?? 300,
                YRes = (int?)page["yRes"] ?? (int?)page["xRes"] ?? 300,
                SourceFileName = (string)page["file"] ?? path
            }));
            var doc = new XDocument(pages)
            {
                FileName = (string)json["fileName"] ?? path,
                ExtractionClass = (string)json["class"],
                OriginalClassBeforeRedirection = (string)json["originalClass"] ?? (string)json["class"]
            };
            if (json["guid"] != null)
                doc.GUID = (string)json["guid"];

            foreach (JToken representationJson in Items(json["representations"]))
            {
                var representation = new XRepresentation();
                foreach (JToken word in Items(representationJson["words"]))
                    representation.AddWord(Place(new XWord { PageIndex = 0, Confidence = (double?)word["confidence"] ?? 1 }, word, null, null));
                representation.AnalyzeLines();
                representation.AnalyzeBlocks((int)(BlockGap / 25.4 * (pages.Count > 0 ? pages[0].XRes : 300)));
                ((Items<CscXDocRepresentation>)doc.Representations).Add(representation);
            }

            CscXDocWords words = doc.Representations.Count > 0 ? doc.Representations[0].Words : new XWords();
            foreach (JToken field in Items(json["fields"]))
                ((XFields)doc.Fields).Add(Field(field, words));
            foreach (JToken locator in Items(json["locators"]))
                ((XFields)doc.Locators).Add(Field(locator, words));
            foreach (JProperty value in Items(json["xValues"]))
                doc.XValues.Add(value.Name, (string)value.Value, true);
            return doc;
        }

        public static XProject LoadProject(string path)
        {
            JObject json = JObject.Parse(File.ReadAllText(path));
            var project = new XProject();
            foreach (JToken classJson in Items(json["classes"]))
            {
                var docClass = new XClass { Name = (string)classJson["name"] };
                foreach (JToken locator in Items(classJson["locators"]))
                {
                    var method = locator["database"] != null
                        ? new XDatabaseLocator { DatabaseName = (string)locator["database"], MinConfidence = (double?)locator["minConfidence"] ?? 0 }
                        : (bool?)locator["format"] == true ? (Kofax.Cascade.ICscExtractionMethod)new XFormatLocator() : null;
                    docClass.LocatorList[(string)locator["name"]] = new XLocatorDef { LocatorMethod = method };
                }
                project.Classes[docClass.Name] = docClass;
            }
            foreach (JToken classJson in Items(json["classes"]))
            {
                if ((string)classJson["parent"] != null)
                    project.Classes[(string)classJson["name"]].ParentClass = project.Classes[(string)classJson["parent"]];
            }

            foreach (JToken databaseJson in Items(json["databases"]))
            {
                var database = new XDatabase
                {
                    Name = (string)databaseJson["name"],
                    DatabaseType = (bool?)databaseJson["associative"] == true ? CscDatabaseType.CscAssociativeSearchType : CscDatabaseType.CscStandardDatabaseType,
                    Columns = databaseJson["columns"].ToObject<string[]>(),
                    SearchColumns = databaseJson["search"] == null ? null : databaseJson["search"].ToObject<string[]>()
                };
                database.Records.AddRange(Items(databaseJson["records"]).Select(record => record.ToObject<string[]>()));
                project.DatabaseList[database.Name] = database;
            }
            return project;
        }

        static XField Field(JToken json, CscXDocWords docWords)
        {
            var field = new XField { Name = (string)json["name"], Confidence = (double?)json["confidence"] ?? 0, Valid = (bool?)json["valid"] ?? true };
            Place(field, json, docWords, field.Words);
            if (json["table"] != null)
            {
                field.FieldType = CscExtractionFieldType.CscFieldTypeTable;
                field.Table = Table(json["table"], docWords);
            }
            foreach (JToken alternativeJson in Items(json["alternatives"]))
            {
                var alternative = (XAlternative)field.Alternatives.Create();
                Place(alternative, alternativeJson, docWords, alternative.Words);
                alternative.Confidence = (double?)alternativeJson["confidence"] ?? 0;
                foreach (JToken subFieldJson in Items(alternativeJson["subFields"]))
                {
                    var subField = (XSubField)alternative.SubFields.Create((string)subFieldJson["name"]);
                    Place(subField, subFieldJson, docWords, subField.Words);
                    subField.Confidence = (double?)subFieldJson["confidence"] ?? alternative.Confidence;
                }
                if (alternativeJson["table"] != null)
                    alternative.Table = Table(alternativeJson["table"], docWords);
            }
            return field;
        }

        static XTable Table(JToken json, CscXDocWords docWords)
        {
            var table = new XTable(json["columns"].ToObject<string[]>());
            foreach (JToken rowJson in Items(json["rows"]))
            {
                var row = (XRow)table.Rows.Append();
                int column = 0;
                foreach (JToken cell in rowJson)
                    Place(row.CellList[column++], cell.Type == JTokenType.String ? new JObject { ["text"] = cell } : cell, docWords, null);
            }
            return table;
        }

        /// <summary>
        /// Gives the element the words listed (indexes into the document's words), and its text,
        /// page and box from the JSON, or else from those words.
        /// </summary>
        static T Place<T>(T element, JToken json, CscXDocWords docWords, CscXDocWords words) where T : Element
        {
            var listed = Items(json["words"]).Select(index => (XWord)docWords[(int)index]).ToList();
            if (words != null)
                listed.ForEach(words.Append);
            element.Cover(listed);
            element.Text = (string)json["text"] ?? new XWords(listed).Text;
            if (json["box"] != null)
            {
                int[] box = json["box"].ToObject<int[]>();
                element.Left = box[0];
                element.Top = box[1];
                element.Width = box[2];
                element.Height = box[3];
            }
            if (json["page"] != null)
                element.PageIndex = (int)json["page"];
            return element;
        }

        static IEnumerable<JToken> Items(JToken token)
        {
            return token == null ? Enumerable.Empty<JToken>() : token.Children();
        }
    }
}
