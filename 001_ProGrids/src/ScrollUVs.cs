/*
 * Scrolls a material's texture offset by _scrollSpeed per second.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ScrollUVs : EvreNix {
	[SerializeField] private string _propertyName = "_MainTex";
	[SerializeField] private Vector2 _scrollSpeed = Vector2.zero;
	private Material _mat = null;
	[SerializeField] private bool _previewInEditor = false;

	private void Awake () {
		if (Application.isPlaying) {
			// In play mode this is a per-renderer material copy. In edit mode a material is used
			// only when preview is on, and then the shared asset itself is scrolled.
			_mat = renderer.material;
		} else {
			if (_previewInEditor) {
				_mat = renderer.sharedMaterial;
			}
		}
	}

	private void Update () {
		if (_mat && !string.IsNullOrEmpty(_propertyName) && _mat.HasProperty(_propertyName)) {
			_mat.SetTextureOffset(_propertyName, _mat.GetTextureOffset(_propertyName) + _scrollSpeed * Time.deltaTime);
		}
	}
}
