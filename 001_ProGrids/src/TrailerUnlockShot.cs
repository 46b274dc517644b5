/*
 * Turns AI off, waits 6.1 s over two waits, then hides the game-mode and countdown panels and
 * shows the unlock-reward panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrailerUnlockShot : EvreNix 
{
    IEnumerator Start()
    {
        PlayerManager.SetAIActive(false);
        yield return new WaitForSeconds(0.1f);
        
        yield return new WaitForSeconds(6f);
        UIManager.GetPanel<PanelGameMode>().gameObject.SetActive(false);
        UIManager.GetPanel<PanelCountdown>().gameObject.SetActive(false);
        UIManager.GetPanel<PanelUnlockReward>().gameObject.SetActive(true);
    }
}
