/*
 * Animates one float property on each shared material of the renderer, in edit mode as well as
 * play mode. A timer runs between 0 and _time, and _propRange is lerped by timer / _time.
 */
using UnityEngine;

[ExecuteInEditMode]
public class MaterialPropPreview : EvreNix {
	[SerializeField] [ReadOnly] private float _timer = 0f;
	[SerializeField] private float _time = 1f;
	[SerializeField] private string _matName = string.Empty;
	[SerializeField] private FloatRange _propRange = new FloatRange(0f, 1f);
	private bool _falling = false;
	[SerializeField] private GoLoopType _loopType;
	private Material[] _mats = null;

	private void Awake () {
		// These are shared materials, so changes reach the material assets and every renderer that
		// uses them.
		_mats = GetComponent<Renderer>().sharedMaterials;
	}

	private void Update() {
		_timer += _falling ? -Time.fixedDeltaTime : Time.fixedDeltaTime;
		
		if (_timer > _time) {
			if (_loopType == GoLoopType.PingPong) {
				// PingPong reflects any overshoot: with _time 1 and a timer of 1.1, the timer
				// becomes 0.9 and the direction flips.
				_timer = _time - Mathf.Repeat(_timer, _time);
				_falling = !_falling;
			} else if (_loopType == GoLoopType.Loop) {
				_timer = Mathf.Repeat(_timer, _time);
			}
		} else if (_timer < 0f) {
			if (_loopType == GoLoopType.PingPong) {
				_timer = -_timer;
				_falling = !_falling;
			} else if (_loopType == GoLoopType.Loop) {
				_timer = _time - Mathf.Repeat(_timer, _time);
			}
		}

		
		foreach (Material mat in _mats) {
			if (mat.HasProperty(_matName)) {
				mat.SetFloat(_matName, _propRange.Lerp(_timer / _time));
			}
		}
	}
}
