// Stand-in for TextMeshPro's TMP_Text, TextMeshProUGUI and TMP_FontAsset: UI texts that hold their
// text, colour, size, font and outline colour, and compute a TMP_TextInfo from the text on demand
// (see TMP_TextInfo.cs for the simple layout used). Nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_FontAsset : ScriptableObject
	{
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected TMP_FontAsset m_fontAsset;
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected Color32 m_outlineColor = new Color32(0, 0, 0, 255);
		private TMP_TextInfo _textInfo;
		private string _infoText;
		private float _infoFontSize;
		private Rect _infoRect;

		public virtual string text
		{
			get { return m_text; }
			set
			{
				value = value ?? string.Empty;
				if (m_text == value)
					return;
				m_text = value;
				SetVerticesDirty();
			}
		}

		public TMP_FontAsset font { get { return m_fontAsset; } set { m_fontAsset = value; SetAllDirty(); } }

		public float fontSize { get { return m_fontSize; } set { m_fontSize = value; SetVerticesDirty(); } }

		public Color32 outlineColor { get { return m_outlineColor; } set { m_outlineColor = value; } }

		/// <summary>Characters, words and lines of the current text, laid out in the text's rectangle
		/// (recomputed when the text, size or rectangle has changed).</summary>
		public TMP_TextInfo textInfo
		{
			get
			{
				Rect rect = rectTransform.rect;
				if (_textInfo == null || !ReferenceEquals(_infoText, m_text) || _infoFontSize != m_fontSize || _infoRect != rect)
					ForceMeshUpdate();
				return _textInfo;
			}
		}

		/// <summary>Recomputes the text info now.</summary>
		public void ForceMeshUpdate()
		{
			_infoText = m_text;
			_infoFontSize = m_fontSize;
			_infoRect = rectTransform.rect;
			_textInfo = TMP_TextInfo.Layout(m_text, m_fontSize, _infoRect);
		}
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
