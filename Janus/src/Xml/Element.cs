/*
 * Wraps one LINQ to XML element behind a null-tolerant API: an Element may wrap nothing, and
 * IsNull reports that case. Lookups on an empty Element give another empty Element, an empty list
 * or null instead of throwing, so dotted paths and typed reads can be chained without checks. The
 * typed getters read the text or an attribute, parse it with the ParseOrNull helpers, log each
 * failure and return null.
 */
using Crestron.SimplSharp.CrestronXmlLinq;
using Janus.Debug;
using Janus.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Janus.Xml
{
    internal class Element
    {
        /// <summary>
        /// One logger per class, named by this type's full name.
        /// </summary>
        protected static readonly Janus.Debug.Debug DBG = new Janus.Debug.Debug(typeof(Element).FullName);

        private XElement _element;

        /// <summary>
        /// Leaves the wrapped element null, so the result is an empty Element.
        /// </summary>
        public Element() : this(false) { }

        /// <summary>
        /// Returns this Element's name
        /// </summary>
        public string Name
        {
            // Only valid when IsNull is false, since it reads the wrapped element directly.
            get { return _element.Name.ToString(); }
        }

        public Element(bool enableDebug) { }

        public Element(string key) : this()
        {
            _element = new XElement(key);
        }

        public Element(string key, string value) : this()
        {
            _element = new XElement(key);
            _element.Value = value;
        }

        public Element(string key, bool value) : this()
        {
            _element = new XElement(key);
            // bool.ToString gives True or False, lowered here so that true is stored as "true".
            _element.Value = value.ToString().ToLower();
        }

        public Element(string key, List<Element> values) : this()
        {
            _element = new XElement(key);
            // Each child contributes the XElement it wraps.
            _element.Add(values.Select(el => el.GetXElement()).ToList());
        }

        public Element(XElement element) : this()
        {
            _element = element;
        }

        public static Element Parse(string xml)
        {
            // Exceptions from XElement.Parse are not caught here and reach the caller.
            return new Element(XElement.Parse(xml));
        }

        public Element GetElement(string fullName)
        {
            if (IsNull()) return new Element();

            XElement cur = _element;
            XNamespace nsp = _element.GetDefaultNamespace();

            // The path is split on dots and walked one child per segment, so on
            // <root><a><b>5</b></a></root>, calling this on root with "a.b" finds a, then b. Each
            // segment is qualified with this element's default namespace, so bare names still
            // match in a document that declares one.
            foreach (string key in fullName.Split('.'))
            {
                // cur starts at this element. If a step finds nothing, the path stops there.
                if (cur == null)
                {
                    break;
                }
                else
                {
                    cur = cur.Element(nsp + key);
                }
            }

            // A path that fails at any step yields an empty Element rather than null.
            if (cur == null)
            {
                return new Element();
            }

            return new Element(cur);
        }

        public List<Element> GetElementList(string name)
        {
            if (IsNull()) return new List<Element>();
            // The name is used without a namespace, unlike in GetElement, so in a document with a
            // default namespace it matches only children that are in no namespace.
            return _element.Elements(name).Select(xElement => new Element(xElement)).ToList();
        }

        public List<Element> GetElementList()
        {
            if (IsNull()) return new List<Element>();
            return _element.Elements().Select(xElement => new Element(xElement)).ToList();
        }

        private string GetValue()
        {
            if (IsNull())
            {
                DBG.d("Cannot get value from null");
                return null;
            }
            // XElement.Value joins the text of all descendant text nodes, so an element with
            // children returns their combined text.
            return _element.Value;
        }

        public string GetValueAsString()
        {
            return GetValue();
        }

        /// <summary>
        /// Every typed value getter follows the same pattern: missing text logs and gives null, and
        /// unparsable text logs the text and gives null.
        /// </summary>
        public int? GetValueAsInt()
        {
            string val = GetValue();
            if (val != null)
            {
                int? value = Int.ParseOrNull(val);
                if (value == null) DBG.d($"Unable to parse \"{val}\" as int");
                return value;
            }
            else
            {
                DBG.d("Unable to parse null as int");
                return null;
            }
        }

        public ushort? GetValueAsUInt16()
        {
            string val = GetValue();
            if (val != null)
            {
                // UInt16 here is the Janus.Utils parser, which goes through long, so "70000"
                // parses as a number but falls outside the range and gives null.
                ushort? value = UInt16.ParseOrNull(val);
                if (value == null) DBG.d($"Unable to parse \"{val}\" as uint16");
                return value;
            }
            else
            {
                DBG.d("Unable to parse null as uint16");
                return null;
            }
        }

        public long? GetValueAsLong()
        {
            string val = GetValue();
            if (val != null)
            {
                long? value = Long.ParseOrNull(val);
                if (value == null) DBG.d($"Unable to parse \"{val}\" as long");
                return value;
            }
            else
            {
                DBG.d("Unable to parse null as long");
                return null;
            }
        }

        public bool? GetValueAsBoolean()
        {
            string val = GetValue();
            if (val != null)
            {
                bool? value = Boolean.ParseOrNull(val);
                if (value == null) DBG.d($"Unable to parse \"{val}\" as bool");
                return value;
            }
            else
            {
                DBG.d("Unable to parse null as bool");
                return null;
            }
        }

        public string GetAttribute(string attributeKey)
        {
            // An empty Element or a null key gives null without logging; only a missing attribute
            // is logged.
            if (!IsNull() && attributeKey != null)
            {
                XAttribute attribute = _element.Attribute(attributeKey);
                if (attribute == null)
                {
                    DBG.d($"Unable to get attribute \"{attributeKey}\" from element \"{Name ?? "null"}\"");
                    return null;
                }
                return attribute.Value;
            }
            return null;
        }

        public int? GetAttributeAsInt(string attributeKey)
        {
            // A missing attribute is logged twice, once in GetAttribute and again below as a null
            // parse.
            string val = GetAttribute(attributeKey);
            if (val != null)
            {
                int? value = Int.ParseOrNull(val);
                if (value == null) DBG.d($"Unable to parse \"{val}\" as int");
                return value;
            }
            else
            {
                DBG.d("Unable to parse null as int");
                return null;
            }
        }

        public bool? GetAttributeAsBool(string attributeKey)
        {
            string val = GetAttribute(attributeKey);
            if (val != null)
            {
                bool? value = Boolean.ParseOrNull(val);
                if (value == null) DBG.d($"Unable to parse \"{val}\" as bool");
                return value;
            }
            else
            {
                DBG.d("Unable to parse null as bool");
                return null;
            }
        }

        public void SetAttribute(string key, string value)
        {
            if (!IsNull())
            {
                // Adds a new attribute instead of replacing one, so it is meant for keys not yet
                // on the element; an empty Element ignores the call.
                XAttribute attribute = new XAttribute(key, value);
                _element.Add(attribute);
            }
        }

        public void SetValue(string key, Element value)
        {

        }

        public XElement GetXElement()
        {
            // Hands out the wrapped instance itself, or null when empty, so changes made through
            // it show in this Element.
            return _element;
        }

        public override string ToString()
        {
            // Renders through a fresh XDocument rather than the element alone.
            XDocument document = new XDocument();
            document.Add(_element);
            return document.ToString();
        }

        public void Add(Element el)
        {
            // On an empty Element the child is dropped.
            if (!IsNull())
            {
                _element.Add(el.GetXElement());
            }
        }

        public bool IsNull()
        {
            // The emptiness test that the null-tolerant accessors check first.
            return _element == null;
        }
    }
}
