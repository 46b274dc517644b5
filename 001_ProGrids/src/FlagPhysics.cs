/*
 * Physics for a flag actor: body hits are ignored, an inactive object counts as null, and the flag
 * cannot be moved while someone carries it.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;

public class FlagPhysics : ActorPhysics {
    private bool _hasFlag;
    private Flag _flag;

    public bool HasFlag() {
        return _hasFlag;
    }

    public Flag GetFlag() {
        if (!_hasFlag) {
            _flag = GetComponent<Flag>();
            _hasFlag = _flag;
        }

        return _flag;
    }

    public override void ReactToBodyHit(PlayerPhysics inPlayerPhysics, int inHitForce, Vector3 inHitDirection, float inScaleMod = 1F) {

    }

    public override bool IsNull() {
        // Inactive objects, such as pooled ones, are reported as null as well.
        return this == null || !gameObject.activeInHierarchy;
    }

    public override bool CanBeMoved() {
        return base.CanBeMoved() && GetFlag() && !GetFlag().HasCarrier();
    }
}
