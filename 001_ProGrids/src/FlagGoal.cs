/*
 * Scores a capture when a player carrying another team's flag enters this goal's trigger. Each
 * frame it also scales the goal's camera weight by the distance to the closest active flag of
 * another team. The spawner, found once on the parent, supplies the renderer that shows the team
 * color.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.Rendering;

public class FlagGoal : Goal {
    private bool _hasFlagSpawner;
    private FlagSpawner _flagSpawner;

    public FlagSpawner GetFlagSpawner() {
        if (!_hasFlagSpawner) {
            // Looked up on the parent; once it is found, the bool cache stops the GetComponent
            // call from repeating.
            _flagSpawner = transform.parent.GetComponent<FlagSpawner>();
            _hasFlagSpawner = _flagSpawner;
        }
        return _flagSpawner;
    }

    public override void SetTeamID(TeamID inTeamID) {
        _teamID = inTeamID;
        if (Application.isPlaying) {
            GetFlagSpawner().renderer.material.SetColor("_Color", Tweakables.Common.GetTeamColor(_teamID));
        }
    }

    private void Update() {

        // Despite the name, this tracks the closest active flag of another team, and stays at
        // infinity when none is active.
        float sqrDistToClosestTeammate = Mathf.Infinity;
        List<Actor> activeObjectives = GameManager.GetActiveObjectivesList();
        for (int i = 0; i < activeObjectives.Count; i++) {
            Flag flag = activeObjectives[i] as Flag;
            if (flag && flag.GetTeamID() != _teamID) {
                float sqrDist = (flag.transform.position - transform.position).sqrMagnitude;
                if (sqrDist < sqrDistToClosestTeammate) {
                    sqrDistToClosestTeammate = sqrDist;
                }
            }
        }

        // The curve gets the real distance, since the square root is taken only once, after the
        // loop.
        float mod = Tweakables.GameModes.flagAttentionCurve.Evaluate(Mathf.Sqrt(sqrDistToClosestTeammate));
        _camTarget.relativeWeight = _camWeight * mod * Tweakables.GameModes.flagAttentionScale;
    }

    private void OnTriggerEnter(Collider collider) {
        if (collider.attachedRigidbody) {
            Player player = PlayerManager.GetRigidbodyOwner(collider.attachedRigidbody);
            if (player != null && player.HasCarryingFlag()) {
                Flag flag = player.GetCarriedFlag();
                if (flag.GetTeamID() != _teamID) {
                    // The goal's team scores whoever carries the flag in; only the capture stat is
                    // limited to a carrier of this team.
                    GameManager.GetTeam(_teamID).ChangeScore(_scoreValue);
                    GameSounds.PostEvent(GameSound.SFX_Mode_CTFScore, this.gameObject);
                    if (flag.HasCarrier() && flag.GetCarryingPlayer().GetInfo().teamID == _teamID) {
                        flag.GetCarryingPlayer().GetInfo().UpdateStat(GameStats.FlagsCaptured, 1f);
                    }
                    StartCoroutine(CelebrateRoutine(flag.transform.position, 2));
                    Tweakables.VFX.genericExplosion.Spawn(ObjectPool.instance.transform, flag.transform.position);
                    flag.Kill(true);
                }
            }
        }
    }
}
