/*
 * Wraps one XDocument loaded from a file path and offers lookups by name, XPath or child text,
 * edits, upserts and a save back to the same path. LoadXml must succeed first, because it sets the
 * document, the root's default namespace and a namespace manager that binds the prefix "ns"; the
 * query methods then depend on all three. Most methods read DefaultNamespace to decide whether to
 * qualify names or prefix XPath steps with "ns:". Caught exceptions go through HandleException, so
 * the chosen constructor decides whether a failure throws or only returns null or false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System;

namespace DorleRa.Utilities.Xml
{
	public class XmlHelper
	{
		/// <summary>
		/// Null until a load succeeds, and reset at the start of every LoadXml call.
		/// </summary>
		private XDocument XmlDoc { get; set; }
		public XNamespace DefaultNamespace { get; set; }
		public XmlNamespaceManager NamespaceManager { get; set; }
		private string FilePath { get; set; }
		/// <summary>
		/// True only from the parameterless constructor or an explicit argument; the one-argument
		/// constructor leaves it false, so its failures propagate.
		/// </summary>
		private bool SuppressExceptions { get; set; }
		public bool IsLoaded { get; set; }

		private void HandleException(Exception ex)
		{
			// When suppression is on, the exception is dropped and the caller returns its own
			// fallback value.
			if (!SuppressExceptions) throw ex;
		}

		/// <summary>
		/// No document is loaded here; call LoadXml(path) before any query.
		/// </summary>
		public XmlHelper()
		{
			SuppressExceptions = true;
		}

		public XmlHelper(string filePath)
		{
			FilePath = filePath;
			LoadXml();
		}

		public XmlHelper(string filePath, bool suppressExceptions)
		{
			FilePath = filePath;
			SuppressExceptions = suppressExceptions;
			LoadXml();
		}

		public bool LoadXml() => LoadXml(FilePath);

		/// <summary>
		/// XmlDoc and IsLoaded are cleared before the attempt, so a failed load leaves IsLoaded
		/// false and XmlDoc null.
		/// </summary>
		public bool LoadXml(string filePath)
		{
			XmlDoc = null;
			IsLoaded = false;
			try
			{
				// A non-empty argument replaces the stored path; an empty one falls back to the
				// path already stored.
				if (!string.IsNullOrEmpty(filePath)) FilePath = filePath;
				if (string.IsNullOrEmpty(FilePath)) return IsLoaded;
				XmlDoc = XDocument.Load(FilePath);
				DefaultNamespace = XmlDoc.Root?.GetDefaultNamespace();
				NamespaceManager = new XmlNamespaceManager(new System.Xml.NameTable());
				// The XPath builders below write their steps as "ns:Name", which resolves through
				// this binding.
				if (DefaultNamespace != null) NamespaceManager.AddNamespace("ns", DefaultNamespace.NamespaceName);
				IsLoaded = true;
			}
			catch (Exception ex)
			{
				HandleException(ex);
			}
			return IsLoaded;
		}

		/// <summary>
		/// Builds a new tree in which this element and every descendant element are renamed into
		/// DefaultNamespace, while attributes and non-element nodes are kept as they are; a null
		/// element or a missing default namespace returns the input unchanged.
		/// </summary>
		public XElement AddNamespaceToElement(XElement element)
		{
			return element == null || DefaultNamespace == null
					 ? element
					 :
					 new XElement(
							 DefaultNamespace + element.Name.LocalName,
							 element.Attributes(),
							 element.Nodes().Select(node => node is XElement ? AddNamespaceToElement((XElement)node) : node)
					 );
		}

		public XName GetNsElementName(string elementName)
		{
			return DefaultNamespace == null ? XName.Get(elementName) : XName.Get(elementName, DefaultNamespace.NamespaceName);
		}

		/// <summary>
		/// Namespaced elements must be written with the "ns:" prefix in the expression, because the
		/// manager is passed whenever it exists.
		/// </summary>
		public IEnumerable<XElement> GetElementsByXPath(string xPath)
		{
			try
			{
				return NamespaceManager != null ? XmlDoc.XPathSelectElements(xPath, NamespaceManager) : XmlDoc.XPathSelectElements(xPath);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
		}

		public XElement GetElementByXPath(string xPath)
		{
			try
			{
				if (XmlDoc == null) return null;
				return NamespaceManager != null ? XmlDoc.XPathSelectElement(xPath, NamespaceManager) : XmlDoc.XPathSelectElement(xPath);
			}
			catch (Exception ex)
			{
				HandleException(ex);
				return null;
			}
		}

		/// <summary>
		/// For example, "Item" becomes "//ns:Item" when a default namespace is set, and the first
		/// match in document order is returned.
		/// </summary>
		public XElement GetElementByNameAndXPath(string elementName)
		{
			string xpath;
			if (DefaultNamespace != null) xpath = $"//ns:{elementName}";
			else xpath = $"//{elementName}";
			return GetElementByXPath(xpath);
		}

		/// <summary>
		/// Returns the matching child element, not its parent, and compares its text exactly with
		/// no trimming. For example, ("Order","Id","5") builds //ns:Order/ns:Id[text()='5'].
		/// </summary>
		public XElement GetElementByChildValue(
						string parentElementName,
						string childElementName,
						string childElementValue
				)
		{
			string literal = ToXPathLiteral(childElementValue);
			string xpath;
			if (DefaultNamespace != null)
			{
				string ns = "ns";
				xpath = $"//{ns}:{parentElementName}/{ns}:{childElementName}[text()={literal}]";
			}
			else xpath = $"//{parentElementName}/{childElementName}[text()={literal}]";
			return XmlDoc.XPathSelectElement(xpath, NamespaceManager);
		}

		/// <summary>
		/// XPath 1.0 string literals have no escape character, so a quote kind absent from the
		/// value is used. When both kinds occur, the parts are joined with concat: a'b"c gives
		/// concat('a',"'",'b"c'). The value must not be null.
		/// </summary>
		private static string ToXPathLiteral(string value)
		{
			if (!value.Contains("'")) return "'" + value + "'";
			if (!value.Contains("\"")) return "\"" + value + "\"";
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}

		/// <summary>
		/// Unlike GetElementByChildValue, this returns the parent and trims both sides before an
		/// exact, case-sensitive comparison.
		/// </summary>
		public XElement GetParentElementByChildValue(
						string parentElementName,
						string childElementName,
						string childElementValue
				)
		{
			var qualifiedParentElementName = DefaultNamespace != null ? DefaultNamespace + parentElementName : parentElementName;
			var qualifiedChildElementName = DefaultNamespace != null ? DefaultNamespace + childElementName : childElementName;
			string normalizedChildElementValue = NormalizeXmlValue(childElementValue);
			return XmlDoc.Descendants(qualifiedParentElementName).FirstOrDefault(p => p.Elements(qualifiedChildElementName)
				.Any(c => NormalizeXmlValue(c.Value) == normalizedChildElementValue));
		}
		/// <summary>
		/// Null and empty both become "", so a null search value matches children that are empty or
		/// hold only whitespace.
		/// </summary>
		private string NormalizeXmlValue(string value)
		{
			return string.IsNullOrEmpty(value) ? string.Empty : value.Trim();
		}
		/// <summary>
		/// Checks direct children only, by local name, whatever their namespace.
		/// </summary>
		public XElement ElementIgnoreNamespace(XElement element, string localName)
		{
			return element.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
		}

		public bool SetElementByName(string elementName, object elementValue)
		{
			// A null value returns false without searching, and assigning Value replaces all of
			// the element's content.
			if (elementValue == null) return false;
			var element = GetElementByName(elementName);
			if (element != null)
			{
				element.Value = elementValue.ToString();
				return true;
			}
			return false;
		}

		public XElement GetElementByName(string elementName)
		{
			return GetElementByName(elementName, "", "");
		}

		/// <summary>
		/// A non-empty attributeName is passed on as a child element name, with attributeValue as
		/// that child's text, and the matching child is returned, not an element named elementName.
		/// Without it, the first descendant with that name is returned.
		/// </summary>
		public XElement GetElementByName(
						string elementName,
						string attributeName,
						string attributeValue
				)
		{
			if (XmlDoc != null)
			{
				if (!string.IsNullOrEmpty(attributeName))
					return GetElementByChildValue(elementName, attributeName, attributeValue);
				if (DefaultNamespace != null)
					return XmlDoc.Descendants(DefaultNamespace + elementName).FirstOrDefault();
				else
					return XmlDoc.Descendants().Where(e => e.Name.LocalName == elementName).FirstOrDefault();
			}
			return null;
		}

		public XElement GetElementByParentAndName(XElement parentElement, string elementName)
		{
			return GetElementByParentAndName(parentElement, elementName, "", "");
		}

		public XElement GetElementByParentAndName(
						XElement parentElement,
						string elementName,
						string attributeName,
						string attributeValue)
		{
			if (parentElement != null)
			{
				// Here attributeName names a real attribute; a missing attribute compares as null,
				// so it matches only when attributeValue is null.
				if (!string.IsNullOrEmpty(attributeName))
					return parentElement.Elements().FirstOrDefault(e => e.Name.LocalName == elementName && (e.Attribute(attributeName) == null ? null : e.Attribute(attributeName).Value) == attributeValue);
				else
					return parentElement.Elements().FirstOrDefault(e => e.Name.LocalName == elementName);
			}
			return null;
		}

		public string GetValueByParentAndName(XElement parentElement, string elementName) =>
				GetValueByParentAndName(parentElement, elementName, "", "");

		/// <summary>
		/// Returns "" when nothing matches, where GetElementValueByName returns null.
		/// </summary>
		public string GetValueByParentAndName(
						XElement parentElement,
						string elementName,
						string attributeName,
						string attributeValue)
		{
			var element = GetElementByParentAndName(parentElement, elementName, attributeName, attributeValue);
			if (element != null) return element.Value;
			return "";
		}

		/// <summary>
		/// Returns null when no document is loaded, so callers must check before enumerating.
		/// </summary>
		public IEnumerable<XElement> GetElements(string elementName)
		{
			if (XmlDoc == null) return null;
			return XmlDoc.Descendants(GetNsElementName(elementName));
		}

		public string GetElementValueByName(XElement parentElement, string elementName)
		{
			// parentElement must not be null; the match is by local name among direct children.
			XElement elem = parentElement.Elements().FirstOrDefault(e => e.Name.LocalName == elementName);
			if (elem == null) return null;
			return elem.Value;
		}

		/// <summary>
		/// Takes the first descendant named parentElementName, then its first direct child with the
		/// given local name.
		/// </summary>
		public XElement GetElement(string parentElementName, string elementName)
		{
			XElement elem = GetElementByName(parentElementName);
			if (elem != null)
				return elem.Elements().FirstOrDefault(e => e.Name.LocalName == elementName);
			return null;
		}

		public XElement GetElement(XElement parentElement, string elementName)
		{
			if (parentElement == null) return null;
			// Unlike the LocalName lookups, this needs the child to be in the default namespace
			// when one is set.
			return parentElement.Element(GetNsElementName(elementName));
		}

		public string GetElementValueByName(string parentElementName, string elementName)
		{
			XElement elem = GetElementByName(parentElementName);
			XElement theElem = elem == null ? null : elem.Elements().FirstOrDefault(e => e.Name.LocalName == elementName);
			if (theElem == null) return null;
			return theElem.Value;
		}

		/// <summary>
		/// Trims both sides and ignores case, so "ABC " matches "abc", unlike
		/// GetParentElementByChildValue.
		/// </summary>
		public XElement GetElementByParentChildValue(string elementName, string childName, string childValue)
		{
			if (XmlDoc != null)
			{
				IEnumerable<XElement> elements;
				if (DefaultNamespace != null)
				{
					elements = XmlDoc.Descendants(XName.Get(elementName, DefaultNamespace.NamespaceName));
				}
				else
				{
					elements = XmlDoc.Descendants(elementName);
				}

				if (elements == null || elements.Count() == 0)
					return null;

				string normalizedChildValue = NormalizeXmlValue(childValue);
				return elements.FirstOrDefault(e =>
				{
					XElement childElement = e.Element(DefaultNamespace != null
						? XName.Get(childName, DefaultNamespace.NamespaceName)
						: childName);

					if (childElement == null) return false;
					return NormalizeXmlValue(childElement.Value)
						.Equals(normalizedChildValue, StringComparison.OrdinalIgnoreCase);
				});
			}
			return null;
		}

		public bool ElementValueExists(string parentElementName, string childElementName, string childElementValue)
		{
			// Uses the exact XPath text match, with no trimming and case-sensitive.
			return GetElementByChildValue(parentElementName, childElementName, childElementValue) == null ? false : true;
		}

		/// <summary>
		/// Untrimmed exact match. A missing child casts to null, so a null childElementValue
		/// matches the first parent that lacks the child.
		/// </summary>
		public XElement GetParentByChildValue(string parentElementName, string childElementName, string childElementValue)
		{
			if (DefaultNamespace != null)
				return XmlDoc.Descendants(DefaultNamespace + parentElementName).FirstOrDefault(e => (string)e.Element(DefaultNamespace + childElementName) == childElementValue);
			return XmlDoc.Descendants().Where(e => e.Name.LocalName == parentElementName).FirstOrDefault(e => (string)e.Element(childElementName) == childElementValue);
		}

		public XElement SetElementByXPath(string parentXPath, string elementName, object elementValue, string attributeName, string attributeValue)
		{
			// The namespace manager is not passed, so "ns:" prefixes cannot be used in
			// parentXPath.
			var parentElement = XmlDoc.XPathSelectElement(parentXPath);
			// Throws even when SuppressExceptions is true, because this exception is not caught.
			if (parentElement == null) throw new ArgumentException("Parent element not found for XPath: " + parentXPath);
			var element = parentElement.Elements().FirstOrDefault(e => e.Name.LocalName == elementName);
			// An existing child is matched by local name only, and the attribute is applied only
			// to a newly created element; elementValue must be non-null when a child already
			// exists.
			if (element != null)
				element.Value = elementValue.ToString();
			else
			{
				element = new XElement(DefaultNamespace != null ? DefaultNamespace + elementName : elementName, elementValue);
				if (!string.IsNullOrEmpty(attributeName))
					element.SetAttributeValue(attributeName, attributeValue);
				parentElement.Add(element);
			}
			return element;
		}

		public bool ModifyElement(string elementName, string newValue, string attributeName, string attributeValue)
		{
			// Shares GetElementByName's routing, so a non-empty attributeName edits the matched
			// child rather than an element named elementName.
			var element = GetElementByName(elementName, attributeName, attributeValue);
			if (element == null) return false;
			element.Value = newValue;
			return true;
		}

		public bool RemoveElement(string elementName, string attributeName, string attributeValue)
		{
			var element = GetElementByName(elementName, attributeName, attributeValue);
			if (element != null)
			{
				element.Remove();
				return true;
			}
			return false;
		}

		public XElement SetElement(XElement parentElement, string elementName, object elementValue, string attributeName, string attributeValue)
		{
			// A null parent falls back to the root, and null is returned when there is no root.
			if (parentElement == null)
				parentElement = XmlDoc.Root;
			if (parentElement == null) return null;
			var element = GetElementByParentAndName(parentElement, elementName, attributeName, attributeValue);
			if (element != null)
				element.Value = elementValue.ToString();
			else
			{
				element = new XElement(DefaultNamespace != null ? XName.Get(elementName, DefaultNamespace.NamespaceName) : elementName, elementValue);
				if (!string.IsNullOrEmpty(attributeName))
					element.SetAttributeValue(attributeName, attributeValue);
				parentElement.Add(element);
			}
			return element;
		}

		/// <summary>
		/// Finds the first element in document order whose local name is parentElementName. Among
		/// its direct children with newElement's local name, it finds the one whose keyElementName
		/// child holds the same value as the key in newElement, then replaces it or appends
		/// newElement. An empty key value is allowed here.
		/// </summary>
		public bool UpsertElement(string parentElementName, XElement newElement, string keyElementName)
		{
			try
			{
				if (XmlDoc == null || newElement == null || string.IsNullOrEmpty(keyElementName) || string.IsNullOrEmpty(parentElementName))
					return false;

				// Find the parent element
				var parentElement = XmlDoc.Descendants()
						.FirstOrDefault(e => e.Name.LocalName == parentElementName);
				if (parentElement == null) return false;

				// Extract the key element value from the newElement
				var keyElement = newElement.Elements().FirstOrDefault(e => e.Name.LocalName == keyElementName);
				if (keyElement == null) return false;

				string keyElementValue = keyElement.Value;

				// Find existing element with matching key value
				var existingElement = parentElement.Elements()
						.Where(e => e.Name.LocalName == newElement.Name.LocalName)
						.FirstOrDefault(e => {
							var existingKeyElement = GetElementByParentAndName(e, keyElementName);
							return existingKeyElement != null && existingKeyElement.Value == keyElementValue;
						});

				if (existingElement != null)
				{
					existingElement.ReplaceWith(newElement);  // Update the existing element
					return true;
				}
				else
				{
					parentElement.Add(newElement);  // Add a new element
					return true;
				}
			}
			catch (Exception ex)
			{
				HandleException(ex);
				return false;
			}
		}
		/// <summary>
		/// Key names are looked up only with no namespace, optionally inside nestedElementName, and
		/// an empty or null key value returns false before anything is changed.
		/// </summary>
		public bool UpsertElement(string parentElementName, XElement newElement, string keyElementName, string nestedElementName)
		{
			try
			{
				if (XmlDoc == null || newElement == null || string.IsNullOrEmpty(keyElementName) || string.IsNullOrEmpty(parentElementName))
					return false;
				var parentElement = XmlDoc.Descendants()
						.FirstOrDefault(e => e.Name.LocalName == parentElementName);
				if (parentElement == null) return false;
				string keyElementValue = "";
				if (string.IsNullOrEmpty(nestedElementName))
				{
					var keyElement = newElement.Element(XNamespace.None + keyElementName);
					if (keyElement != null) keyElementValue = keyElement.Value;
				}
				else
				{
					var workingElement = newElement.Element(XNamespace.None + nestedElementName);
					keyElementValue = workingElement == null ? null : workingElement.Element(XNamespace.None + keyElementName).Value;
				}
				if (string.IsNullOrEmpty(keyElementValue)) return false;

				var existingElement = parentElement.Elements()
						.Where(e => e.Name.LocalName == newElement.Name.LocalName)
						.FirstOrDefault(e => {
							// With no nested name, the key is read directly from each candidate
							// sibling.
							var tElement = (string.IsNullOrEmpty(nestedElementName)
								? e
								: e.Element(XNamespace.None + nestedElementName));

							var keyElement = tElement == null
										? null
										: tElement.Element(XNamespace.None + keyElementName);
							return keyElement != null && keyElement.Value == keyElementValue;
						});
				if (existingElement != null)
				{
					existingElement.ReplaceWith(newElement);  // Update the existing element
					return true;
				}
				else
				{
					parentElement.Add(newElement);  // Add a new element
					return true;
				}
			}
			catch (Exception ex)
			{
				HandleException(ex);
				return false;
			}
		}

		/// <summary>
		/// Overwrites the file at FilePath, and any failure, including no loaded document, returns
		/// false whatever SuppressExceptions is set to.
		/// </summary>
		public bool Save()
		{
			try
			{
				XmlDoc.Save(FilePath);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
