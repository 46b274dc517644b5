/*
 * Supplies a cloud path's Bezier spline, taken from the same object in Awake, and the fraction of
 * the path where coins drop.
 */
using UnityEngine;

public class CashCloudPath : EvreNix {

	[SerializeField] private FloatRange _coinDropPercentRange = new FloatRange(0.3f, 0.7f);
	private BezierSpline _bezierSpline;

	public BezierSpline bezierSpline { get { return _bezierSpline; } }
	public FloatRange coinDropPercentRange { get { return _coinDropPercentRange; } }

	private void Awake() {
		_bezierSpline = GetComponent<BezierSpline>();
	}
}
