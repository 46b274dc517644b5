/*
 * Walks a trash bot's legs procedurally with CCD IK solvers and scales legs and arms in or out.
 * Each frame while the bot's skinned mesh is visible, a leg whose IK transform has drifted past
 * its minStepDist from its last landing point casts a ray forward and down, and on a hit a step
 * coroutine moves its IK target along an arc to the nearest ground hit. Per-leg data is built
 * lazily from the IK components on first use. Both coroutines yield an extra frame per loop while
 * the mesh is not visible.
 */
using RootMotion.FinalIK;
using System.Collections;
using UnityEngine;

public class TrashBotLegController : EvreNix
{
	/// <summary>
	/// Per-leg state; a non-null stepRoutine marks a leg as mid-step and blocks another step from
	/// starting.
	/// </summary>
	[System.Serializable]
	public class LegData
	{
		public Coroutine stepRoutine = null;
		public CCDIK ik = null;
		public Transform foot = null;
		public float minStepDist = 0.9f;

		/// <summary>
		/// Unit direction from the bot to the leg root in bot-local space, used only for gizmos.
		/// </summary>
		public Vector3 initOffset = Vector3.zero;
		public Vector3 targetPos = Vector3.zero;
	}

	[SerializeField]
	private float _stepTime = 0.3f;
	[SerializeField]
	private float _stepHeight = 0.5f;
	[SerializeField]
	private float _minStepDistance = 0.4f;
	[SerializeField, Range(0, 1)]
	private float _stepForwardAmount = 0.5f;
	[SerializeField]
	private LayerMask _groundCheckLayer = 0;
	/// <summary>
	/// Hit buffer shared by all legs; hits beyond 10 are not reported.
	/// </summary>
	private RaycastHit[] _groundCheckHits = new RaycastHit[10];

	[Header("Legs")]
	[SerializeField]
	private CCDIK[] _legIKs = null;
	private bool _hasLegData = false;
	private LegData[] _legData = null;

	[Header("Extend Arms")]
	[SerializeField]
	private float _extendScaleMod = 0.1f;
	[SerializeField]
	private float _extendTime = 0.4f;
	[SerializeField]
	private AnimationCurve _extendScaleCurve = new AnimationCurve();
	[SerializeField]
	private AnimationCurve _retractScaleCurve = new AnimationCurve();
	private bool _extended = true;

	private TrashBot _trashBot = null;

	private bool _isVisible = true;

	/// <summary>
	/// Built on first call from _legIKs as it is then; later changes to that array are not picked
	/// up.
	/// </summary>
	public LegData[] GetLegData()
	{
		if (!_hasLegData)
		{
			_legData = new LegData[_legIKs.Length];

			for (int i = 0; i < _legData.Length; i++)
			{
				_legData[i] = new LegData();

				// Save off some initial info about the leg from where it is while initialized.
				_legData[i].initOffset = transform.InverseTransformVector(_legIKs[i].transform.position - transform.position).normalized;
				_legData[i].ik = _legIKs[i];
				Transform[] parentedTransforms = _legIKs[i].GetComponentsInChildren<Transform>();
				// The last Transform found under the IK object serves as the foot, where footstep
				// sounds play.
				_legData[i].foot = parentedTransforms[parentedTransforms.Length - 1];
			}

			_hasLegData = true;
		}

		return _legData;
	}

	public int GetNumLegs()
	{
		return GetLegData().Length;
	}

	public bool GetExtended()
	{
		return _extended;
	}

	private void Awake()
	{
		_trashBot = GetComponent<TrashBot>();
	}

	private void Update()
	{
		_isVisible = _trashBot.GetSkinnedMesh().isVisible;

		if (_isVisible)
		{
			for (int i = 0; i < GetLegData().Length; i++)
			{
				LegData legDatum = GetLegData()[i];

				// targetPos starts at the origin, so the first check compares each leg against
				// Vector3.zero.
				if (Vector3.Distance(legDatum.ik.transform.position, legDatum.targetPos) > legDatum.minStepDist &&
					legDatum.stepRoutine == null)
				{
					// Using raycast instead of physx, makes the legs more predictable.
					Vector3 legToTarget = (legDatum.ik.transform.position - legDatum.targetPos).SetY(0f).normalized;
					// A value of 0 aims along the horizontal direction from the old target to the
					// leg, 1 aims straight down; the default 0.5 gives a 45° downward diagonal.
					Vector3 rayDir = Vector3.Lerp(legToTarget.normalized, Vector3.down, _stepForwardAmount);
					int numHits = Physics.RaycastNonAlloc(legDatum.ik.transform.position, rayDir, _groundCheckHits, float.PositiveInfinity, _groundCheckLayer, QueryTriggerInteraction.Ignore);

					// This ray only confirms that ground exists; the step coroutine re-casts each
					// frame to choose where to land.
					if (numHits > 0)
					{
						legDatum.stepRoutine = StartCoroutine(StepRoutine(legDatum, rayDir));
					}
				}
			}
		}
	}

	public void KillStepRoutines()
	{
		for (int i = 0; i < GetLegData().Length; i++)
		{
			if (GetLegData()[i].stepRoutine != null)
			{
				StopCoroutine(GetLegData()[i].stepRoutine);
				GetLegData()[i].stepRoutine = null;
			}
		}
	}

