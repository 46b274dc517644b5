/*
 * AI input that walks to the assigned crab, dashes once when within 1 unit on the ground plane,
 * and afterwards idles with a zero stick whenever no dash runs.
 */
using UnityEngine;

public class PlayerCrabKickAI : PlayerAIInput
{
    public Crab crab;
    bool _hasKicked = false;
    float _kickDistance = 1f;
    protected override void Update()
    {
        base.Update();
        if (crab)
        {
            if(_dashRoutine == null && _hasKicked)
            {
                leftStickVec = Vector2.zero;
                return;
            }

            MoveToTarget(crab.transform.position);
            float distance = WadeUtils.SetY(crab.transform.position - transform.position,0).magnitude;
            if (distance < _kickDistance && _dashRoutine == null)
            {
                _hasKicked = true;
                // Needs a TrailerCrabShot singleton in the scene; its OnKick turns the crab
                // manager and the other AI back on.
                Singleton<TrailerCrabShot>.instance.OnKick();
                leftStickVec = WadeUtils.SetY(transform.forward, transform.forward.z);
                _dashRoutine = StartCoroutine(DashRoutine());
            }
        }
    }
}
