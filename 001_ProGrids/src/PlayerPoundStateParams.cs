/*
 * Carries the fall-speed multiplier that PlayerPoundState.Enter reads; it defaults to 1.
 */
using UnityEngine;

public class PlayerPoundStateParams : PhysicsStateParams
{
    public          float poundSpeedMod = 1;

    public PlayerPoundStateParams(float inPoundSpeedMod)
        : base()
    {
        poundSpeedMod = inPoundSpeedMod;
    }
}
