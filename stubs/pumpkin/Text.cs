// Stand-in for the uniSWF plug-in: text fields (text stored, nothing drawn).
using pumpkin.display;
using UnityEngine;

namespace pumpkin.text
{
	public class TextField : DisplayObject
	{
		public string text = "";
		public float srcWidth = 100f;
		public TextFormat textFormat = new TextFormat();

		public Glyph getGlyph(char c)
		{
			return new Glyph();
		}
	}

	public class TextFormat
	{
		public Color color = Color.white;
		public float letterSpacing;
	}

	public class Glyph
	{
		public float charWidth = 10f;
	}
}

