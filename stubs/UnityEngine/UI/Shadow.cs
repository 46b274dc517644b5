// Stand-in for UnityEngine.UI.Shadow and Outline: mesh effects that hold their colour and offset;
// nothing is drawn.
namespace UnityEngine.UI
{
	public class Shadow : EventSystems.UIBehaviour
	{
		[SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
		[SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);

		public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }

		public Vector2 effectDistance { get { return m_EffectDistance; } set { m_EffectDistance = value; } }
	}

	public class Outline : Shadow
	{
	}
}
