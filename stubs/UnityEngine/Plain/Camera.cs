// Stand-in for UnityEngine.Camera (+ DepthTextureMode) and UnityEngine.Graphics:
// a camera holds its settings and does real projection maths from its transform, field of view
// (or orthographic size), aspect and the screen or target size; nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1,
		DepthNormals = 2,
		MotionVectors = 4
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public DepthTextureMode depthTextureMode;
		public RenderTexture targetTexture;
		/// <summary>Normalised viewport rectangle on the target.</summary>
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		private float? _aspect;

		/// <summary>The first enabled camera tagged "MainCamera", or null.</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
					if (camera.isActiveAndEnabled && camera.tag == "MainCamera")
						return camera;
				return null;
			}
		}

		public int pixelWidth => Mathf.RoundToInt(TargetWidth() * rect.width);
		public int pixelHeight => Mathf.RoundToInt(TargetHeight() * rect.height);
		public Rect pixelRect => new Rect(rect.x * TargetWidth(), rect.y * TargetHeight(), pixelWidth, pixelHeight);

		/// <summary>Width over height of the pixel rectangle, unless set.</summary>
		public float aspect
		{
			get { return _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
			set { _aspect = value; }
		}

		/// <summary>Draws nothing here.</summary>
		public void Render() { }

		private float TargetWidth() => targetTexture != null ? targetTexture.width : Screen.width;
		private float TargetHeight() => targetTexture != null ? targetTexture.height : Screen.height;

		/// <summary>Half extents of the view at distance 1 (perspective) or of the whole view (orthographic).</summary>
		private Vector2 HalfExtents()
		{
			float halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(halfHeight * aspect, halfHeight);
		}

		/// <summary>Viewport (0..1, z = distance in front of the camera) of a world point.</summary>
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtents();
			float scale = orthographic ? 1f : (local.z != 0f ? 1f / local.z : float.PositiveInfinity);
			float ndcX = local.x * scale / half.x;
			float ndcY = local.y * scale / half.y;
			return new Vector3((ndcX + 1f) * 0.5f, (ndcY + 1f) * 0.5f, local.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreen(WorldToViewportPoint(position));

		private Vector3 ViewportToScreen(Vector3 viewport)
		{
			Rect pixels = pixelRect;
			return new Vector3(pixels.x + viewport.x * pixels.width, pixels.y + viewport.y * pixels.height, viewport.z);
		}
	}

	/// <summary>Draw calls that draw nothing: there is no GPU here.</summary>
	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
		public static void Blit(Texture source, Material mat, int pass = -1) { }
		public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer) { RenderTexture.active = colorBuffer.owner; }
	}
}
