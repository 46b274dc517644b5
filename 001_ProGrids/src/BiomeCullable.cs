/*
 * Hides or shows one object on behalf of a culling group, either by toggling the whole GameObject
 * or by switching its rigidbody's kinematic flag, its collider and its layer. The component
 * destroys itself (not its GameObject) outside the overworld state, on its first show if
 * configured, or on a hit once setup is done; OnDestroy then raises OnDestroyedCallback so the
 * owning group drops it.
 */
using System;
using UnityEngine;

public class BiomeCullable : EvreNix
{
	[SerializeField]
	private bool _toggleActive	= false;
	[SerializeField]
	private bool _toggleKinematic = true;
	[SerializeField]
	private bool _toggleCollider = false;
	[SerializeField]
	private bool _toggleLayer = false;
	/// <summary>
	/// Set in Awake from the starting layer; a shown object returns to it.
	/// </summary>
	private int _initLayer = -1;
	private int _ignoreAllLayer = -1;
	[SerializeField]
	private bool _destroyOnFirstShown = false;
	[SerializeField]
	private bool _destroyOnHit = true;
	[SerializeField]
	private Hittable _hittable = null;
	private bool _finishedFirstSetup = false;

	/// <summary>
	/// Starts as an empty delegate, so Invoke in OnDestroy never finds it null.
	/// </summary>
	public Action<BiomeCullable> OnDestroyedCallback = (BiomeCullable) => { };

	private void Awake()
	{
		_initLayer = gameObject.layer;
		_ignoreAllLayer = LayerMask.NameToLayer("IgnoreAll");

		if (Singleton<GameManager>.DoesExist() && GameManager.GSM.GetActiveState() is GameStateOverworld == false)
		{
			Destroy(this);
		}
	}

	private void OnEnable()
	{
		if (_hittable)
		{
			_hittable.HitCallback += OnHit;
		}
	}

	private void OnDisable()
	{
		if (_hittable)
		{
			_hittable.HitCallback -= OnHit;
		}
	}

	private void OnHit(Hittable hittable, Vector3 hitVec)
	{
		if (_finishedFirstSetup && _destroyOnHit)
		{
			Destroy(this);
		}
	}

	public virtual void SetShown(bool setShown)
	{
		if (_toggleActive)
		{
			gameObject.SetActive(setShown);
		}
		else
		{
			if (_toggleKinematic)
			{
				rigidbody.isKinematic = !setShown;
			}
			if (_toggleCollider)
			{
				collider.enabled = setShown;
			}
			if (_toggleLayer)
			{
				gameObject.layer = setShown == true ? _initLayer : _ignoreAllLayer;
			}
		}

		if (_destroyOnFirstShown && setShown == true)
		{
			Destroy(this);
		}

		_finishedFirstSetup = true;
	}

	private void OnDestroy()
	{
		OnDestroyedCallback.Invoke(this);
	}
}