	public void ExtendArms(bool extend)
	{
		if (_extendArmsRoutine != null)
		{
			StopCoroutine(_extendArmsRoutine);
		}
		_extendArmsRoutine = StartCoroutine(ExtendArmsRoutine(extend));
	}

	private Coroutine _extendArmsRoutine = null;
	private IEnumerator ExtendArmsRoutine(bool extend)
	{
		_extended = extend;

		Vector3 legScaleStart = _legIKs[0].transform.localScale;
		// Retracting scales leg roots to _extendScaleMod and the last bone by its inverse, e.g.
		// 0.1 and 10, so their product is 1 at both ends of the animation.
		Vector3 legScaleEnd = (extend == true) ? Vector3.one : Vector3.one * _extendScaleMod;

		int numArmBones = _legIKs[0].solver.bones.Length;
		Vector3 armsScaleStart = _legIKs[0].solver.bones[numArmBones - 1].transform.localScale;
		Vector3 armsScaleEnd = (extend == true) ? Vector3.one : Vector3.one * (1f / _extendScaleMod);

		float timer = 0f;
		float armsScale = 0f;
		while (timer < _extendTime)
		{
			if (!_isVisible)
			{
				yield return null;
			}

			timer += Time.deltaTime;
			// Leg roots scale linearly with time while the last bone follows the chosen curve,
			// whose value is the Lerp factor, clamped to 0..1.
			armsScale = (extend == true) ? _extendScaleCurve.Evaluate(timer / _extendTime) : _retractScaleCurve.Evaluate(timer / _extendTime);

			for (int i = 0; i < _legIKs.Length; i++)
			{
				_legIKs[i].transform.localScale = Vector3.Lerp(legScaleStart, legScaleEnd, timer / _extendTime);
				numArmBones = _legIKs[i].solver.bones.Length;
				_legIKs[i].solver.bones[numArmBones - 1].transform.localScale = Vector3.Lerp(armsScaleStart, armsScaleEnd, armsScale);
			}

			yield return null;
		}

		_extendArmsRoutine = null;
	}

	// RaycastNonAlloc version
	public IEnumerator StepRoutine(LegData legDatum, Vector3 rayDir)
	{
		Vector3 startPos = legDatum.ik.solver.IKPosition;
		Vector3 endPos = startPos;
		float timer = 0f;

		// Bigger bots step slower: y scale 2 with the default 0.3 gives a 0.6 second step.
		float stepTime = _stepTime * transform.localScale.y;
		while (timer < stepTime)
		{
			if (!_isVisible)
			{
				yield return null;
			}

			timer += Time.deltaTime;
			float alpha = timer / stepTime;

			// Using plain raycast instead of physx, makes the legs more predictable.
			int numHits = Physics.RaycastNonAlloc(legDatum.ik.transform.position, rayDir, _groundCheckHits, float.PositiveInfinity, _groundCheckLayer, QueryTriggerInteraction.Ignore);

			// With no hit this frame, endPos keeps its last value, which is startPos until a hit
			// occurs.
			if (numHits > 0)
			{
				float minDist = float.PositiveInfinity;
				Vector3 closestHit = Vector3.zero;
				for (int i = 0; i < numHits; i++)
				{
					float dist = Vector3.Distance(legDatum.ik.transform.position, _groundCheckHits[i].point);
					if (dist < minDist)
					{
						minDist = dist;
						closestHit = _groundCheckHits[i].point;
					}
				}
				endPos = closestHit;
			}

			Vector3 targetPos = Vector3.Lerp(startPos, endPos, alpha);
			// Sine arc peaking mid-step: at alpha 0.5, height 0.5 and scale 1 the target rises
			// 0.5.
			targetPos.y += Mathf.Sin(alpha * Mathf.PI) * _stepHeight * transform.localScale.y;
			// Stores the landing point, not the arc point, so Update measures drift from where the
			// foot lands.
			legDatum.targetPos = endPos;
			legDatum.ik.solver.IKPosition = targetPos;

			yield return null;
		}

		GameSounds.PostEvent(GameSound.SFX_Misc_TrashBotFootstep, legDatum.foot.gameObject);

		// Need to make sure the feet are close enough before there's a chance it'll step again.
		float targetDist = Vector3.Distance(legDatum.ik.transform.position, endPos);
		// E.g. at scale 1 with the IK transform 0.6 from the landing point, minStepDist becomes
		// max(0.4, 0.63) = 0.63.
		legDatum.minStepDist = Mathf.Max(_minStepDistance * transform.localScale.y, targetDist + 0.03f * transform.localScale.y);

		legDatum.stepRoutine = null;
		legDatum.targetPos = endPos;
		legDatum.ik.solver.IKPosition = endPos;
	}

	private void OnDrawGizmosSelected()
	{
		if (_legData != null)
		{
			for (int i = 0; i < _legData.Length; i++)
			{
				Gizmos.color = Color.white.SetA(0.3f);
				Gizmos.DrawSphere(_legIKs[i].solver.IKPosition, 0.07f);
				Gizmos.DrawLine(_legIKs[i].solver.IKPosition, _legData[i].targetPos);
				Gizmos.DrawLine(_legIKs[i].transform.position, _legIKs[i].transform.position + transform.TransformDirection(_legData[i].initOffset));

				Gizmos.color = Color.red.SetA(0.3f);
				Gizmos.DrawSphere(_legData[i].targetPos, 0.07f);
			}
		}
	}
}
