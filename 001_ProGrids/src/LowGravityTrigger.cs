/*
 * Runs a low-gravity zone that can be switched on and off. Bodies entering the trigger are handled
 * in two ways: each player gets a gravity-mod request on its physics lens, and every other
 * rigidbody is collected and pushed upward on each physics step. ToggleButton flips the state and
 * starts ChangeGravityRoutine, which ramps _gravityOnFactor and the VFX scale. The ramp-down ends
 * by disabling the component, and OnDisable then resets the state, removes the player requests and
 * drops the event listeners. The destroy and kill events prune the lists between those points.
 */
using Fabric;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LowGravityTrigger : EvreNix
{
	[SerializeField]
	private GameObject _soundOnLocation;

	[SerializeField]
	private GameObject _soundOffLocation;

	[SerializeField]
	private Transform _lowGravVFX;

	private float _gravityOnFactor;

	private Coroutine _changeGravityRoutine;

	private bool _lowGravity;

	private List<Rigidbody> _containedRBs = new List<Rigidbody>();

	private List<Player> _containedPlayers = new List<Player>();

	[SerializeField]
	private float _playerGravityMod = 0.4f;

	[SerializeField]
	private float _dynamicsGravityMod = 0.15f;

	private Vector3 _lowGravVFXInitScale = Vector3.zero;

	[SerializeField]
	private float _changeGravityTime = 1f;

	private void Awake()
	{
		// The authored scale is kept so the ramp-up can grow back to it; the effect then starts
		// flattened on Y and hidden.
		_lowGravVFXInitScale = _lowGravVFX.localScale;
		_lowGravVFX.localScale = WadeUtils.SetY(Vector3.one, 0f);
		_lowGravVFX.gameObject.SetActive(false);
	}

	private void OnEnable()
	{
		GameEvents.AddListener<GameEventActorDestroyed>(OnActorDestroyed);
		GameEvents.AddListener<GameEventPlayerKilled>(OnPlayerKilled);
		GameEvents.AddListener<GameEventPlayerDestroyed>(OnPlayerDestroyed);
		// OnDisable turns the collider off, so enabling must turn it back on or no bodies would be
		// tracked.
		base.collider.enabled = true;
	}

	private void FixedUpdate()
	{
		// This force cancels (1 - _dynamicsGravityMod) of gravity, scaled by the ramp factor. With
		// gravity (0,-9.81,0), a mod of 0.15 and a factor of 1, it is 8.34 upward per unit of
		// mass, leaving 15% of gravity. A factor of 0 gives no force.
		Vector3 vector = -Physics.gravity * (1f - _dynamicsGravityMod) * _gravityOnFactor;
		for (int i = 0; i < _containedRBs.Count; i++)
		{
			if (_containedRBs[i] == null)
			{
				// Destroyed rigidbodies compare equal to null. The i-- keeps the index on the
				// element that slid into this slot.
				_containedRBs.RemoveAt(i--);
			}
			else if (!_containedRBs[i].IsSleeping())
			{
				// Sleeping bodies are skipped because AddForce would wake them. Multiplying by
				// mass makes the push act the same on light and heavy bodies.
				_containedRBs[i].AddForce(vector * _containedRBs[i].mass);
			}
		}
	}

	private void OnActorDestroyed(GameEventActorDestroyed inEvent)
	{
		Rigidbody rigidbody = inEvent.GetActor().GetActorPhysics().rigidbody;
		_containedRBs.Remove(rigidbody);
	}

	private void OnPlayerKilled(GameEventPlayerKilled inEvent)
	{
		_containedPlayers.Remove(inEvent.GetPlayer());
	}

	private void OnPlayerDestroyed(GameEventPlayerDestroyed inEvent)
	{
		_containedPlayers.Remove(inEvent.GetPlayer());
	}

	private void OnTriggerEnter(Collider other)
	{
		// Players only get a lens request and are never put in _containedRBs, so they don't also
		// receive the FixedUpdate force. The Contains check stops a second request when another
		// collider of the same player enters.
		Player rigidbodyOwner = PlayerManager.GetRigidbodyOwner(other.attachedRigidbody);
		if ((bool)rigidbodyOwner)
		{
			if (!_containedPlayers.Contains(rigidbodyOwner))
			{
				rigidbodyOwner.GetPhysics().gravityModLens.AddRequest(new LensHandle<float>(this, _playerGravityMod));
				_containedPlayers.Add(rigidbodyOwner);
			}
		}
		else if (!_containedRBs.Contains(other.attachedRigidbody))
		{
			// A collider with no rigidbody adds null here, which FixedUpdate's null check removes
			// on the next step.
			_containedRBs.Add(other.attachedRigidbody);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		// Plain bodies are checked first, and a match returns before any player lookup.
		if (_containedRBs.Contains(other.attachedRigidbody))
		{
			_containedRBs.Remove(other.attachedRigidbody);
			return;
		}
		Player rigidbodyOwner = PlayerManager.GetRigidbodyOwner(other.attachedRigidbody);
		if ((bool)rigidbodyOwner && _containedPlayers.Contains(rigidbodyOwner))
		{
			// This removes every request keyed to this trigger, which covers the one added on
			// enter.
			rigidbodyOwner.GetPhysics().gravityModLens.RemoveRequestsWithContext(this);
			_containedPlayers.Remove(rigidbodyOwner);
		}
	}

	/// <summary>
	/// The sound is chosen from the state before the flip. Turning on enables the component so
	/// FixedUpdate runs and OnEnable registers listeners. A running ramp is stopped so two ramps
	/// don't fight over _gravityOnFactor. The new ramp starts from the current factor, so reversing
	/// mid-ramp continues from where it was.
	/// </summary>
	public void ToggleButton()
	{
		if (_lowGravity)
		{
			GameSounds.PostEvent(GameSound.SFX_OW_MoonLowGravOff, _soundOffLocation);
		}
		else
		{
			GameSounds.PostEvent(GameSound.SFX_OW_MoonLowGravOn, _soundOnLocation);
			base.enabled = true;
		}
		_lowGravity = !_lowGravity;
		if (_changeGravityRoutine != null)
		{
			StopCoroutine(_changeGravityRoutine);
		}
		_changeGravityRoutine = StartCoroutine(ChangeGravityRoutine(_lowGravity));
	}

	private IEnumerator ChangeGravityRoutine(bool setLowGravity)
	{
		Vector3 vfxStartScale = (setLowGravity ? WadeUtils.SetY(Vector3.one, 0f) : _lowGravVFXInitScale);
		Vector3 vfxEndScale = (setLowGravity ? _lowGravVFXInitScale : WadeUtils.SetY(Vector3.one, 0f));
		float startGravityFactor = _gravityOnFactor;
		// The factor targets 1 when turning on and 0 when turning off.
		float endGravityFactor = (setLowGravity ? 1 : 0);
		_lowGravVFX.gameObject.SetActive(true);
		float timer = 0f;
		while (timer < _changeGravityTime)
		{
			timer += Time.deltaTime;
			// On the last frame num can pass 1. For example, a 1s time with 0.3s frames gives 0.3,
			// 0.6, 0.9 and then 1.2. Mathf.Lerp clamps this, so the factor lands exactly on its
			// target.
			float num = timer / _changeGravityTime;
			_gravityOnFactor = Mathf.Lerp(startGravityFactor, endGravityFactor, num);
			_lowGravVFX.localScale = Vector3.Lerp(vfxStartScale, vfxEndScale, Tweakables.Common.bounceOverCurve.Evaluate(num));
			yield return null;
		}
		if (!setLowGravity)
		{
			// Disabling after a ramp-down triggers OnDisable, which does the full reset.
			base.enabled = false;
		}
		_changeGravityRoutine = null;
	}

	private void OnDisable()
	{
		// The collider is still on only while the zone is live. The teardown below turns it off,
		// so a repeat call won't replay the sound.
		if (base.collider.enabled)
		{
			GameSounds.PostEvent(GameSound.SFX_OW_MoonLowGravOff, _soundOffLocation);
		}
		base.enabled = false;
		base.collider.enabled = false;
		_lowGravity = false;
		_gravityOnFactor = 0f;
		_lowGravVFX.gameObject.SetActive(false);
		// The GameEvents singleton may already be gone during teardown, so removal is guarded.
		if (Singleton<GameEvents>.DoesExist())
		{
			GameEvents.RemoveListener<GameEventActorDestroyed>(OnActorDestroyed);
			GameEvents.RemoveListener<GameEventPlayerKilled>(OnPlayerKilled);
			GameEvents.RemoveListener<GameEventPlayerDestroyed>(OnPlayerDestroyed);
		}
		for (int i = 0; i < _containedPlayers.Count; i++)
		{
			// Players destroyed meanwhile test false and are skipped.
			if ((bool)_containedPlayers[i])
			{
				_containedPlayers[i].GetPhysics().gravityModLens.RemoveRequestsWithContext(this);
			}
		}
		_containedPlayers.Clear();
		_containedRBs.Clear();
	}
}
