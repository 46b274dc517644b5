/*
 * Camera image effect that stays off until it is enabled. While on, it writes a downsampled,
 * blurred copy of each frame into a render texture and passes the frame on unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class UIBlur : EvreNix
{
	[Range(0, 2)]
	public int _downSample = 1;
	[Range(0, 10)]
	public float _size = 3f;
	[Range(1, 4)]
	public int _iterations = 2;

	[SerializeField]
	Material _blurMaterial = null;
	[SerializeField]
	RenderTexture _renderTex = null;



	void Awake()
	{
		enabled = false;
	}

	public void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if (!_blurMaterial || !_renderTex)
		{
			return;
		}

		// widthMod is 1 / 2^_downSample. With _downSample 1 and _size 3, _Parameter becomes (1.5,
		// -1.5, 0, 0).
		float widthMod = 1f / ((1f) * (1 << _downSample));

		_blurMaterial.SetVector("_Parameter", new Vector4(_size * widthMod, -_size * widthMod, 0f, 0f));
		source.filterMode = FilterMode.Bilinear;

		// Each downsample step halves the size: with _downSample 1, a width of 1920 becomes 960.
		int rtW = source.width >> _downSample;
		int rtH = source.height >> _downSample;

		// downsample
		RenderTexture rt = RenderTexture.GetTemporary(rtW, rtH, 0, source.format);

		rt.filterMode = FilterMode.Bilinear;
		Graphics.Blit(source, rt, _blurMaterial, 0);

		// Each iteration runs pass 1 and then pass 2, each into a new temporary, and releases the
		// previous one, so only one temporary is held between passes. The offset grows by 1 with
		// each iteration.
		for (int i = 0; i < _iterations; i++)
		{
			float iterationOffs = (i * 1.0f);
			_blurMaterial.SetVector("_Parameter", Vector3.one * _size * widthMod + Vector3.one * iterationOffs);

			// vertical blur
			RenderTexture rt2 = RenderTexture.GetTemporary(rtW, rtH, 0, source.format);
			rt2.filterMode = FilterMode.Bilinear;
			Graphics.Blit(rt, rt2, _blurMaterial, 1);
			RenderTexture.ReleaseTemporary(rt);
			rt = rt2;

			// horizontal blur
			rt2 = RenderTexture.GetTemporary(rtW, rtH, 0, source.format);
			rt2.filterMode = FilterMode.Bilinear;
			Graphics.Blit(rt, rt2, _blurMaterial, 2);
			RenderTexture.ReleaseTemporary(rt);
			rt = rt2;
		}

		Graphics.Blit(rt, _renderTex);

		// The last temporary is released only after its copy into _renderTex.
		RenderTexture.ReleaseTemporary(rt);
		Graphics.Blit(source, destination);
	}
}
