/*
 * Carries objects only on its upper side. Each physics step it moves a carried movable by the
 * platform's displacement plus its rotation offset, but only when the movable lies in the
 * direction of _platformUpDir from the platform's origin. Null entries are dropped and the pose is
 * stored as in the base class.
 */
using LinqTools;
using UnityEngine;

public class CarryAbovePlatform : CarryPlatform
{
    [SerializeField]
    private Vector3 _platformUpDir = Vector3.zero;

    private BoxCollider _trigger;

    /// <summary>
    /// Finds and caches the first trigger BoxCollider on this object, which is used only to place
    /// the gizmo.
    /// </summary>
    private BoxCollider boxTrigger
    {
        get
        {
            if (!_trigger)
            {
                _trigger = gameObject.GetComponents<BoxCollider>().FirstOrDefault((BoxCollider c) => c.isTrigger);
            }
            return _trigger;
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
                    Transform carriedTransform = _carriedMovables[i].GetTransform();
                    // A positive dot product means the object sits within 90 degrees of the side
                    // the up direction points to.
                    if (Vector3.Dot((carriedTransform.position - transform.position).normalized, transform.TransformDirection(_platformUpDir).normalized) > 0f)
                    {
                        Vector3 rotationOffset = GetRotationOffset(carriedTransform);
                        _carriedMovables[i].Move(linearVelocity + rotationOffset);
                    }
                }
            }
            else
            {
                _carriedMovables.RemoveAt(i--);
            }
        }
        _lastPosition = transform.position;
        _lastRotation = transform.rotation;
    }

    private void OnDrawGizmosSelected()
    {
        if ((bool)boxTrigger)
        {
            Gizmos.color = Color.green;
            Vector3 from = transform.TransformPoint(boxTrigger.center);
            Gizmos.DrawLine(from, from + transform.TransformDirection(_platformUpDir));
        }
    }
}
