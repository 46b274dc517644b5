/*
 * Base for water components that can enable or disable every other such component in the scene.
 * The search for them runs once and its result is cached.
 */
using LinqTools;
using UnityEngine;

public class WadeWaterBase : EvreNix {

    private WadeWaterBase[] _otherWaters;

    protected WadeWaterBase[] otherWaters {
        get {
            if (_otherWaters == null) {
                _otherWaters = FindObjectsOfType<WadeWaterBase>().Where((w => w != this)).ToArray();
            }

            return _otherWaters;
        }
    }

    protected void SetOtherWatersActive(bool setActive) {
        // Outside play mode the cache is dropped, so the search runs again.
        if (Application.isPlaying == false) _otherWaters = null;

        foreach (WadeWaterBase water in otherWaters) {
            water.enabled = setActive;
        }
    }

}
