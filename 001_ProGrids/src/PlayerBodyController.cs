using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the segments of a player's sausage body: their rigidbodies, which the player physics moves
/// along with the butt, their colliders, and whether any of their renderers is on screen. It can
/// also turn the head toward a look target.
/// </summary>
public class PlayerBodyController : EvreNix
{
	/// <summary>
	/// True while any body renderer reports being visible to a camera; false with no reports.
	/// </summary>
	public LensManager<bool> visibilityLens = new LensManager<bool>(requests => LensUtils.AnyTrue(requests, false));

	/// <summary>
	/// When set, the head turns toward this transform every frame.
	/// </summary>
	public Transform lookTarget;

	[SerializeField]
	private float _lookSpeed = 5f;

	private List<Rigidbody> _bodyRBs = new List<Rigidbody>();
	private Collider[] _colliders = new Collider[0];
	private Collider[] _neckColliders = new Collider[0];
	private VisibilityListener[] _visibilityListeners = new VisibilityListener[0];
	private Dictionary<int, LensHandle<bool>> _visibilityHandles = new Dictionary<int, LensHandle<bool>>();
	private List<System.Action<bool>> _visibilityCallbacks = new List<System.Action<bool>>();
	private bool _hasHead;
	private Transform _head;

	/// <summary>
	/// Rigidbodies of every body segment, head included, inactive ones too.
	/// </summary>
	public List<Rigidbody> GetBodyRBs()
	{
		return _bodyRBs;
	}

	/// <summary>
	/// Every collider of the body, head included.
	/// </summary>
	public Collider[] GetColliders()
	{
		return _colliders;
	}

	/// <summary>
	/// Colliders of the segments between the butt and the head.
	/// </summary>
	public Collider[] GetNeckColliders()
	{
		return _neckColliders;
	}

	/// <summary>
	/// The caches are rebuilt on every enable, so toggling the component picks up segments that
	/// were added, removed or moved while it was off.
	/// </summary>
	private void OnEnable()
	{
		RefreshCache();

		_visibilityCallbacks.Clear();
		for (int i = 0; i < _visibilityListeners.Length; i++)
		{
			VisibilityListener listener = _visibilityListeners[i];
			System.Action<bool> callback = visible => OnChangeVisibility(listener, visible);
			listener.ChangeVisibilityCallback += callback;
			_visibilityCallbacks.Add(callback);
		}
	}

	/// <summary>
	/// Unsubscribes from the listeners found at enable, so a re-enable does not subscribe twice.
	/// </summary>
	private void OnDisable()
	{
		for (int i = 0; i < _visibilityListeners.Length && i < _visibilityCallbacks.Count; i++)
		{
			if (_visibilityListeners[i])
			{
				_visibilityListeners[i].ChangeVisibilityCallback -= _visibilityCallbacks[i];
			}
		}
		_visibilityCallbacks.Clear();
	}

	private void RefreshCache()
	{
		_bodyRBs.Clear();
		List<Collider> neckColliders = new List<Collider>();
		PlayerBodyPiece[] pieces = GetComponentsInChildren<PlayerBodyPiece>(true);
		for (int i = 0; i < pieces.Length; i++)
		{
			if (pieces[i].rigidbody && !_bodyRBs.Contains(pieces[i].rigidbody))
			{
				_bodyRBs.Add(pieces[i].rigidbody);
			}

			// Everything that is not the head counts as neck.
			if (!(pieces[i] is PlayerSausage))
			{
				neckColliders.AddRange(pieces[i].GetComponentsInChildren<Collider>(true));
			}
		}

		_colliders = GetComponentsInChildren<Collider>(true);
		_neckColliders = neckColliders.ToArray();
		_visibilityListeners = GetComponentsInChildren<VisibilityListener>(true);

		BoneLocationTag headTag = transform.GetBoneTagInChildren(BoneLocation.Head);
		_head = headTag ? headTag.transform : null;
		_hasHead = _head;
	}

	private void OnChangeVisibility(VisibilityListener listener, bool visible)
	{
		int id = listener.GetInstanceID();
		LensHandle<bool> handle;
		if (!_visibilityHandles.TryGetValue(id, out handle))
		{
			handle = new LensHandle<bool>(listener, visible);
			_visibilityHandles.Add(id, handle);
		}

		// Each renderer holds one request, so the lens is true while any of them is seen.
		visibilityLens.RemoveRequestsWithContext(listener);
		handle.value = visible;
		visibilityLens.AddRequest(handle);
	}

	private void LateUpdate()
	{
		if (!lookTarget || !_hasHead)
		{
			return;
		}

		Vector3 toTarget = lookTarget.position - _head.position;
		if (toTarget.sqrMagnitude > WadeUtils.EPSILON)
		{
			Quaternion targetRotation = Quaternion.LookRotation(toTarget.normalized, Vector3.up);
			_head.rotation = Quaternion.Slerp(_head.rotation, targetRotation, Time.deltaTime * _lookSpeed);
		}
	}
}
