/*
 * Counts how many times a tetherball wraps around its pole by watching for jumps in its horizontal
 * angle. Each wrap that counts changes the tether length through a coroutine on the joint anchor's
 * Y. Reaching _numWrapsToWin gives hat coins to the last dash hitter.
 */
using Fabric;
using System.Collections;
using UnityEngine;

public class TetherballPhysics : BallPhysics
{
	private ConfigurableJoint _configJoint;

	private LineRenderer _lineRenderer;

	private float _prevAngle;

	private int _currentWraps;

	private Coroutine _changeLengthRoutine;

	[SerializeField]
	private int _numWrapsToWin = 6;

	[SerializeField]
	private float _changeLengthTime = 0.7f;

	[SerializeField]
	private FloatRange _tetherLengthRange = new FloatRange(0.5f, 2.6f);

	[SerializeField]
	private int _hatCoins = 5;

	private Vector3[] _linePoses = new Vector3[2];

	protected override void Awake()
	{
		base.Awake();
		_configJoint = GetComponent<ConfigurableJoint>();
		_lineRenderer = GetComponent<LineRenderer>();
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		float poleAngle = GetPoleAngle();
		float num = poleAngle - _prevAngle;
		if (Mathf.Abs(num) > 270f)
		{
			// The direction comes from the sign of the jump. Going from 179 to -179 is -358, which
			// counts -1. Wrapping the other way unwinds toward zero.
			int num2 = _currentWraps + (int)Mathf.Sign(num);
			// At ±6, another same-way wrap would make 7 and is rejected, so the reward comes once
			// until the ball unwinds to 5 and wraps back.
			if (Mathf.Abs(num2) <= _numWrapsToWin)
			{
				_currentWraps = num2;
				if (Mathf.Abs(_currentWraps) < _numWrapsToWin)
				{
					if (_changeLengthRoutine != null)
					{
						StopCoroutine(_changeLengthRoutine);
					}
					_changeLengthRoutine = StartCoroutine(ChangeLengthRoutine());
					GameSounds.PostEvent(GameSound.SFX_Mode_CoinPickup, base.gameObject);
				}
				else
				{
					if ((bool)lastDashHitter)
					{
						lastDashHitter.ChangeHatCoinsFast(_hatCoins);
					}
					GameSounds.PostEvent(GameSound.SFX_Misc_LootBoxJingle, base.gameObject);
				}
			}
		}
		_prevAngle = poleAngle;
		_linePoses[0] = _configJoint.connectedAnchor;
		_linePoses[1] = base.transform.position;
		_lineRenderer.SetPositions(_linePoses);
	}

	private IEnumerator ChangeLengthRoutine()
	{
		float startLength = _configJoint.anchor.y;
		// The fraction is 1 - |wraps| / _numWrapsToWin: 0 wraps gives 1, 3 of 6 gives 0.5, and 5
		// of 6 gives about 0.17.
		float endLength = _tetherLengthRange.Lerp(1f - Mathf.Abs((float)_currentWraps / (float)_numWrapsToWin));
		float changeLengthTimer = 0f;
		while (changeLengthTimer < _changeLengthTime)
		{
			changeLengthTimer += Time.deltaTime;
			float num = changeLengthTimer / _changeLengthTime;
			// On the final frame num can pass 1, and Mathf.Lerp clamps the length to endLength.
			_configJoint.anchor = WadeUtils.SetY(_configJoint.anchor, Mathf.Lerp(startLength, endLength, num));
			yield return null;
		}
		_changeLengthRoutine = null;
	}

	private float GetPoleAngle()
	{
		Vector3 vector = base.transform.position - _configJoint.connectedAnchor;
		// This is the angle in the XZ plane, converted from radians to degrees.
		return Mathf.Atan2(vector.z, vector.x) * 57.29578f;
	}
}
