// Stand-in for the control system's SDK (Crestron.SimplSharp.CrestronXmlLinq): XML elements handed on to
// System.Xml.Linq. Each wrapper shares the node it wraps, so changes reach the tree.
using System.Collections.Generic;
using System.Linq;
using X = System.Xml.Linq;

namespace Crestron.SimplSharp.CrestronXmlLinq
{
    /// <summary>
    /// Each lookup makes a new wrapper, so two results for one node are never the same object,
    /// unlike the SDK's XElement.
    /// </summary>
    public class XElement
    {
        internal readonly X.XElement Inner;

        public XElement(X.XName name)
        {
            Inner = new X.XElement(name);
        }

        internal XElement(X.XElement inner)
        {
            Inner = inner;
        }

        public static XElement Parse(string xml)
        {
            return new XElement(X.XElement.Parse(xml));
        }

        public X.XName Name
        {
            get { return Inner.Name; }
            set { Inner.Name = value; }
        }

        public string Value
        {
            get { return Inner.Value; }
            set { Inner.Value = value; }
        }

        public void Add(object content)
        {
            Inner.Add(Unwrap(content));
        }

        public XElement Element(X.XName name)
        {
            X.XElement found = Inner.Element(name);
            return found == null ? null : new XElement(found);
        }

        public IEnumerable<XElement> Elements()
        {
            return Inner.Elements().Select(e => new XElement(e));
        }

        public IEnumerable<XElement> Elements(X.XName name)
        {
            return Inner.Elements(name).Select(e => new XElement(e));
        }

        public XAttribute Attribute(X.XName name)
        {
            X.XAttribute found = Inner.Attribute(name);
            return found == null ? null : new XAttribute(found);
        }

        public XNamespace GetDefaultNamespace()
        {
            return new XNamespace(Inner.GetDefaultNamespace());
        }

        public override string ToString()
        {
            return Inner.ToString();
        }

        internal static object Unwrap(object content)
        {
            if (content is XElement)
            {
                return ((XElement)content).Inner;
            }
            if (content is XAttribute)
            {
                return ((XAttribute)content).Inner;
            }
            if (content is IEnumerable<XElement>)
            {
                return ((IEnumerable<XElement>)content).Select(e => e.Inner).ToList();
            }
            return content;
        }
    }

    public class XAttribute
    {
        internal readonly X.XAttribute Inner;

        public XAttribute(X.XName name, object value)
        {
            Inner = new X.XAttribute(name, value);
        }

        internal XAttribute(X.XAttribute inner)
        {
            Inner = inner;
        }

        public string Value
        {
            get { return Inner.Value; }
        }
    }

    public class XNamespace
    {
        private readonly X.XNamespace _inner;

        internal XNamespace(X.XNamespace inner)
        {
            _inner = inner;
        }

        public static X.XName operator +(XNamespace ns, string localName)
        {
            return ns._inner + localName;
        }
    }

    public class XDocument
    {
        private readonly X.XDocument _inner = new X.XDocument();

        public void Add(object content)
        {
            _inner.Add(XElement.Unwrap(content));
        }

        public override string ToString()
        {
            return _inner.ToString();
        }
    }
}
