/*
 * A physics pickup that registers with the garbage manager when enabled and deregisters when its
 * registration is cleared. It also exposes a spawn weight for random prefab picks and checks
 * whether it rests on ground.
 */
using UnityEngine;

public class Garbage : Actor
{
	[HideInInspector] public bool used;
	[SerializeField] private LayerMask _groundCheckLayer;
	[SerializeField] private float _groundCheckDist = 0.7f;
	[SerializeField] private float _spawnWeight = 1f;
	/// <summary>
	/// Shared by every instance, so the non-allocating raycast reuses one buffer; only the hit
	/// count is read.
	/// </summary>
	private static RaycastHit[] _groundCheckHits = new RaycastHit[10];
	private Collider[] _colliders;

	public float GetSpawnWeight() { return _spawnWeight; }
	protected override void Awake()
	{
		base.Awake();
		_colliders = GetComponentsInChildren<Collider>();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		used = false;
		rigidbody.isKinematic = false;

		if (Singleton<GarbageManager>.DoesExist())
		{
			GarbageManager.RegisterGarbage(this);
		}
	}

	public void SetCollidersEnabled(bool setEnabled)
	{
		for (var i = 0; i < _colliders.Length; i++)
		{
			_colliders[i].enabled = setEnabled;
		}
	}

	public bool IsGrounded()
	{
		// Its own colliders are switched off so the downward ray cannot hit this object, then
		// switched back on before returning.
		SetCollidersEnabled(false);
		var hitCount = Physics.RaycastNonAlloc(transform.position, Vector3.down, _groundCheckHits, _groundCheckDist, _groundCheckLayer, QueryTriggerInteraction.Ignore);
		SetCollidersEnabled(true);
		return hitCount > 0;
	}

	protected override void ClearRegistration()
	{
		base.ClearRegistration();

		if (Singleton<GarbageManager>.DoesExist())
		{
			GarbageManager.DeregisterGarbage(this);
		}
	}
}
