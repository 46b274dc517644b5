/*
 * Adds swing behavior to ball physics. A jump in the pole angle marks a full loop over the top,
 * which rewards the last head hitter (then dash, then pound) with hat coins and a jingle. A creak
 * plays with volume set by angular speed, and two rope lines are drawn from the anchor to the
 * seat.
 */
using Fabric;
using UnityEngine;

public class SwingPhysics : BallPhysics
{
	private ConfigurableJoint _configJoint;

	private LineRenderer[] _lineRends;

	private float _prevAngle;

	[SerializeField]
	private int _hatCoins = 5;

	private Vector3[] _linePoses = new Vector3[2];

	[SerializeField]
	private float _sideOffset = 0.5f;

	[SerializeField]
	private FloatRange _creakSpeedRange = new FloatRange(0.05f, 0.4f);

	protected override void Awake()
	{
		base.Awake();
		_configJoint = GetComponent<ConfigurableJoint>();
		_lineRends = GetComponentsInChildren<LineRenderer>();
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		// GetPoleAngle is 0 hanging down and ±180 straight up, so 180 minus it runs 0..360 and
		// wraps at the top. Going over, 179 to -179 gives 1 to 359, a difference of 358, which is
		// above 270 and counts as a loop.
		float poleAngle = 180f - GetPoleAngle();
		float num = poleAngle - _prevAngle;
		if (Mathf.Abs(num) > 270f)
		{
			Player player = lastHeadHitter;
			if (!player)
			{
				player = lastDashHitter;
				if (!player)
				{
					player = lastPoundHitter;
				}
			}
			if ((bool)player)
			{
				GameSounds.PostEvent(GameSound.SFX_Misc_LootBoxJingle, base.gameObject);
				player.ChangeHatCoinsFast(_hatCoins);
			}
		}
		// The creak starts only when angular velocity x exceeds the range minimum and it isn't
		// already playing. Its volume comes from that speed's eased position in _creakSpeedRange.
		if (rigidbody.angularVelocity.x > _creakSpeedRange.min && !GameSounds.IsEventActive(GameSound.SFX_OW_SwingCreak, base.gameObject))
		{
			float x = _creakSpeedRange.InverseLerp(rigidbody.angularVelocity.x);
			float num2 = Tweakables.Common.easeInCurve.Evaluate(x);
			GameSounds.PostEvent(GameSound.SFX_OW_SwingCreak, base.gameObject);
			GameSounds.PostEvent(GameSound.SFX_OW_SwingCreak, EventAction.SetVolume, num2, base.gameObject);
		}
		_prevAngle = poleAngle;
		// The two ropes sit _sideOffset to either side along the swing's right axis.
		Vector3 vector = base.transform.right * _sideOffset;
		_linePoses[0] = _configJoint.connectedAnchor + vector;
		_linePoses[1] = base.transform.position + vector;
		_lineRends[0].SetPositions(_linePoses);
		_linePoses[0] = _configJoint.connectedAnchor - vector;
		_linePoses[1] = base.transform.position - vector;
		_lineRends[1].SetPositions(_linePoses);
	}

	private float GetPoleAngle()
	{
		Vector3 vector = base.transform.position - _configJoint.connectedAnchor;
		return Mathf.Atan2(vector.z, 0f - vector.y) * 57.29578f;
	}
}
