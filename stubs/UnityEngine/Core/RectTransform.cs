// Stand-in for UnityEngine.RectTransform and RectTransformUtility: anchors, pivot, size and anchored position with
// Unity's layout relations to the parent rect (no layout groups here), and plain screen/world conversions for
// screen-space (camera-less) canvases.
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchoredPosition = Vector2.zero;
		Vector2 m_SizeDelta = new Vector2(100f, 100f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		RectTransform() { }

		/// <summary>Size of the parent rect and its lower-left corner in the parent's local space (zero when the parent is no RectTransform).</summary>
		Rect ParentRect { get { return m_Parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); } }

		Vector2 AnchorReference
		{
			get
			{
				Rect pr = ParentRect;
				Vector2 anchor = new Vector2(Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
				return new Vector2(pr.x + pr.width * anchor.x, pr.y + pr.height * anchor.y);
			}
		}

		internal override Vector3 GetLocalPosition()
		{
			Vector2 reference = AnchorReference;
			return new Vector3(reference.x + m_AnchoredPosition.x, reference.y + m_AnchoredPosition.y, m_LocalPosition.z);
		}

		internal override void SetLocalPosition(Vector3 value)
		{
			Vector2 reference = AnchorReference;
			m_AnchoredPosition = new Vector2(value.x - reference.x, value.y - reference.y);
			m_LocalPosition = value;
		}

		internal override void CopyLocalsFrom(Transform other)
		{
			base.CopyLocalsFrom(other);
			if (other is RectTransform r)
			{
				m_AnchorMin = r.m_AnchorMin;
				m_AnchorMax = r.m_AnchorMax;
				m_AnchoredPosition = r.m_AnchoredPosition;
				m_SizeDelta = r.m_SizeDelta;
				m_Pivot = r.m_Pivot;
			}
		}
		public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }

		/// <summary>Upper-right corner relative to the anchors.</summary>
		public Vector2 offsetMax
		{
			get { return m_AnchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot); }
			set
			{
				Vector2 offset = value - offsetMax;
				m_SizeDelta += offset;
				m_AnchoredPosition += Vector2.Scale(offset, m_Pivot);
			}
		}

		/// <summary>The rectangle in local space: the anchored share of the parent's size plus sizeDelta, around the pivot.</summary>
		public Rect rect
		{
			get
			{
				Rect pr = ParentRect;
				Vector2 size = new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}

		/// <summary>Corners in local space, clockwise from bottom-left.</summary>
		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4)
			{
				Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
				return;
			}
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
			fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
		}

		/// <summary>Corners in world space, clockwise from bottom-left.</summary>
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			if (fourCornersArray == null || fourCornersArray.Length < 4)
			{
				Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
				return;
			}
			GetLocalCorners(fourCornersArray);
			for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
		}
	}

	/// <summary>Screen/rect conversions for screen-space canvases: screen pixels are world x/y, looking down +z.</summary>
	public static class RectTransformUtility
	{
		/// <summary>Where the screen ray through screenPoint meets the rect's plane.</summary>
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = Vector3.zero;
			Vector3 normal = rect.rotation * Vector3.back;
			Vector3 origin = new Vector3(screenPoint.x, screenPoint.y, 0f);
			float denom = Vector3.Dot(Vector3.forward, normal);
			if (Mathf.Abs(denom) < 1e-6f) return false;
			float distance = Vector3.Dot(rect.position - origin, normal) / denom;
			worldPoint = origin + Vector3.forward * distance;
			return true;
		}
	}
}
