// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic and VertexHelper: a UI element's colour and
// rectangle, and the quads it would draw. Nothing is drawn; geometry is rebuilt into a
// VertexHelper (through the overridable OnPopulateMesh) whenever the graphic is marked dirty.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	/// <summary>The vertices a graphic produces, four per quad.</summary>
	public class VertexHelper
	{
		private readonly List<UIVertex> _verts = new List<UIVertex>();

		public void Clear() { _verts.Clear(); }

		public void AddUIVertexQuad(UIVertex[] verts)
		{
			for (int i = 0; i < 4; i++)
				_verts.Add(verts[i]);
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] protected Color m_Color = Color.white;
		private VertexHelper _geometry;

		public virtual Color color
		{
			get { return m_Color; }
			set { if (m_Color != value) { m_Color = value; SetVerticesDirty(); } }
		}

		/// <summary>UI elements live on a RectTransform (added with the graphic); a plain Transform is swapped for one.</summary>
		public RectTransform rectTransform
		{
			get
			{
				var rect = transform as RectTransform;
				return rect != null ? rect : gameObject.AddComponent<RectTransform>();
			}
		}

		public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

		private VertexHelper geometry { get { return _geometry ?? (_geometry = new VertexHelper()); } }

		protected override void OnEnable()
		{
			base.OnEnable();
			SetAllDirty();
		}

		public virtual void SetAllDirty() { SetVerticesDirty(); }

		/// <summary>No canvas batches rebuilds here, so an active graphic rebuilds at once.</summary>
		public virtual void SetVerticesDirty()
		{
			if (IsActive())
				UpdateGeometry();
		}

		protected virtual void UpdateGeometry()
		{
			OnPopulateMesh(geometry);
		}

		/// <summary>A plain graphic is one quad over its rectangle in its colour.</summary>
		protected virtual void OnPopulateMesh(VertexHelper vh)
		{
			Rect r = rectTransform.rect;
			Color32 c = color;
			vh.Clear();
			vh.AddUIVertexQuad(new[]
			{
				new UIVertex { position = new Vector3(r.xMin, r.yMin), color = c, uv0 = new Vector2(0f, 0f) },
				new UIVertex { position = new Vector3(r.xMin, r.yMax), color = c, uv0 = new Vector2(0f, 1f) },
				new UIVertex { position = new Vector3(r.xMax, r.yMax), color = c, uv0 = new Vector2(1f, 1f) },
				new UIVertex { position = new Vector3(r.xMax, r.yMin), color = c, uv0 = new Vector2(1f, 0f) },
			});
		}

		/// <summary>Without a pixel-perfect canvas no snapping applies.</summary>
		public Vector2 PixelAdjustPoint(Vector2 point) { return point; }
	}

	public abstract class MaskableGraphic : Graphic
	{
	}
}
