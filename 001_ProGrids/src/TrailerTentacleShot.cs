/*
 * Hides the screen UI and, after 0.2 s, points the tentacle zone's focus at the first human player
 * if one exists.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TrailerTentacleShot : EvreNix 
{
    Player _player;
    [SerializeField]
    SimpleCameraZone _tentacleZone;
    [SerializeField]
    SimpleCameraZone _coinZone;

	IEnumerator Start()
	{
        UIManager.GetScreenUICanvas().gameObject.SetActive(false);
        yield return new WaitForSeconds(0.2f);
		_player = PlayerManager.GetSpawnedPlayers().Where(p => p.GetInfo().IsHuman()).FirstOrDefault();
		if (_player)
		{
            _tentacleZone.GetSettings().overrideFocusPos.canUse = true;
			_tentacleZone.overrideTarget = _player.transform;
		}
	}

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Alpha2))
        {
            // Each zone's active state flips on its own, so key 2 swaps the zones only when
            // exactly one of them starts active.
            _tentacleZone.gameObject.SetActive(!_tentacleZone.gameObject.activeInHierarchy);
            _coinZone.gameObject.SetActive(!_coinZone.gameObject.activeInHierarchy);
        }
    }
}
