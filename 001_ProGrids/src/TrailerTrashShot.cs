/*
 * Opens on one trash bot eating _garbage, with garbage respawn and AI off and the other bots
 * hidden; when that bot is destroyed, respawn resumes and, 0.2 s later, the game zone and AI take
 * over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TrailerTrashShot : EvreNix 
{
    [SerializeField]
    SimpleCameraZone _botZone;
    [SerializeField]
    SimpleCameraZone _gameZone;
	[SerializeField]
	TrashBot _bot;
	[SerializeField]
	TrashBot[] _otherBots;
	[SerializeField]
	Garbage _garbage;

	IEnumerator Start()
	{
		_gameZone.gameObject.SetActive(false);
		_botZone.gameObject.SetActive(true);
		GarbageManager.instance.respawn = false;

		for (int i = 0; i < _otherBots.Length; i++)
		{
			_otherBots[i].gameObject.SetActive(false);
		}
		_bot.gameObject.SetActive(false);
		yield return new WaitForSeconds(0.1f);
		_bot.gameObject.SetActive(true);
		_bot.GetBotPhysics().ChangeState(PhysicsStateType.TrashBotEatGarbage, new TrashBotEatGarbageParams(_garbage));
        PlayerManager.SetAIActive(false);
	}

	void FixedUpdate()
	{
		if (!_bot)
		{
			StartCoroutine(StartMatchRoutine());
			// Disabling this component stops further FixedUpdate checks but not the coroutine just
			// started, which keeps running while the GameObject stays active.
			enabled = false;
		}
	}

	IEnumerator StartMatchRoutine()
	{
		GarbageManager.instance.respawn = true;
		_botZone.overrideTarget = null;
		yield return new WaitForSeconds(0.2f);

		_gameZone.gameObject.SetActive(true);
		_botZone.gameObject.SetActive(false);
        PlayerManager.SetAIActive(true);
	}
}
