/*
 * Extension helpers that read an enum value's Description attribute text and find XML children by
 * bare local name, using the parent element's own namespace so that documents with a default
 * namespace still match.
 */
using System.ComponentModel;
using System.Xml.Linq;

namespace DorleRa.Utilities
{
    public static class CustomExtensions
    {
        public static string GetDescription(this System.Enum value)
        {
            DescriptionAttribute attribute = (DescriptionAttribute)System.Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()), typeof(DescriptionAttribute));
            // Without a Description attribute, the enum member's name is returned instead.
            return attribute == null ? value.ToString() : attribute.Description;
        }
        public static XElement? ElementWithDefaultNS(this XElement element, string localName)
        {
            if (element == null) return null;
            var ns = element.Name.Namespace;
            // A child only matches here if it shares the parent's namespace.
            if (ns == XNamespace.None) return element.Element(localName);
            return element.Element(ns + localName);
        }
        public static System.Collections.Generic.IEnumerable<XElement>? ElementsWithDefaultNS(
        this XElement element, string localName)
        {
            // A null element yields null, not an empty sequence.
            if (element == null) return null;
            var ns = element.Name.Namespace;
            if (ns == XNamespace.None) return element.Elements(localName);
            return element.Elements(ns + localName);
        }
    }
}
