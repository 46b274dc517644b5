/*
 * Camera image effect that stays off until it is enabled. While on, it draws each frame through
 * the wipe material into a render texture and passes the frame on unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class TransitionWipe : EvreNix
{
	[SerializeField]
	Material _wipeMaterial = null;
	[SerializeField]
	RenderTexture _renderTex = null;



	void Awake()
	{
		enabled = false;
	}

	public void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		if (!_wipeMaterial || !_renderTex)
		{
			return;
		}

		Graphics.Blit(source, _renderTex, _wipeMaterial, 0);
		Graphics.Blit(source, destination);
	}
}
