/*
 * Sets Time.timeScale to the scale recorded in Awake multiplied by the timeLens result. That
 * result comes from LensUtils.Min over the current requests, with 1f passed in.
 */
using System.Collections.Generic;

using UnityEngine;

public class TimeManager : Singleton<TimeManager> {
	public static LensManager<float> timeLens = new LensManager<float>(delegate (List<float> requests) {
		return LensUtils.Min(requests, 1f);
	});

	private float _defaultTimeScale = 1f;

	private void Awake() {
		_defaultTimeScale = Time.timeScale;
		timeLens.evaluateCallback += UpdateTime;
	}

	private void UpdateTime(float time) {
		Time.timeScale = _defaultTimeScale * time;
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		if (Singleton<TimeManager>.DoesExist()) {
			timeLens.evaluateCallback -= UpdateTime;
		}
	}
}
