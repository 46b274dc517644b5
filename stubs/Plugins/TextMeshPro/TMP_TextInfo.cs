// Stand-in for TextMeshPro's TMP_TextInfo, TMP_CharacterInfo, TMP_WordInfo, TMP_LineInfo and
// Extents. The layout is simple: rich-text tags (<...>) are left out, every character advances by
// 0.6 x the font size, lines (split at '\n' only, no wrapping) are 1.2 x the font size apart and
// start at the top-left of the text's rectangle; a word is a run of characters that are not
// white space.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace TMPro
{
	public struct Extents
	{
		public Vector2 min;
		public Vector2 max;

		public Extents(Vector2 min, Vector2 max) { this.min = min; this.max = max; }
	}

	public struct TMP_CharacterInfo
	{
		public char character;
		public int lineNumber;
		public float pointSize;
		public Vector3 bottomLeft;
		public Vector3 topRight;
	}

	public struct TMP_LineInfo
	{
		public Extents lineExtents;
	}

	public struct TMP_WordInfo
	{
		public int firstCharacterIndex;
		public int lastCharacterIndex;
		private string _word;

		internal TMP_WordInfo(int first, int last, string word)
		{
			firstCharacterIndex = first;
			lastCharacterIndex = last;
			_word = word;
		}

		/// <summary>
		/// Returns the string saved at layout, or empty for a default value; TextMeshPro instead
		/// reads the word back from its text component's characters.
		/// </summary>
		public string GetWord() { return _word ?? string.Empty; }
	}

	public class TMP_TextInfo
	{
		public const float AdvanceRatio = 0.6f;
		public const float LineHeightRatio = 1.2f;

		/// <summary>
		/// Removes every &lt;...&gt; run that does not start with white space, known tag or not,
		/// whereas TextMeshPro shows unrecognised tags as text.
		/// </summary>
		private static readonly Regex Tag = new Regex(@"<[^<>\s][^<>]*>");

		public int characterCount;
		public int wordCount;
		public int lineCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_WordInfo[] wordInfo = new TMP_WordInfo[0];
		public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];

		internal static TMP_TextInfo Layout(string text, float fontSize, Rect rect)
		{
			string shown = Tag.Replace(text ?? string.Empty, string.Empty);
			float advance = fontSize * AdvanceRatio;
			float lineHeight = fontSize * LineHeightRatio;
			var info = new TMP_TextInfo();
			var chars = new TMP_CharacterInfo[shown.Length];
			var lines = new List<TMP_LineInfo>();
			var words = new List<TMP_WordInfo>();

			int line = 0;
			int lineStart = 0;
			float x = rect.xMin;
			float top = rect.yMax;
			for (int i = 0; i < shown.Length; i++)
			{
				chars[i] = new TMP_CharacterInfo
				{
					character = shown[i],
					lineNumber = line,
					pointSize = fontSize,
					bottomLeft = new Vector3(x, top - fontSize, 0f),
					topRight = new Vector3(x + advance, top, 0f),
				};
				x += advance;
				if (shown[i] == '\n')
				{
					lines.Add(MakeLine(rect.xMin, x, top, lineHeight));
					line++;
					lineStart = i + 1;
					x = rect.xMin;
					top -= lineHeight;
				}
			}
			if (lineStart < shown.Length || lines.Count == 0)
				lines.Add(MakeLine(rect.xMin, x, top, lineHeight));

			int wordStart = -1;
			for (int i = 0; i <= shown.Length; i++)
			{
				bool inWord = i < shown.Length && !char.IsWhiteSpace(shown[i]);
				if (inWord && wordStart < 0)
					wordStart = i;
				else if (!inWord && wordStart >= 0)
				{
					words.Add(new TMP_WordInfo(wordStart, i - 1, shown.Substring(wordStart, i - wordStart)));
					wordStart = -1;
				}
			}

			info.characterCount = chars.Length;
			info.characterInfo = chars;
			info.lineCount = lines.Count;
			info.lineInfo = lines.ToArray();
			info.wordCount = words.Count;
			info.wordInfo = words.ToArray();
			return info;
		}

		private static TMP_LineInfo MakeLine(float left, float right, float top, float lineHeight)
		{
			return new TMP_LineInfo
			{
				lineExtents = new Extents(new Vector2(left, top - lineHeight), new Vector2(right, top)),
			};
		}
	}
}
