// Replacement for NGUI's Localization: a CSV whose first row is KEY,<language>,...; Get gives the current
// language's text, or the key when it has none.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	static string[] s_languages = new string[0];
	static readonly Dictionary<string, string[]> s_texts = new Dictionary<string, string[]>();
	static int s_column = -1;
	static string s_language;

	public static string language
	{
		get { return s_language; }
		set
		{
			s_language = value;
			s_column = System.Array.IndexOf(s_languages, value);
		}
	}

	public static void LoadCSV(TextAsset asset)
	{
		List<List<string>> rows = Parse(asset.text);
		s_texts.Clear();
		s_languages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
		for (int i = 1; i < rows.Count; i++)
		{
			if (rows[i][0].Length > 0) s_texts[rows[i][0]] = rows[i].GetRange(1, rows[i].Count - 1).ToArray();
		}
		language = s_language ?? s_languages[0];
	}

	public static string Get(string key)
	{
		string[] values;
		if (s_column >= 0 && s_texts.TryGetValue(key, out values) && s_column < values.Length) return values[s_column];
		return key;
	}

	// Rows of fields; a quoted field may hold commas, line breaks and doubled quotes.
	static List<List<string>> Parse(string text)
	{
		List<List<string>> rows = new List<List<string>>();
		List<string> row = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < text.Length; i++)
		{
			char c = text[i];
			if (quoted)
			{
				if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
				else if (c == '"') quoted = false;
				else field.Append(c);
			}
			else if (c == '"') quoted = true;
			else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
			else if (c == '\n')
			{
				row.Add(field.ToString()); field.Clear();
				rows.Add(row); row = new List<string>();
			}
			else if (c != '\r') field.Append(c);
		}
		row.Add(field.ToString());
		if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
		return rows;
	}
}
