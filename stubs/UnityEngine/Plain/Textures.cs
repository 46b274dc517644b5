// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture (+ RenderBuffer, RenderTextureFormat,
// TextureFormat, FilterMode) and Sprite: textures hold their size, settings and
// (Texture2D) pixels; nothing is uploaded to or drawn on a GPU.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		ARGBHalf = 2,
		Default = 7,
		DefaultHDR = 9
	}

	/// <summary>Handle to a render texture's colour or depth buffer.</summary>
	public struct RenderBuffer
	{
		internal RenderTexture owner;
		internal bool isDepth;
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		private Color[] _pixels;
		private int _width, _height;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			_width = width;
			_height = height;
			format = textureFormat;
			_pixels = new Color[width * height];
		}

		public TextureFormat format { get; private set; }
		public override int width { get { return _width; } set { throw new InvalidOperationException("Texture2D size cannot be set"); } }
		public override int height { get { return _height; } set { throw new InvalidOperationException("Texture2D size cannot be set"); } }

		public Color GetPixel(int x, int y) => _pixels[Mathf.Clamp(y, 0, _height - 1) * _width + Mathf.Clamp(x, 0, _width - 1)];

		public void SetPixels32(Color32[] colors)
		{
			CheckLength(colors.Length);
			for (int i = 0; i < _pixels.Length; i++)
				_pixels[i] = colors[i];
		}

		/// <summary>Would upload the pixels to the GPU; they are already held here.</summary>
		public void Apply() { }

		private void CheckLength(int length)
		{
			if (length != _pixels.Length)
				throw new ArgumentException("Array size must be at least width*height");
		}
	}

	public class RenderTexture : Texture
	{
		private static readonly List<RenderTexture> s_temporaryPool = new List<RenderTexture>();

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
			this.format = format;
		}

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public RenderBuffer colorBuffer => new RenderBuffer { owner = this, isDepth = false };
		public RenderBuffer depthBuffer => new RenderBuffer { owner = this, isDepth = true };

		public static RenderTexture active { get; set; }

		/// <summary>Empties the temporary pool and the active target (for EngineLoop.Reset).</summary>
		internal static void ResetInternal()
		{
			s_temporaryPool.Clear();
			active = null;
		}

		/// <summary>A pooled texture of that shape: a released one is reused, else a new one is made.</summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
		{
			for (int i = 0; i < s_temporaryPool.Count; i++)
			{
				RenderTexture rt = s_temporaryPool[i];
				if (rt != null && rt.width == width && rt.height == height && rt.depth == depthBuffer && rt.format == format)
				{
					s_temporaryPool.RemoveAt(i);
					return rt;
				}
			}
			return new RenderTexture(width, height, depthBuffer, format);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null && !s_temporaryPool.Contains(temp))
				s_temporaryPool.Add(temp);
		}
	}

	public class Sprite : Object
	{
	}
}
