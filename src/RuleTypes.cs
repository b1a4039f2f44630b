using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace AttributeHistoryBot
{
    /// <summary>
    /// Represents a type item with its name and attribute names.
    /// </summary>
    public class TypeInfo
    {
        /// <summary>
        /// Not referenced by Rules, so it is not part of the rules XML.
        /// </summary>
        [XmlAttribute("Name")]
        public string TypeName { get; set; }

        [XmlArray("Attributes")]
        [XmlArrayItem("Attribute")]
        public List<string> Attributes { get; set; } = new List<string>();
    }

    /// <summary>
    /// Root of the rules XML document.
    /// </summary>
    [XmlRoot("Rules")]
    public class Rules
    {
        [XmlElement("Rule")]
        public List<Rule> RulesList { get; set; } = new List<Rule>();
    }

    /// <summary>
    /// Single rule: an object type with the attributes and actions to log for objects with such a type.
    /// </summary>
    public class Rule
    {
        [XmlAttribute("Type")]
        public string Type { get; set; }

        [XmlAttribute("Attrs")]
        public string AttributesCsv
        {
            // Round trip uses commas with no escaping, so names containing a comma cannot be
            // stored.
            get => string.Join(",", Attributes);
            // Items are trimmed and empty ones dropped, so "a, b," yields "a" and "b".
            set => Attributes = string.IsNullOrEmpty(value)
                ? new List<string>()
                : value.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }

        [XmlAttribute("Actions")]
        public string ActionsCsv
        {
            get => string.Join(",", Actions);
            // Same comma rules as Attrs; items are compared with ActionNames exactly.
            set => Actions = string.IsNullOrEmpty(value)
                ? new List<string>()
                : value.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }

        /// <summary>
        /// Excluded from XML; only the CSV attributes are written and read.
        /// </summary>
        [XmlIgnore]
        public List<string> Attributes { get; set; } = new List<string>();

        [XmlIgnore]
        public List<string> Actions { get; set; } = new List<string>();
    }

    /// <summary>
    /// Serializes and deserializes rules lists to/from XML.
    /// </summary>
    public static class RulesSerializer
    {
        /// <summary>
        /// One serializer is built once and reused, because creating XmlSerializer is expensive.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Rules));

        public static string Serialize(List<Rule> rules)
        {
            var doc = new Rules { RulesList = rules };
            using (var writer = new StringWriter())
            {
                Serializer.Serialize(writer, doc);
                return writer.ToString();
            }
        }

        public static List<Rule> Deserialize(string xml)
        {
            // An empty setting gives an empty list instead of a parse error.
            if (string.IsNullOrEmpty(xml))
            {
                return new List<Rule>();
            }

            using (var reader = new StringReader(xml))
            {
                // A root with no Rule elements still gives an empty list.
                return ((Rules)Serializer.Deserialize(reader))?.RulesList ?? new List<Rule>();
            }
        }

        public static bool IsValid(string xml)
        {
            // Any parse error, such as bad XML or a wrong root element, makes the value invalid.
            try
            {
                Deserialize(xml);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
