/*
 * Whenever the rect size changes, sets the RawImage uvRect height so its aspect matches the rect:
 * a uv width of 1 on a 200×100 rect gives a height of 0.5.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class RawImageFitter : EvreNix {
	private RawImage _rawImage = null;

	private Vector2 _prevRectSize = Vector2.zero;

	private void Update () {
		if (rectTransform.rect.size != _prevRectSize) {
			Fit();
			_prevRectSize = rectTransform.rect.size;
		}
	}

	[ContextMenu("Fit")]
	private void Fit () {
		if (!_rawImage) {
			_rawImage = GetComponent<RawImage>();
		}

		Rect uvRect = _rawImage.uvRect;
		uvRect.height = uvRect.width * _rawImage.rectTransform.rect.height / _rawImage.rectTransform.rect.width;
		_rawImage.uvRect = uvRect;
	}
}
