/*
 * Runs the adventure-mode ending as one coroutine chain. It saves, loads the finale scene, has
 * Dirk welcome everyone, holds one podium ceremony per award type, plays a tie-breaker match, then
 * clears the adventure save and hands off to the credits state. Each ceremony places the player
 * from saved stats and records its two NPC finalists in _npcAwardsMap, which TieBreakerRoutine
 * reads to choose the opponent. The match is played by popping this state and pushing a game-mode
 * state whose params point back here and share _matchResults. Once this state is active again, the
 * finale scene is reloaded and the winner is read from those results. Camera control stays
 * disabled through a lens request tagged with this state while shots are copied or tweened from
 * the payload's cameras.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fabric;
using LinqTools;
using UnityEngine;

public class GameStateAdventureFinale : SSCGameState
{
	/// <summary>
	/// Found in the loaded scene; it supplies cameras, poses, dialogue, awards and timings. It is
	/// looked up again after the tie-breaker reloads the scene.
	/// </summary>
	AdventureFinalePayload _finalePayload;
	/// <summary>
	/// The speaker camera last copied, kept so GiveAwardRoutine can pick a different one for its
	/// opening shot.
	/// </summary>
	Camera _speakerCam;
	/// <summary>
	/// Built only when not already set, so later entries reuse the same info.
	/// </summary>
	PlayerInfo _dirkInfo;
	PlayerNPCInput _dirkNPC;
	/// <summary>
	/// The same instance is handed to the tie-breaker match through its params and read afterwards
	/// to decide who won.
	/// </summary>
	MatchResults _matchResults = new MatchResults();
	/// <summary>
	/// Counts how many award podiums each NPC character stood on; TieBreakerRoutine picks the
	/// opponent from it.
	/// </summary>
	Dictionary<CharacterType, int> _npcAwardsMap = new Dictionary<CharacterType, int>();

	public override GameStateType GetAssociatedGameStateType ()
	{
		return GameStateType.AdventureFinale;
	}

	public override void OnEnterState (GameStateParams gameStateParams = null)
	{
		// Reset first so podium counts from an earlier run cannot sway the tie-breaker pick.
		_npcAwardsMap.Clear();

		if (!_dirkInfo)
		{
			_dirkInfo = new PlayerInfo(CharacterType.Dirk);
		}

		var finaleParams = gameStateParams as AdventureFinaleParams;

		// Only a fresh entry clears quests and starts the finale; a return from the tie-breaker
		// starts nothing new, leaving the routine already running to go on from its wait in
		// PlayMatchRoutine.
		if (!finaleParams.fromTieBreaker)
		{
			AdventureManager.ClearQuests();
			AdventureManager.StartQuestRoutine(OnEnterStateRoutine());
		}
	}

	/// <summary>
	/// Rebuilds one team per TeamID except None, then restores players from the cache. It loads
	/// preset players only when the menu is skipped and no players exist.
	/// </summary>
	void SetupPlayers ()
	{
		GameManager.ClearTeams();

		foreach (var team in Enum.GetValues(typeof(TeamID)) as TeamID[])
		{
			if (team != TeamID.None)
			{
				GameManager.RegisterTeam(new Team(team));
			}
		}

		if (PlayerManager.HasPlayerCache())
		{
			PlayerManager.LoadCachedPlayerInfos();
		}
		else if (SausageSoccerPrefs.skipMenu && PlayerManager.GetPlayerInfos().Count == 0)
		{
			LoadPresetPlayerInfos();
		}
	}

	public override IEnumerator OnEnterStateRoutine ()
	{
		PlayerManager.ClearNPCAI();

		// The save panel opens before the disk write and stays up while the finale scene loads;
		// WelcomeAndAwardMedalsRoutine hides it.
		yield return GetLoadSavePanel().Open(PanelLoadSave.OpenMode.Save);
		PlatformServices.SaveToDisk();

		yield return GetLoadSavePanel().LoadScene(GameScenes.AdventureFinale);
		GameSounds.PostMusicEvent(GameSound.Music_Finale);

		yield return StartCoroutine(WelcomeAndAwardMedalsRoutine());
		
		yield return AdventureManager.StartQuestRoutine(TieBreakerRoutine());

		yield return GetLoadSavePanel().Open(PanelLoadSave.OpenMode.Save);
		// Dirk is destroyed here because GiveAwardRoutine's cleanup spares him, keeping him on
		// stage through every award and the tie-breaker.
		UnityEngine.Object.Destroy(_dirkNPC.GetPlayer().GetPhysics().gameObject);
		// Clears the adventure save, then writes to disk so the cleared state persists.
		AdventureManager.ClearSave();
		PlatformServices.SaveToDisk();

		// Player infos are cached before clearing, so a later SetupPlayers call can restore them
		// through LoadCachedPlayerInfos.
		PlayerManager.CachePlayerInfos();
		PlayerManager.ClearPlayerInfos();
		// Releases the camera lock this state requested, so the camera manager drives the camera
		// again.
		Singleton<CameraManager>.instance.enableLens.RemoveRequestsWithContext(this);

		// Popping first means the credits state replaces the finale rather than stacking on top of
		// it.
		GameManager.GSM.PopGameState();
		GameManager.GSM.PushGameState<GameStateCredits>();
	}

    IEnumerator WelcomeAndAwardMedalsRoutine ()
    {
	    _finalePayload = UnityEngine.Object.FindObjectOfType<AdventureFinalePayload>();

	    _finalePayload.OpenCurtain(false, true);

    	SetupPlayers();

		// Spawn Dirk on stage
		_dirkNPC = PlayerManager.SpawnNPC(_dirkInfo, _finalePayload.GetPlayerPose(FinalePlayerPose.SpeakerStand).transform);
		_dirkNPC.headSwingScaleLens.AddRequest(new LensHandle<float>(this, .3f));

		// Move camera to speaker camera
		Singleton<CameraManager>.instance.enableLens.AddRequest(new LensHandle<bool>(this, false));
		// Picks a random speaker camera and snaps to it; with camera control disabled just above,
		// the copied pose stays put.
		_speakerCam = _finalePayload.GetCamerasOfType(FinaleCameraType.Speaker).Random();
		CopyCameraPose(_speakerCam);

		// Wait for curtains to fully open
		yield return new WaitForSeconds(.8f);

		// Clear screen and read welcome dialogue
		yield return GetLoadSavePanel().Hide();
		yield return GetDialoguePanel().ReadDialogue(_finalePayload.GetDirkDialogue(FinaleDirkDialogue.Welcome), FacingMode.Stay);

		// Loop over all the awards and speak/give award
		var awardTypes = (AwardType[]) Enum.GetValues(typeof(AwardType));
		// One ceremony per AwardType value in enum order, each finishing before the next starts.
		for (var i = 0; i < awardTypes.Length; i++)
		{
			yield return StartCoroutine(GiveAwardRoutine(_finalePayload.GetAward(awardTypes[i])));
		}

		// Read pump up dialogue
		yield return GetDialoguePanel().ReadDialogue(_finalePayload.GetDirkDialogue(FinaleDirkDialogue.PumpUp), FacingMode.Stay);
		yield return new WaitForSeconds(.6f);
	}

	/// <summary>
	/// Stages one award. Dirk explains it and the camera tweens to the podium during a drum roll.
	/// The player and two NPCs are placed by rank, the winner is announced and coins are paid.
	/// Everyone but Dirk is then removed, and the camera returns to a speaker shot.
	/// </summary>
	IEnumerator GiveAwardRoutine (FinaleAward award)
	{
		// Make sure the new speaker camera is a different one
		var lastCam = _speakerCam;
		// Re-rolls until the pick differs from the previous speaker camera, so consecutive shots
		// change.
		while (_speakerCam == lastCam)
		{
			_speakerCam = _finalePayload.GetCamerasOfType(FinaleCameraType.Speaker).Random();
		}
		CopyCameraPose(_speakerCam);

		//Read the award explanation dialogue
		yield return GetDialoguePanel().ReadDialogue(award.GetExplanationDialogue(), FacingMode.Stay);
        GameSounds.PostEvent2D(GameSound.SFX_Misc_DrumRoll);

		// Choose a camera capable of seeing all the players and interpolate to it.
		var contestantCam = _finalePayload.GetCamerasOfType(FinaleCameraType.Contestant).Random();
		// Not awaited, so the tween runs alongside the drum-roll wait below.
		StartCoroutine(CopyCameraPoseRoutine(contestantCam, _finalePayload.GetCameraTweenTime()));

		// Play drum roll for a few seconds
		yield return new WaitForSeconds(_finalePayload.GetDrumRollTime());

		// Set up where the player will be and what medal they'll receive
		var playerPose = FinalePlayerPose.MedalFirstPlace;

		var gameSave = PlatformServices.GetGameSave();
		// Each branch maps a ratio or count to first, second or third place. Thresholds are
		// strict, so exactly 0.8 athleticism gives second place. An AwardType without a case keeps
		// first place.
		switch (award.GetAwardType())
		{
			case AwardType.Athleticism:
				// For example, a ratio of 0.9 gives first place, 0.6 gives second and 0.5 gives
				// third.
				var athleticismRatio = gameSave.GetAdventureStat(GameStats.MatchesWon) / gameSave.GetAdventureStat(GameStats.MatchesPlayed); 
				if (athleticismRatio > .8f)
				{
					playerPose = FinalePlayerPose.MedalFirstPlace;
				}
				else if (athleticismRatio > .5f)
				{
					playerPose = FinalePlayerPose.MedalSecondPlace;
				}
				else
				{
					playerPose = FinalePlayerPose.MedalThirdPlace;
				}
				break;
			case AwardType.Sportsmanship:
				var sportsmanshipRatio = AdventureManager.GetHelpRatio();
				// A help ratio of 0.45 falls between the thresholds and gives second place.
				if (sportsmanshipRatio > .5f)
				{
					playerPose = FinalePlayerPose.MedalFirstPlace;
				}
				else if (sportsmanshipRatio > .4f)
				{
					playerPose = FinalePlayerPose.MedalSecondPlace;
				}
				else
				{
					playerPose = FinalePlayerPose.MedalThirdPlace;
				}
				break;
			case AwardType.Curiosity:
				var curiosityRatio = AdventureManager.GetExploreProgress();
				// Exploration progress of exactly 0.7 is not above 0.7, so it earns second place.
				if (curiosityRatio > .7f)
				{
					playerPose = FinalePlayerPose.MedalFirstPlace;
				}
				else if (curiosityRatio > .5f)
				{
					playerPose = FinalePlayerPose.MedalSecondPlace;
				}
				else
				{
					playerPose = FinalePlayerPose.MedalThirdPlace;
				}
				break;
			case AwardType.Style:
				var nonHatsUnlocked = (int)gameSave.GetAdventureStat(GameStats.NonHatsUnlocked);
				var hatsUnlocked = (int)gameSave.GetAdventureStat(GameStats.HatsUnlocked);
				var progressRatio = (float)gameSave.GetProgressLevel() / gameSave.GetMaxProgressLevel();
				// Any one of the three measures is enough. For example, 9 hats alone gives first
				// place, while 5 hats with no other unlocks and progress 0.5 gives second.
				if (hatsUnlocked > 8 || nonHatsUnlocked > 5 || progressRatio > .9f)
				{
					playerPose = FinalePlayerPose.MedalFirstPlace;
				}
				else if (hatsUnlocked > 4 || nonHatsUnlocked > 3 || progressRatio > .7f)
				{
					playerPose = FinalePlayerPose.MedalSecondPlace;
				}
				else
				{
					playerPose = FinalePlayerPose.MedalThirdPlace;
				}
				break;
		}

		// Spawn the player
		var player =
			PlayerManager.SpawnPlayer(PlayerManager.GetPlayerInfos().First(),
				_finalePayload.GetPlayerPose(playerPose));

		// Sort NPCs based on whoever has the most interactions
		var mostInteractedCharacters =
			AdventureManager.GetNPCInteractions()
				.OrderByDescending(interactions => interactions.Value * _finalePayload.GetAwardWeight(interactions.Key, award.GetAwardType()))
				.Select(interactions => interactions.Key)
				.ToList();

		// Set up list of all characters to fallback on if there aren't enough opponents
		var allCharacters = ((CharacterType[]) Enum.GetValues(typeof(CharacterType))).Where(c => c != CharacterType.None).ToList();

		// Fallback on any characters
		while (mostInteractedCharacters.Count < 2)
		{
			var character = allCharacters.Random();
			allCharacters.Remove(character);
			mostInteractedCharacters.Add(character);
		}

		// Decide where the NPC should be posed based on player's pose
		var playerNotFirst = playerPose != FinalePlayerPose.MedalFirstPlace;
		// Worked cases: player first gives NPC A second and NPC B third; player second gives A
		// first and B third; player third gives A first and B second.
		var npcAPose = playerNotFirst ? FinalePlayerPose.MedalFirstPlace : FinalePlayerPose.MedalSecondPlace;

		var playerNotSecond = (playerPose != FinalePlayerPose.MedalSecondPlace);
		var npcBPose = FinalePlayerPose.MedalThirdPlace;
		if (playerNotFirst && playerNotSecond)
		{
			npcBPose = FinalePlayerPose.MedalSecondPlace;
		}

		// Spawn the NPCs
		var npcAInfo = new PlayerInfo(mostInteractedCharacters[0]);
		var npcBInfo = new PlayerInfo(mostInteractedCharacters[1]);
		var npcA = PlayerManager.SpawnNPC(npcAInfo, _finalePayload.GetPlayerPose(npcAPose)).GetPlayer();
		var npcB = PlayerManager.SpawnNPC(npcBInfo, _finalePayload.GetPlayerPose(npcBPose)).GetPlayer();

		// Set up a dictionary of rewards per character
		for (var i = 0; i < 2; i++)
		{
			// Counts podium appearances across awards for the tie-breaker; a character on two
			// podiums ends with 2.
			if (!_npcAwardsMap.ContainsKey(mostInteractedCharacters[i]))
			{
				_npcAwardsMap.Add(mostInteractedCharacters[i], 0);
			}
			_npcAwardsMap[mostInteractedCharacters[i]]++;
		}

		// Lock all the players
		var spawnedPlayers = PlayerManager.GetSpawnedPlayers();
		for (var i = 0; i < spawnedPlayers.Count; i++)
		{
			// Disables movement for every spawned player during the ceremony.
			spawnedPlayers[i].GetInput().bottomControlLens.AddRequest(new LensHandle<bool>(this, false));
		}

		// Play a willy-nilly fireworks routine
		StartCoroutine(PlayVFXRoutine(FinaleVFXPose.MedalStand, .5f, UnityEngine.Random.Range(3, 4)));

		// Open the curtain
		yield return _finalePayload.OpenCurtain(true);

		// Announce the player or the other NPC won
		if (playerNotFirst)
		{
			// NPC A holds first place whenever the player does not, so its translated name fills
			// {CHARACTER} in the other-win line. The replacement is removed right after, so later
			// dialogue is untouched.
			var term = string.Format("CharacterType/{0}", npcAInfo.character.ToString());
			GetDialoguePanel().RequestDynamicReplace(new LocDynamicReplace(
				"{CHARACTER}", LocUtils.Translate(term),
				this
			));

			yield return GetDialoguePanel().ReadDialogue(award.GetOtherWinDialogue(), FacingMode.Stay);
			GetDialoguePanel().RemoveDynamicReplacesWithContext(this);
		}
		else
		{
			yield return GetDialoguePanel().ReadDialogue(award.GetPlayerWinDialogue(), FacingMode.Stay);
		}

		// Give the player hat coins
		var numCoins = 0;
		// Pays 15, 10 or 5 coins for first, second or third place.
		if (playerPose == FinalePlayerPose.MedalFirstPlace)
		{
			numCoins = 15;
		}
		else if (playerPose == FinalePlayerPose.MedalSecondPlace)
		{
			numCoins = 10;
		}
		else
		{
			numCoins = 5;
		}

		var playerInfos = PlayerManager.GetPlayerInfos();
		for (int i = 0; i < playerInfos.Count; i++)
		{
			// The staged player receives the coins through the animated ChangeHatCoinsFast call
			// below. Other human players with save data get the same amount written directly.
			if (playerInfos[i] != player.GetInfo() && playerInfos[i].IsHuman() && playerInfos[i].saveData)
			{
				playerInfos[i].saveData.hatCoins += numCoins;
			}
		}
		yield return player.ChangeHatCoinsFast(numCoins);

		// Close the curtain
		yield return _finalePayload.OpenCurtain(false);

		// Destroy all spawned players
		spawnedPlayers = PlayerManager.GetSpawnedPlayers();
		// The index is stepped back after each removal so no entry is skipped while the list
		// shrinks.
		for (var i = 0; i < spawnedPlayers.Count; i++)
		{
			UnityEngine.Object.Destroy(spawnedPlayers[i].GetPhysics().gameObject);
			spawnedPlayers.RemoveAt(i--);
		}

		// Destroy all NPCs not named Dirk
		var npcs = PlayerManager.GetNPCs();
		for (var i = 0; i < npcs.Count; i++)
		{
			// Dirk is kept so he can speak for the next award and for the tie-breaker.
			if (npcs[i] != _dirkNPC)
			{
				UnityEngine.Object.Destroy(npcs[i].GetPlayer().GetPhysics().gameObject);
				npcs.RemoveAt(i--);
			}
		}

		// Set up camera to be ready to move again
		_speakerCam = _finalePayload.GetCamerasOfType(FinaleCameraType.Speaker).Random();
		CopyCameraPose(_speakerCam);
	}

	/// <summary>
	/// Stages a tie-breaker against the NPC with the most podium appearances, who offers up to
	/// three random game modes. The chosen mode is played as a full match. The stage is then
	/// rebuilt and the result read out, with coins and stats given to match.
	/// </summary>
	IEnumerator TieBreakerRoutine ()
	{
		// Put all players on the red team for the tiebreaker game mode
		var playerInfos = PlayerManager.GetPlayerInfos();
		for (var i = 0; i < playerInfos.Count; i++)
		{
			// Every player joins Red, which the result check at the end treats as the player's
			// side.
			playerInfos[i].teamID = TeamID.Red;
		}

		// Spawn player and lock them
		var player = PlayerManager.SpawnPlayer(playerInfos[0], _finalePayload.GetPlayerPose(FinalePlayerPose.TieBreakerLeft));
		player.GetInput().bottomControlLens.AddRequest(new LensHandle<bool>(this, false));

		// Get the character's associated with the greatest amount of awards and spawn whoever has more
		var npcCharacter = _npcAwardsMap.OrderByDescending(kvp => kvp.Value).First().Key;
		var tieNPC = PlayerManager.SpawnNPC(new PlayerInfo(npcCharacter), _finalePayload.GetPlayerPose(FinalePlayerPose.TieBreakerRight));

		// Move camera to speaker camera
		CopyCameraPose(_finalePayload.GetCamerasOfType(FinaleCameraType.Speaker)[0]);
		
		// Read dirk's intro
		yield return GetDialoguePanel().ReadDialogue(_finalePayload.GetDirkDialogue(FinaleDirkDialogue.TiePause), FacingMode.Stay);
		
		// Open up the camera and look at all the contestants
		StartCoroutine(CopyCameraPoseRoutine(_finalePayload.GetCamerasOfType(FinaleCameraType.Everyone).Random(), _finalePayload.GetSurpriseCameraTweenTime()));

		// Play fireworks while Dirk says his stuff
		StartCoroutine(PlayVFXRoutine(FinaleVFXPose.StageFront, .3f, UnityEngine.Random.Range(2, 3)));
		yield return GetDialoguePanel().ReadDialogue(_finalePayload.GetDirkDialogue(FinaleDirkDialogue.TieAnnounce), FacingMode.Stay);

		// Set tie camera to the new tie camera
		var tieCam = _finalePayload.GetCamerasOfType(FinaleCameraType.TieBreaker).Random();
		CopyCameraPose(tieCam);
		
		// Set up NPC tie dialogue
		var enterTieDialogue = _finalePayload.GetCharacterTieDialogueSet(npcCharacter).enterDialogue;
		// The payload's dialogue chunks are assigned to the opponent so the lines are spoken by
		// that character.
		for (var i = 0; i < enterTieDialogue.Length; i++)
		{
			enterTieDialogue[i].character = npcCharacter;
		}
		
		// NPC says enter dialogue
		yield return GetDialoguePanel().ReadDialogue(enterTieDialogue, FacingMode.Stay);

		// Setup dialogue choice
		var modeOptions = GameManager.allowedGameModes.Where(gst => gst != GameStateType.CaptureTheFlag).OrderBy(x => UnityEngine.Random.value).Take(3).ToList();
		var chooseModeDialogue = _finalePayload.GetCharacterTieDialogueSet(npcCharacter).pickModeDialogue;
		chooseModeDialogue[0].character = npcCharacter;
		chooseModeDialogue[0].chunkType = DialogueChunk.ChunkType.Choice;
		// Responses are built in modeOptions order, so chosenResponseID later indexes the same
		// list to find the picked mode.
		chooseModeDialogue[0].responses = modeOptions.Select(m => new DialogueResponseOption
		{
			response = m.ToString().SplitIntoWordsByCase()
		}).ToArray();
		
		// Move the tie camera
		var lastTieCam = tieCam;
		while (tieCam == lastTieCam)
		{
			tieCam = _finalePayload.GetCamerasOfType(FinaleCameraType.TieBreaker).Random();
		}
		CopyCameraPose(tieCam);

		// NPC picks the mode
		yield return GetDialoguePanel().ReadDialogue(chooseModeDialogue, FacingMode.Stay);

		// Register NPC to game
		var npcInfo = tieNPC.GetPlayer().GetInfo();
		// The opponent plays alone on Blue against the Red players.
		npcInfo.teamID = TeamID.Blue;
		PlayerManager.RegisterAI(npcInfo);
		
		// Register friend
		Quest.SetupNPCFriendTeam(TeamID.Red);

		// Allow the camera to be controlled again
		Singleton<CameraManager>.instance.enableLens.RemoveRequestsWithContext(this);

		// Stop the finale music
		GameSounds.PostMusicEvent(GameSound.Music_Finale, EventAction.StopSound);

		// Play game mode
		yield return AdventureManager.StartQuestRoutine(PlayMatchRoutine(modeOptions[chooseModeDialogue[0].chosenResponseID]));

		GameSounds.PostMusicEvent(GameSound.Music_Finale);

		// Make sure we reset spawned players and NPC
		SetupPlayers();

		// Return to finale scene
		Singleton<CameraManager>.instance.enableLens.AddRequest(new LensHandle<bool>(this, false));
		_finalePayload = UnityEngine.Object.FindObjectOfType<AdventureFinalePayload>();

		CopyCameraPose(_finalePayload.GetCamerasOfType(FinaleCameraType.Speaker).Random());
		StartCoroutine(CopyCameraPoseRoutine(_finalePayload.GetCamerasOfType(FinaleCameraType.Everyone).Random(), _finalePayload.GetSlowZoomCameraTweenTime()));

		// Player, opponent and Dirk are respawned in their tie-breaker and speaker poses for the
		// result announcement.
		player = PlayerManager.SpawnPlayer(PlayerManager.GetPlayerInfos().First(), _finalePayload.GetPlayerPose(FinalePlayerPose.TieBreakerLeft));
		player.GetInput().bottomControlLens.AddRequest(new LensHandle<bool>(this, false));
		tieNPC = PlayerManager.SpawnNPC(new PlayerInfo(npcCharacter), _finalePayload.GetPlayerPose(FinalePlayerPose.TieBreakerRight));

		_dirkNPC = PlayerManager.SpawnNPC(_dirkInfo, _finalePayload.GetPlayerPose(FinalePlayerPose.SpeakerStand).transform);
		_dirkNPC.headSwingScaleLens.AddRequest(new LensHandle<float>(this, .3f));

		yield return null;

		// Wait for results from the match and then play out the tie breaker game result
		yield return GetLoadSavePanel().Hide();
		// Each NPC player info registered as AI for the match is deregistered.
		playerInfos = PlayerManager.GetPlayerInfos();
		for (var i = 0; i < playerInfos.Count; i++)
		{
			if (playerInfos[i].npc)
			{
				PlayerManager.DeregisterAI(playerInfos[i--]);
			}
		}
		GameSounds.PostMusicEvent(GameSound.Music_FinaleFanfare);
		yield return new WaitForSeconds(1f);

		// Red is the player side, so a Red winner in the shared match results means the player
		// won.
		var playerWins = _matchResults.GetWinner().teamID == TeamID.Red;

		var tieBreakOverDialogue = _finalePayload.GetDirkDialogue(FinaleDirkDialogue.TieBreakOver).ToList();
		for (var i = 0; i < tieBreakOverDialogue.Count; i++)
		{
			// The first line holding the placeholder is replaced by the winner description lines,
			// which Dirk then speaks. The loop stops after one replacement.
			if (tieBreakOverDialogue[i].dialogue.Contains("{WINNERDESCRIPTION}"))
			{
				// Here I insert the win descritipion based on who won
				tieBreakOverDialogue.RemoveAt(i);
				// None (the Bud description) is used when the player wins, so a character-specific description
				// applies only to an NPC win.
				var winSafeCharacter = playerWins ? CharacterType.None : npcCharacter;
				var winDescriptionDialgoue = _finalePayload.GetCharacterWinDescriptionDialogue(winSafeCharacter);
				for (var j = 0; j < winDescriptionDialgoue.Length; j++)
				{
					winDescriptionDialgoue[j].character = CharacterType.Dirk;
				}
				tieBreakOverDialogue.InsertRange(i, winDescriptionDialgoue);
				break;
			}
		}

		// Read results dialogue before giving hat coins
		yield return GetDialoguePanel().ReadDialogue(tieBreakOverDialogue.ToArray());
		// Completion is recorded whatever the result.
		PlatformServices.GetGameSave().UpdateStat(GameStats.CompleteAdventureMode, 1);

		// Give rewards for winning the game mode
		if (playerWins)
		{
			// Winning pays 20 coins: directly to other human players, and to the staged player
			// through the animated counter.
			var numCoins = 20;
			playerInfos = PlayerManager.GetPlayerInfos();
			for (int i = 0; i < playerInfos.Count; i++)
			{
				if (playerInfos[i] != player.GetInfo() && playerInfos[i].IsHuman() && playerInfos[i].saveData)
				{
					playerInfos[i].saveData.hatCoins += numCoins;
				}
			}
			PlatformServices.GetGameSave().UpdateStat(GameStats.WinAdventureMode, 1);
			
			var matchesPlayed = Mathf.FloorToInt(PlatformServices.GetGameSave().GetAdventureStat(GameStats.MatchesPlayed));
			var matchesWon = Mathf.FloorToInt(PlatformServices.GetGameSave().GetAdventureStat(GameStats.MatchesWon));
			
			// Both stats are floored before comparing; equal counts record a run with no lost
			// matches.
			if (matchesPlayed == matchesWon)
			{
				PlatformServices.GetGameSave().UpdateStat(GameStats.NoLossAdventureMode, 1);
			}
			
			yield return player.ChangeHatCoinsFast(numCoins);
		}
		else
		{
			PlatformServices.GetGameSave().UpdateStat(GameStats.LoseAdventureMode, 1);
		}
        
		// Wait a while
		yield return new WaitForSeconds(.7f);
	}

	/// <summary>
	/// Waits waitTime, then spawns numFireworks random firework effects at random payload poses
	/// under the object pool. It pauses for the payload's firework time after each one.
	/// </summary>
	IEnumerator PlayVFXRoutine (FinaleVFXPose vfxPose, float waitTime = 0, int numFireworks = 3)
	{
		yield return new WaitForSeconds(waitTime);

		for (var i = 0; i < numFireworks; i++)
		{
			ObjectPoolExtensions.Spawn(
				Tweakables.VFX.fireworks.Random(),
				ObjectPool.instance.transform,
				_finalePayload.GetRandomVFXPose(vfxPose)
			);
			yield return new WaitForSeconds(_finalePayload.GetFireworkPauseTime());
		}
	}

	/// <summary>
	/// Swaps this state for the chosen mode, with player and team selection skipped and a random
	/// allowed arena. rootGameStateType points back to the finale, and matchResults is the shared
	/// instance this state reads afterwards.
	/// </summary>
	IEnumerator PlayMatchRoutine (GameStateType gameStateType)
	{
		var matchModeParams = new GameStateGameModeParams
		{
			skipPlayerSelect = true,
			skipTeamSelect = true,
			rootGameStateType = GameStateType.AdventureFinale,
			level = GameManager.allowedArenas.Random(),
			matchResults = _matchResults
		};

		GameManager.GSM.PopGameState();
		GameManager.GSM.PushGameState(gameStateType, matchModeParams);
		// Blocks until the finale state is active again, then reloads its scene before
		// TieBreakerRoutine restages it.
		yield return new WaitForGameState(GameStateType.AdventureFinale);
		yield return GetLoadSavePanel().LoadScene(GameScenes.AdventureFinale);
	}

	/// <summary>
	/// Snaps the camera manager to the given camera's position, rotation and field of view, writing
	/// the field of view to both the settings and the live camera.
	/// </summary>
	void CopyCameraPose (Camera copyCam)
	{
		var copyCamPose = copyCam.GetComponent<Transform>();
		Singleton<CameraManager>.instance.transform.position = copyCamPose.position;
		Singleton<CameraManager>.instance.transform.rotation = copyCamPose.rotation;

		Singleton<CameraManager>.instance.cameraSettings.fieldOfView = copyCam.fieldOfView;
		Singleton<CameraManager>.instance.camera.fieldOfView = copyCam.fieldOfView;
	}

	/// <summary>
	/// Tweens from the current camera pose to copyCam's pose over time seconds, shaped by the
	/// ease-in-out curve.
	/// </summary>
	IEnumerator CopyCameraPoseRoutine (Camera copyCam, float time)
	{
		var startPos = Singleton<CameraManager>.instance.transform.position;
		var startRot = Singleton<CameraManager>.instance.transform.rotation;
		var startFOV = Singleton<CameraManager>.instance.camera.fieldOfView;

		var camPose = copyCam.GetComponent<Transform>();
		var endPos = camPose.position;
		var endRot = camPose.rotation;
		var endFOV = copyCam.fieldOfView;
		
		var timer = 0f;
		while (timer < time)
		{
			timer += Time.deltaTime;
			// timer / time runs from near 0 to at least 1; for a 2-second tween, at 0.5 seconds in
			// the curve is sampled at 0.25. A time of 0 skips the loop and leaves the camera
			// unchanged.
			var alpha = Tweakables.Common.easeInOutCurve.Evaluate(timer / time);
			Singleton<CameraManager>.instance.transform.position = Vector3.Lerp(startPos, endPos, alpha);
			Singleton<CameraManager>.instance.transform.rotation = Quaternion.Lerp(startRot, endRot, alpha);
			Singleton<CameraManager>.instance.cameraSettings.fieldOfView = Mathf.Lerp(startFOV, endFOV, alpha);
			Singleton<CameraManager>.instance.camera.fieldOfView = Singleton<CameraManager>.instance.cameraSettings.fieldOfView;
			yield return null;
		}
	}

	public override void OnExitState ()
	{
		base.OnExitState();
		// Stops the finale music on leaving the state.
		GameSounds.PostMusicEvent(GameSound.Music_Finale, EventAction.StopSound);
	}
}
