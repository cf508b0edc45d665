using System.Collections.Generic;

namespace DALTETEC.XML
{
	/// <summary>
	/// An element of a document read by XMLReader: its tag, attributes, child elements and the
	/// text directly inside it. The document node itself has no tag and the root element as its
	/// only child.
	/// </summary>
	public class XMLNode
	{
		public string tagName;
		public Dictionary<string, string> attributes = new Dictionary<string, string>();
		public List<XMLNode> children = new List<XMLNode>();

		/// <summary>
		/// Text and CDATA content directly inside the element, joined; empty when there is none.
		/// </summary>
		public string cdata = "";

		public string innerText { get { return cdata; } }

		public bool HasAttribute(string name)
		{
			return attributes.ContainsKey(name);
		}

		/// <summary>
		/// The attribute's value, or null when the element lacks it.
		/// </summary>
		public string GetAttributeAsString(string name)
		{
			string v;
			return attributes.TryGetValue(name, out v) ? v : null;
		}
	}
}
