/*
 * Carries rigidbodies that rest in its trigger along with its own motion. OnTriggerEnter admits a
 * rigidbody once its IMovable and one of the accepted component types are found, caching the
 * lookup by instance ID, and OnTriggerExit drops it again. Each physics step, FixedUpdate moves
 * every carried movable by the platform's displacement since the last step plus the offset caused
 * by its rotation. It then records the current pose for the next step, and subclasses share the
 * carried list, the last pose and the helpers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CarryPlatform : EvreNix
{
    [SerializeField]
    private string[] _acceptedTypes;

    protected List<IMovable> _carriedMovables = new List<IMovable>();

    [SerializeField]
    private Collider[] _ignoreColliders = new Collider[0];

    protected Vector3 _lastPosition = Vector3.zero;

    protected Quaternion _lastRotation = Quaternion.identity;

    /// <summary>
    /// Caches the lookup per rigidbody instance ID, including null for rejected ones, so each
    /// rigidbody is examined only on its first entry.
    /// </summary>
    private Dictionary<int, IMovable> _idToMovableMap = new Dictionary<int, IMovable>();

    public List<IMovable> carriedMovables
    {
        get
        {
            return _carriedMovables;
        }
    }

    /// <summary>
    /// Displacement since the last recorded position, measured per physics step rather than per
    /// second.
    /// </summary>
    protected Vector3 linearVelocity
    {
        get
        {
            return transform.position - _lastPosition;
        }
    }

    /// <summary>
    /// Rotates the target's offset from the platform by the rotation made since the last step, and
    /// returns how far that moves the target. Example: a 90 degree turn about Y with the target one
    /// unit along +X gives (0, 0, -1) minus (1, 0, 0), an offset of (-1, 0, -1).
    /// </summary>
    protected Vector3 GetRotationOffset(Transform target)
    {
        Quaternion rotation = transform.rotation * Quaternion.Inverse(_lastRotation);
        Vector3 vector = target.position - transform.position;
        Vector3 vector2 = rotation * vector;
        vector2 -= vector;
        return vector2;
    }

    /// <summary>
    /// Makes the listed colliders ignore collisions with each other.
    /// </summary>
    private void Awake()
    {
        for (int i = 0; i < _ignoreColliders.Length; i++)
        {
            for (int j = 1; j < _ignoreColliders.Length; j++)
            {
                if (i != j)
                {
                    Physics.IgnoreCollision(_ignoreColliders[i], _ignoreColliders[j]);
                }
            }
        }
    }

    private void FixedUpdate()
    {
        for (int i = 0; i < _carriedMovables.Count; i++)
        {
            if (!_carriedMovables[i].IsNull())
            {
                if (_carriedMovables[i].CanBeMoved())
                {
                    Vector3 rotationOffset = GetRotationOffset(_carriedMovables[i].GetTransform());
                    _carriedMovables[i].Move(linearVelocity + rotationOffset);
                }
            }
            else
            {
                // Decrementing i keeps the loop from skipping the entry that shifts into this
                // slot.
                _carriedMovables.RemoveAt(i--);
            }
        }
        // This must run after moving, so that the next step's velocity and rotation offset are
        // measured from this pose.
        _lastPosition = transform.position;
        _lastRotation = transform.rotation;
    }

    private void OnTriggerEnter(Collider collider)
    {
        Rigidbody attachedRigidbody = collider.attachedRigidbody;
        if ((bool)attachedRigidbody)
        {
            int instanceID = attachedRigidbody.GetInstanceID();
            IMovable value = null;
            if (!_idToMovableMap.TryGetValue(instanceID, out value))
            {
                value = attachedRigidbody.GetInterface<IMovable>();
                if (value != null)
                {
                    bool flag = false;
                    for (int i = 0; i < _acceptedTypes.Length; i++)
                    {
                        if ((bool)attachedRigidbody.GetComponent(_acceptedTypes[i]))
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (!flag)
                    {
                        value = null;
                    }
                }
                _idToMovableMap.Add(instanceID, value);
            }
            // The Contains check stops the same movable from being added twice when several of its
            // colliders enter.
            if (value != null && !_carriedMovables.Contains(value))
            {
                _carriedMovables.Add(value);
            }
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        Rigidbody attachedRigidbody = collider.attachedRigidbody;
        if ((bool)attachedRigidbody)
        {
            int instanceID = attachedRigidbody.GetInstanceID();
            IMovable value = null;
            // Only rigidbodies seen by OnTriggerEnter are in the map, so others leave nothing to
            // remove.
            _idToMovableMap.TryGetValue(instanceID, out value);
            if (value != null)
            {
                _carriedMovables.Remove(value);
            }
        }
    }
}
