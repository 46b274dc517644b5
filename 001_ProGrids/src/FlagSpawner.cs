/*
 * Spawns flags tinted with the team of the FlagGoal among its children, and tracks the spawned
 * flag until it is picked up.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;

public class FlagSpawner : ActorSpawner {
    private bool _hasFlagGoal;
    private FlagGoal _flagGoal;
    private Flag _heldFlag;

    private FlagGoal GetFlagGoal() {
        if (!_hasFlagGoal) {
            _flagGoal = GetComponentInChildren<FlagGoal>();
            _hasFlagGoal = _flagGoal;
        }

        return _flagGoal;
    }

    public Flag GetHeldFlag() {
        return _heldFlag;
    }

    public override Actor SpawnActor() {
        _heldFlag = base.SpawnActor() as Flag;
        _heldFlag.SetTeamID(GetFlagGoal().GetTeamID());
        // After a pickup GetHeldFlag returns null, so a dropped flag lying elsewhere is not
        // reported as held.
        _heldFlag.PickedUpCallback += () => _heldFlag = null;
        return _heldFlag;
    }
}
