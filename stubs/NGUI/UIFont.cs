// Stand-in for NGUI's UIFont: a fixed-advance font that measures printed text (skipping [rrggbb]/[-] codes when encoding).
using UnityEngine;

public class UIFont : MonoBehaviour
{
	[SerializeField] int mSize = 16;

	public int size { get { return mSize; } }

	public Vector2 CalculatePrintedSize(string text, bool encoding)
	{
		if (string.IsNullOrEmpty(text))
		{
			return Vector2.zero;
		}
		int lines = 1;
		int longest = 0;
		int current = 0;
		for (int i = 0; i < text.Length; ++i)
		{
			char c = text[i];
			if (c == '\n')
			{
				++lines;
				current = 0;
				continue;
			}
			if (encoding && c == '[')
			{
				int skip = SymbolLength(text, i);
				if (skip > 0)
				{
					i += skip - 1;
					continue;
				}
			}
			++current;
			if (current > longest)
			{
				longest = current;
			}
		}
		// Every glyph advances one font size; the result is in units of the font size, as labels are scaled by it.
		float s = Mathf.Max(1, mSize);
		return new Vector2(longest * s, lines * s) * (1f / s);
	}

	static int SymbolLength(string text, int index)
	{
		if (index + 2 < text.Length && text[index + 1] == '-' && text[index + 2] == ']')
		{
			return 3;
		}
		if (index + 7 < text.Length && text[index + 7] == ']')
		{
			for (int i = index + 1; i < index + 7; ++i)
			{
				if (!System.Uri.IsHexDigit(text[i]))
				{
					return 0;
				}
			}
			return 8;
		}
		return 0;
	}
}
