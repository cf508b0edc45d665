using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The interface's string table, read from the text resource "Localizations": one entry a
/// line, the key, a tab, then the text, in which \n stands for a line break. A key that the
/// table lacks reads as the key itself.
/// </summary>
public class Localizations
{
	static Localizations instance;
	Dictionary<string, string> strings;

	public static Localizations Instance
	{
		get
		{
			if (instance == null)
				instance = new Localizations();
			return instance;
		}
	}

	/// <summary>
	/// (Re)reads the table.
	/// </summary>
	public void initialize()
	{
		strings = new Dictionary<string, string>();
		TextAsset asset = Resources.Load("Localizations", typeof(TextAsset)) as TextAsset;
		if (asset == null)
		{
			Debug.LogError("Localizations: string table not found");
			return;
		}
		foreach (string raw in asset.text.Split('\n'))
		{
			string line = raw.TrimEnd('\r');
			int tab = line.IndexOf('\t');
			if (tab > 0)
				strings[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n");
		}
	}

	public string getString(string key)
	{
		if (strings == null)
			initialize();
		string text;
		return key != null && strings.TryGetValue(key, out text) ? text : key;
	}
}
