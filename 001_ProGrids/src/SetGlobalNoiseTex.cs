/*
 * Sets _noiseTexture as the global shader texture _NoiseTex on enable or from the context menu,
 * but only while GameManager.finishedStartUp is false.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetGlobalNoiseTex : EvreNix {
	[SerializeField] private Texture2D _noiseTexture;

	private void OnEnable () {
		SetTexture();
	}

	[ContextMenu("Set Texture")]
	public void SetTexture () {
		if (!GameManager.finishedStartUp) {
			Shader.SetGlobalTexture("_NoiseTex", _noiseTexture);
		}
	}
}
