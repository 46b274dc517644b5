// Stand-in for UnityEngine.UI.Text: holds its string, font, size and alignment, and builds one quad
// per character through the stand-in TextGenerator (fixed advance per character).
namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] private Font m_Font;
		[SerializeField] private int m_FontSize = 14;
		[SerializeField] private float m_LineSpacing = 1f;
		[SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
		private TextGenerator _textGenerator;

		/// <summary>Set while the text rebuilds its own geometry (Unity uses it to ignore font atlas
		/// rebuilds during that time; there is no atlas here).</summary>
		protected bool m_DisableFontTextureRebuiltCallback = false;

		public TextGenerator cachedTextGenerator { get { return _textGenerator ?? (_textGenerator = new TextGenerator()); } }

		public virtual string text
		{
			get { return m_Text; }
			set
			{
				value = value ?? string.Empty;
				if (m_Text == value)
					return;
				m_Text = value;
				SetVerticesDirty();
			}
		}

		public Font font { get { return m_Font; } set { m_Font = value; SetAllDirty(); } }

		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; SetVerticesDirty(); } }

		public float lineSpacing { get { return m_LineSpacing; } set { m_LineSpacing = value; SetVerticesDirty(); } }

		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; SetVerticesDirty(); } }

		/// <summary>Pixels per UI unit: the canvas scale factor, 1 without a canvas.</summary>
		public float pixelsPerUnit
		{
			get
			{
				Canvas owner = canvas;
				return owner && owner.scaleFactor > 0f ? owner.scaleFactor : 1f;
			}
		}

		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			return new TextGenerationSettings
			{
				font = font,
				color = color,
				fontSize = fontSize,
				lineSpacing = lineSpacing,
				textAnchor = alignment,
				scaleFactor = pixelsPerUnit,
				generationExtents = extents,
				pivot = rectTransform.pivot,
			};
		}

		/// <summary>One quad per character, in UI units; the generator's closing quad is left out.</summary>
		protected override void OnPopulateMesh(VertexHelper toFill)
		{
			toFill.Clear();
			if (font == null)
				return;
			m_DisableFontTextureRebuiltCallback = true;
			cachedTextGenerator.PopulateWithErrors(text, GetGenerationSettings(rectTransform.rect.size), gameObject);
			var verts = cachedTextGenerator.verts;
			float unitsPerPixel = 1f / pixelsPerUnit;
			var quad = new UIVertex[4];
			for (int i = 0; i < verts.Count - 4; i++)
			{
				quad[i & 3] = verts[i];
				quad[i & 3].position *= unitsPerPixel;
				if ((i & 3) == 3)
					toFill.AddUIVertexQuad(quad);
			}
			m_DisableFontTextureRebuiltCallback = false;
		}
	}
}
