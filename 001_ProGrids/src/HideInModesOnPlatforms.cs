/*
 * At start, deactivates this game object when any listed game state is active and the current
 * platform is in the hide list.
 */
using System.Collections.Generic;
using UnityEngine;

public class HideInModesOnPlatforms : EvreNix {

    [SerializeField] private GameStateType[] _hideModes;
    [SerializeField] private List<PlatformID> _hidePlatforms;

    private void Start() {
        var platform = PlatformServices.CurrentPlatform.GetPlatformID();

        if (GameManager.GSM.AnyStateActive( _hideModes ) && _hidePlatforms.Contains( platform )) {
            gameObject.SetActive( false );
        }

    }

}
