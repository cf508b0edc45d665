using System.Globalization;
using UnityEngine;

namespace DALTETEC.XML
{
	public static class XMLUtils
	{
		/// <summary>
		/// Reads "x,y,z" from the node's text; missing or unreadable parts are 0.
		/// </summary>
		public static Vector3 ParseVector3(XMLNode node)
		{
			Vector3 v = Vector3.zero;
			if (node == null)
				return v;
			string[] parts = node.cdata.Split(',');
			for (int i = 0; i < parts.Length && i < 3; i++)
			{
				float f;
				if (float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
					v[i] = f;
			}
			return v;
		}
	}
}
