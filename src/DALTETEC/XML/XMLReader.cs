/*
 * Builds the XMLNode tree in one forward pass over an XmlReader, keeping a stack of open
 * ancestors. Each element is added to the current node's children, and a non-empty element becomes
 * the current node until its end tag pops the parent back. Text and CDATA are appended to the
 * element that holds them.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace DALTETEC.XML
{
	/// <summary>
	/// Reads XML text into a tree of XMLNode; comments, processing instructions and whitespace
	/// between elements are skipped.
	/// </summary>
	public class XMLReader
	{
		public XMLNode read(string text)
		{
			XMLNode doc = new XMLNode();
			XMLNode node = doc;
			Stack<XMLNode> open = new Stack<XMLNode>();
			XmlReaderSettings settings = new XmlReaderSettings { IgnoreComments = true, IgnoreWhitespace = true, IgnoreProcessingInstructions = true, DtdProcessing = DtdProcessing.Ignore };
			using (XmlReader r = XmlReader.Create(new StringReader(text), settings))
			{
				while (r.Read())
				{
					switch (r.NodeType)
					{
					case XmlNodeType.Element:
						XMLNode child = new XMLNode { tagName = r.Name };
						// This is read before MoveToNextAttribute moves the reader onto the
						// attributes. A self-closing element has no EndElement, so it is never
						// made current or pushed.
						bool empty = r.IsEmptyElement;
						while (r.MoveToNextAttribute())
							child.attributes[r.Name] = r.Value;
						node.children.Add(child);
						if (!empty)
						{
							open.Push(node);
							node = child;
						}
						break;
					case XmlNodeType.EndElement:
						node = open.Pop();
						break;
					case XmlNodeType.Text:
					case XmlNodeType.CDATA:
						node.cdata += r.Value;
						break;
					}
				}
			}
			return doc;
		}
	}
}
