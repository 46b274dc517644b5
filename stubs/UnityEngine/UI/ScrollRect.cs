// Stand-in for UnityEngine.UI.ScrollRect: holds the scroll position (0..1 on each axis, y = 1 at
// the top); no content is moved since nothing is laid out.
namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : EventSystems.UIBehaviour
	{
		[SerializeField] private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

		public Vector2 normalizedPosition { get { return m_NormalizedPosition; } set { m_NormalizedPosition = value; } }
	}
}
