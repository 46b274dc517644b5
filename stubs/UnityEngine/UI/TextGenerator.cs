// Stand-in for UnityEngine's text generation (Font, TextAnchor, UIVertex,
// TextGenerationSettings, TextGenerator). The generator lays text out with a fixed advance per
// character: one quad per character (line breaks start a new line), followed by one extra quad
// at the end, as the UI Text code expects.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class Font : Object
	{
		public Font() { }
	}

	public struct UIVertex
	{
		public Vector3 position;
		public Color32 color;
		public Vector2 uv0;
	}

	public struct TextGenerationSettings
	{
		public Font font;
		public Color color;
		public int fontSize;
		public float lineSpacing;
		public TextAnchor textAnchor;
		public float scaleFactor;
		public Vector2 generationExtents;
		public Vector2 pivot;
	}

	public class TextGenerator
	{
		/// <summary>Width of a character as a share of the font size.</summary>
		public const float AdvanceRatio = 0.6f;

		private readonly List<UIVertex> _verts = new List<UIVertex>();

		public IList<UIVertex> verts { get { return _verts; } }

		public bool PopulateWithErrors(string str, TextGenerationSettings settings, GameObject context)
		{
			return Populate(str, settings);
		}

		/// <summary>Lays the text out in the rectangle given by generationExtents and pivot, aligned by
		/// textAnchor; positions are in pixels (font size times scaleFactor).</summary>
		public bool Populate(string str, TextGenerationSettings settings)
		{
			_verts.Clear();
			str = str ?? string.Empty;
			float scale = settings.scaleFactor > 0f ? settings.scaleFactor : 1f;
			float size = Mathf.Max(1, settings.fontSize) * scale;
			float advance = size * AdvanceRatio;
			float lineHeight = size * (settings.lineSpacing > 0f ? settings.lineSpacing : 1f);
			string[] lines = str.Split('\n');

			Vector2 extents = settings.generationExtents * scale;
			float left = -settings.pivot.x * extents.x;
			float top = (1f - settings.pivot.y) * extents.y;
			int anchor = (int)settings.textAnchor;
			float blockHeight = lines.Length * lineHeight;
			float y = top - (anchor / 3) * (extents.y - blockHeight) / 2f;
			Color32 color = settings.color;

			for (int l = 0; l < lines.Length; l++)
			{
				float x = left + (anchor % 3) * (extents.x - lines[l].Length * advance) / 2f;
				for (int c = 0; c < lines[l].Length; c++, x += advance)
					AddQuad(x, y - lineHeight, x + advance, y, color);
				y -= lineHeight;
			}
			AddQuad(left, y, left, y, color);
			return true;
		}

		private void AddQuad(float xMin, float yMin, float xMax, float yMax, Color32 color)
		{
			_verts.Add(new UIVertex { position = new Vector3(xMin, yMax, 0f), color = color, uv0 = new Vector2(0f, 1f) });
			_verts.Add(new UIVertex { position = new Vector3(xMax, yMax, 0f), color = color, uv0 = new Vector2(1f, 1f) });
			_verts.Add(new UIVertex { position = new Vector3(xMax, yMin, 0f), color = color, uv0 = new Vector2(1f, 0f) });
			_verts.Add(new UIVertex { position = new Vector3(xMin, yMin, 0f), color = color, uv0 = new Vector2(0f, 0f) });
		}
	}
}
