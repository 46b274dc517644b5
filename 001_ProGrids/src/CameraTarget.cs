using UnityEngine;

[System.Serializable]
public class CameraTarget
{
    public Transform target;
    public bool relative;   // are position affected by the target's rotation
    public Vector3 offset = Vector3.zero;
    [Range(0.01f, 1)] public float relativeWeight = 0.01f; // at which weight is cameraPosition calculated (helps when there is more than one target)

    public CameraTarget(Transform inTarget, float inRelativeWeight, Vector3 inOffset, bool inRelative = false)
    {
        target = inTarget;
        relativeWeight = inRelativeWeight;
        offset = inOffset;
        relative = inRelative;
    }

    /// <summary>
    /// Override comparison between CameraTarget and null, since that is what is usually happening.
    /// The target position don't have to exist, the class can have a target, offset to average camera position.
    /// </summary>
    public static implicit operator bool(CameraTarget cameraTarget)
    {
        // Only checks this reference, not whether target is set, so a true result can still throw
        // in the position methods.
        return cameraTarget != null;
    }

    public Vector3 GetOffsetPos()
    {
        // Calculate with relative offset or not
        if (relative)
        {
            // Offset is rotated into the target's frame, so it turns with the target.
            return target.position + target.rotation * offset;
        }
        else
        {
            return target.position + offset;
        }
    }

    public Vector3 GetWeightedOffsetPos()
    {
        // Calculate with relative offset or not and also with weight
        if (relative)
        {
            // With weight 0.5 and position (4,0,0), gives (2,0,0); summed over targets this
            // averages only if weights total 1.
            return (target.position + target.rotation * offset) * relativeWeight;
        }
        else
        {
            return (target.position + offset) * relativeWeight;
        }
    }
}
