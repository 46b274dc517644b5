using System.Collections;
using UnityEngine;

public class GameStateAdventureTutorial : GameStateOverworld
{
	float _maxTalkDist = 2.5f;

	public override GameStateType GetAssociatedGameStateType ()
	{
		return GameStateType.AdventureTutorial;
	}

	public override IEnumerator OnEnterStateRoutine()
	{
		// Progress is wiped on entry, so every tutorial run starts with HasFinishedTutorial false.
		AdventureManager.Progress.Clear();
		AdventureManager.Progress.Set("HasFinishedTutorial", false);
		yield return StartCoroutine(base.OnEnterStateRoutine());

		var tutorialPayload = Object.FindObjectOfType<AdventureTutorialPayload>();

		// Only the gym trigger stays active, so the gym is the one level the player can go to from
		// here.
		for (var i = 0; i < _goToLevelTriggers.Length; i++)
		{
			var trigger = _goToLevelTriggers[i];
			trigger.gameObject.SetActive(trigger.GetGameState() == GameStateType.GymTutorial);
		}

		// Don't die, let us sticky around between scenes (just in case)
		_rootGameStateType = GameStateType.AdventureTutorial;

		// Turn players toward the camera and lock them
		foreach (var player in PlayerManager.GetSpawnedPlayers())
		{
			var targetLookAt = Singleton<CameraManager>.instance.transform.position;
			// The look target is flattened to the player's own height, so players turn only around
			// the vertical axis.
			targetLookAt.y = player.GetPhysics().transform.position.y;
			player.GetPhysics().transform.LookAt(targetLookAt);
			player.GetInput().bottomControlLens.AddRequest(new LensHandle<bool>(this, false));
		}
		
		// Spawn a NPC at the right location (the Adventure Start)
		var adventureStartTag = AdventureManager.GetLocationTag(QuestLocation.AdventureTutorial);
		var scoutNPC = PlayerManager.SpawnNPC(
			new PlayerInfo(CharacterType.Scout, SkinType.Scout),
			adventureStartTag.GetSubLocationTag(QuestSubLocation.Random).transform
		);
		// Talking to the scout is disabled, so only the scripted dialogue plays.
		scoutNPC.GetPayload().GetChatTrigger().enabledLens.AddRequest(new LensHandle<bool>(this, false));

		// Move him to the lead player at pickup range
		yield return scoutNPC.GoToTarget(PlayerManager.GetLeadPlayer().transform, _maxTalkDist);
		
		yield return GetDialoguePanel().ReadDialogue(tutorialPayload.GetWelcomeDialogue(), FacingMode.FacePlayer);
		
		// Setup quest
		new QuestTask(
			this,
			LocUtils.Translate("Visit the Gym!"),
			SkinType.None,
			new ProgressCondition("AdventureVisitGym", CompareType.Equal, true)
		);
		
		// Double-back on player
		scoutNPC.GoToLocation(QuestLocation.HubGym, QuestSubLocation.Random);
		
		// Make sure he gets down there before unlocking players
		yield return new WaitForSeconds(1.7f);
		
		// Enable player inputs for hub activity! 
		foreach(var player in PlayerManager.GetSpawnedPlayers())    
		{
			// Removes only this state's input lock; locks from other contexts remain.
			player.GetInput().bottomControlLens.RemoveRequestsWithContext(this);
		}
	}
}
