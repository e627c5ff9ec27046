/*
 * Extension helpers. One reads an enum value's DescriptionAttribute text, and two find child
 * elements using the parent element's own namespace, so children in a default xmlns are found by
 * their local name alone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DorleRa.Utilities
{
	public static class CustomExtensions
	{
		public static string GetDescription(this Enum value)
		{
			// Combined flag values have no field of their own, so GetField returns null, the chain
			// yields null, and ToString is returned, for example "A, B".
			var description = value.GetType()
					?.GetField(value.ToString())
					?.GetCustomAttributes(typeof(DescriptionAttribute), false)
					.SingleOrDefault() as DescriptionAttribute;
			return description?.Description ?? value.ToString();
		}

		public static System.Xml.Linq.XElement ElementWithDefaultNS(this System.Xml.Linq.XElement element, string localName)
		{
			if (element == null) return null;
			var ns = element.Name.Namespace;
			if (ns == null) return element.Element(localName);
			return element.Element(ns + localName);
		}

		public static IEnumerable<System.Xml.Linq.XElement> ElementsWithDefaultNS(this System.Xml.Linq.XElement element, string localName)
		{
			if (element == null) return null;
			var ns = element.Name.Namespace;
			if (ns == null) return element.Elements(localName);
			return element.Elements(ns + localName);
		}
	}
}
