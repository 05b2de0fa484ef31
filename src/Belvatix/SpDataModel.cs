/*
 * A keyed tree of values that turns into XML and back. Add keeps keys in first-insert order, so
 * Serialize writes fields in that order. Get converts stored values, which are strings after
 * parsing, to the type asked for. Parse and CreateDataModel walk an XmlReader with ReadValue and
 * ReadModel, which call each other. ReadValue chooses a list, a plain value or a nested model from
 * the key and the element's shape, and ReadModel gathers attributes and child elements. Both leave
 * the reader on the element's end, so the caller's next Read moves to the following sibling.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Belvatix
{
    /// <summary>
    /// The data of a message, kept in the order it was added. In XML a field is &lt;key Value="..."/&gt;,
    /// a nested model is &lt;Key&gt;fields&lt;/Key&gt;, and a list (a key ending in "Set") holds one element
    /// per item, named after the item's model.
    /// </summary>
    public class SpDataModel
    {
        private const string ValueAttribute = "Value";
        private const string ListSuffix = "Set";

        private readonly string _name;
        /// <summary>
        /// Holds the order of first insertion, which the dictionary does not promise; Serialize
        /// walks this list.
        /// </summary>
        private readonly List<string> _keys = new List<string>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public SpDataModel()
            : this("Data")
        {
        }

        public SpDataModel(string name)
        {
            _name = name;
        }

        public string name
        {
            get { return _name; }
        }

        public SpDataModel this[string key]
        {
            get { return Get<SpDataModel>(key); }
        }

        /// <summary>Adds a field; a key written with spaces around it is kept without them.</summary>
        public void Add<T>(string key, T value)
        {
            key = key.Trim();
            // Re-adding a key replaces its value but keeps its first place in the order.
            if (!_values.ContainsKey(key))
            {
                _keys.Add(key);
            }
            _values[key] = value;
        }

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public T Get<T>(string key)
        {
            object value;
            if (!_values.TryGetValue(key, out value))
            {
                throw new KeyNotFoundException("data model " + _name + " has no field " + key);
            }
            // A value already of the requested type is returned as is; any other value goes
            // through its invariant-culture text.
            if (value is T)
            {
                return (T)value;
            }
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            Type type = typeof(T);
            if (type == typeof(string))
            {
                return (T)(object)text;
            }
            if (type == typeof(bool))
            {
                // Only 1 or true, in any case, counts as true; 0, yes or empty text all give
                // false.
                return (T)(object)(text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase));
            }
            if (type.IsEnum)
            {
                // Enum text is matched by name ignoring case, or by number, since Enum.Parse
                // accepts both: 2 and shark both give FishType.Shark.
                return (T)Enum.Parse(type, text, true);
            }
            // Other types such as int or float are converted with the invariant culture, so 1.5
            // reads the same on every device; text that does not fit throws.
            return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        public IList<SpDataModel> GetList(string key)
        {
            object value;
            if (!_values.TryGetValue(key, out value))
            {
                throw new KeyNotFoundException("data model " + _name + " has no list " + key);
            }
            // The stored value must be a list of models, as ReadValue builds for keys ending in
            // Set; any other value throws on the cast.
            return (IList<SpDataModel>)value;
        }

        public void Serialize(XmlWriter writer)
        {
            foreach (string key in _keys)
            {
                object value = _values[key];
                SpDataModel model = value as SpDataModel;
                // A nested model is checked first, then a list; any other value is written as a
                // Value attribute on an empty element.
                IEnumerable<SpDataModel> list = value as IEnumerable<SpDataModel>;
                writer.WriteStartElement(key);
                if (model != null)
                {
                    model.Serialize(writer);
                }
                else if (list != null)
                {
                    foreach (SpDataModel item in list)
                    {
                        writer.WriteStartElement(item.name);
                        item.Serialize(writer);
                        writer.WriteEndElement();
                    }
                }
                else
                {
                    writer.WriteAttributeString(ValueAttribute, ValueToString(value));
                }
                writer.WriteEndElement();
            }
        }

        public override string ToString()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            StringWriter sw = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(sw, settings))
            {
                // The model's own name wraps its fields, so a model named Data with field iType 3
                // gives a Data element around an empty iType element whose Value is 3.
                writer.WriteStartElement(_name);
                Serialize(writer);
                writer.WriteEndElement();
            }
            return sw.ToString();
        }

        /// <summary>
        /// Reads the children of the element the reader stands on; at the start of a document, the
        /// document's top element becomes the model's one field.
        /// </summary>
        public static SpDataModel CreateDataModel(XmlReader reader)
        {
            // At the start of a document the reader has not read anything yet. MoveToContent skips
            // the declaration and lands on the top element, which becomes the single field of a
            // model named Document.
            if (reader.ReadState == ReadState.Initial)
            {
                SpDataModel document = new SpDataModel("Document");
                reader.MoveToContent();
                string key = reader.LocalName;
                document.Add(key, ReadValue(reader, key));
                return document;
            }
            if (reader.NodeType == XmlNodeType.Attribute)
            {
                // A reader standing on an attribute is moved back to its element, so that whole
                // element is read.
                reader.MoveToElement();
            }
            return ReadModel(reader, reader.LocalName);
        }

        public static SpDataModel Parse(string xml)
        {
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                return CreateDataModel(reader);
            }
        }

        private static object ReadValue(XmlReader reader, string key)
        {
            // Keys ending in Set, compared case-sensitively, are read as lists. Each child element
            // becomes one model named after that element, and other nodes such as text are
            // skipped.
            if (key.EndsWith(ListSuffix, StringComparison.Ordinal))
            {
                List<SpDataModel> list = new List<SpDataModel>();
                if (!reader.IsEmptyElement)
                {
                    // The loop ends at the end tag of the same depth, so end tags of nested
                    // elements do not stop it.
                    int depth = reader.Depth;
                    reader.Read();
                    while (!reader.EOF && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            list.Add(ReadModel(reader, reader.LocalName));
                        }
                        reader.Read();
                    }
                }
                return list;
            }
            string value = reader.GetAttribute(ValueAttribute);
            // A plain value is an empty element with a Value attribute. An element with Value and
            // children, or with no Value, becomes a nested model in which Value is kept as an
            // ordinary field.
            if (value != null && reader.IsEmptyElement)
            {
                return value;
            }
            return ReadModel(reader, key);
        }

        /// <summary>Reads the element the reader stands on into a model, and leaves the reader on its end.</summary>
        private static SpDataModel ReadModel(XmlReader reader, string name)
        {
            SpDataModel model = new SpDataModel(name);
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    // Every attribute becomes a string field, including Value.
                    model.Add(reader.LocalName, reader.Value);
                }
                while (reader.MoveToNextAttribute());
                // Puts the reader back on the element, so IsEmptyElement and Depth refer to it and
                // not to the last attribute.
                reader.MoveToElement();
            }
            // An empty element has no end tag, so the reader already stands on its end.
            if (reader.IsEmptyElement)
            {
                return model;
            }
            int depth = reader.Depth;
            reader.Read();
            while (!reader.EOF && !(reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth))
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    string key = reader.LocalName;
                    model.Add(key, ReadValue(reader, key));
                }
                reader.Read();
            }
            return model;
        }

        private static string ValueToString(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
