/*
 * Runs a surprise quest. Hub NPCs outside the quest are hidden, and Peck follows the lead player
 * to the arena entrance of a biome that has an arena. The lead player then enters that biome's
 * arena, and its mode-select triggers are switched off. Seven NPCs are spawned at consecutive
 * arena locations for a surprise scene, with Peck on red and up to four opponents on blue, and
 * then the load panel opens. When the panel's routine returns, the spawned NPCs are dropped from
 * the quest list and destroyed. Post-match shows the hidden NPCs again and sends Peck away.
 */
using DG.Tweening;

using LinqTools;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class BashfulBirthdayQuest : SimpleStoryQuest {
	[SerializeField]
	private DialogueChunk[] _peckObservationDialogue;
	[SerializeField]
	private DialogueChunk[] _surpriseDialogue;

	protected override IEnumerator IntroRoutine() {
		yield return PlayDialogue(_introDialogue, false);
		// Copies the active NPCs and removes those whose character matches a quest NPC, leaving
		// only bystanders to hide. RemoveAt(i--) keeps the index on the element that slid into the
		// removed slot.
		List<PlayerNPCInput> otherNPCs = AdventureManager.GetActiveNPCs().ToList();
		for (int i = 0; i < otherNPCs.Count; i++) {
			if (_npcs.Any(npc => npc.GetPlayer().GetInfo().character == otherNPCs[i].GetPlayer().GetInfo().character)) {
				otherNPCs.RemoveAt(i--);
			}
		}
		for (int i = 0; i < otherNPCs.Count; i++) {
			otherNPCs[i].GetPlayer().GetPhysics().gameObject.SetActive(false);
		}
		PlayerNPCInput peck = GetNPC(CharacterType.Peck);
		peck.SetFollowedActor(GetLeadPlayer());

		Biome arenaBiome = _assignedBiome;
		// Hub and None have no arena, so another allowed biome is drawn until one fits. If the
		// allowed list holds only those two, this never ends.
		while (arenaBiome == Biome.None || arenaBiome == Biome.Hub) {
			arenaBiome = AdventureManager.AllowedBiomes().Random();
		}
		// If no entrance matches the chosen biome, the tag stays null and is passed as null to the
		// wait below.
		ArenaEntranceTag arenaEntranceTag = null;
		List<ArenaEntranceTag> arenaEntrances = TagManager.GetTagList<ArenaEntranceTag>();
		for (int i = 0; i < arenaEntrances.Count; i++) {
			if (arenaEntrances[i].GetBiome() == arenaBiome) {
				arenaEntranceTag = arenaEntrances[i];
				break;
			}
		}

		GameScenes arenaLevel = AdventureManager.GetBiomeAssociatedArena(arenaBiome);
		QuestTask goToArenaTask = new QuestTask(this, string.Format("{0} {1}!", LocUtils.Translate("Go To"), arenaLevel.ToString().SplitIntoWordsByCase()));
		yield return WaitTillNearArenaEntrance(arenaEntranceTag);
		goToArenaTask.MarkComplete();
		QuestLocationTag locationTag = AdventureManager.GetNearestLocationTag(GetLeadPlayer().transform.position);
		// Peck's walk starts before the listen pose so both run together, and the walk is awaited
		// before Peck speaks.
		Coroutine toLocation = peck.GoToLocation(locationTag.GetLocation());
		MovePlayersToListenPose(peck);
		yield return toLocation;
		yield return PlayDialogue(_peckObservationDialogue, true);

		// Talked to PECK; transition to arena.

		// Clear out the overworld specialized camera override so we can see everything.
		CameraManager.SetOverrideSettings(null);

		// Remember the overworld positions of the players before going to the arena.
		foreach (Player player in PlayerManager.GetSpawnedPlayers()) {
			player.GetInfo().lastOverworldPose = new PoseInfo(player.GetPhysics().transform.position, player.GetPhysics().transform.rotation);
		}

		// The entrance is looked up again through ArenaEntranceTag.GetTag instead of reusing
		// arenaEntranceTag. The label is turned off before the lead player triggers the level
		// change.
		GoToLevelTrigger levelTrigger = ArenaEntranceTag.GetTag(arenaBiome).GetComponent<GoToLevelTrigger>();
		GameStatePlayModeParams playModeParams = levelTrigger.GetDefaultPlayModeParams();
		playModeParams.allowShowLabel = false;
		yield return levelTrigger.Interact(GetLeadPlayer().GetInput() as PlayerManualInput, playModeParams);
		// Waits for the mode-select state, then polls once per frame until it reports loading
		// finished, so the trigger search below runs on the loaded scene.
		yield return new WaitForGameState(GameStateType.ArenaModeSelect);
		GameStateArenaModeSelect modeSelectState = GameManager.GSM.GetActiveState<GameStateArenaModeSelect>();
		while (!modeSelectState.GetFinishedLoading()) {
			yield return null;
		}
		ModeSelectTrigger[] modeSelectTriggers = FindObjectsOfType<ModeSelectTrigger>();
		for (int j = 0; j < modeSelectTriggers.Length; j++) {
			modeSelectTriggers[j].transform.parent.gameObject.SetActive(false);
		}

		// Move spawned players to the arena spawn points.
		List<Player> players = PlayerManager.GetSpawnedPlayers();
		for (int i = 0; i < players.Count; i++) {
			// Player i takes spawn point i, so there must be at least as many spawn points as
			// spawned players.
			SpawnPoint playerSpawn = PlayerManager.GetSpawnPoints()[i];
			players[i].GetPhysics().transform.SetPositionAndRotation(playerSpawn.transform.position, playerSpawn.transform.rotation);
		}

		// Other NPCs should suddenly pop in, looking for Peck!
		List<PlayerNPCInput> spawnedNPCs = new List<PlayerNPCInput>();
		spawnedNPCs.Add(PlayerManager.SpawnNPC(new PlayerInfo(CharacterType.Peck, SkinType.Peck), Singleton<AdventureManager>.instance.transform));
		spawnedNPCs.Add(PlayerManager.SpawnNPC(new PlayerInfo(CharacterType.Piotr, SkinType.Piotr), Singleton<AdventureManager>.instance.transform));
		spawnedNPCs.Add(PlayerManager.SpawnNPC(new PlayerInfo(CharacterType.Remmy, SkinType.Remmy), Singleton<AdventureManager>.instance.transform));
		spawnedNPCs.Add(PlayerManager.SpawnNPC(new PlayerInfo(CharacterType.Flop, SkinType.Flop), Singleton<AdventureManager>.instance.transform));
		spawnedNPCs.Add(PlayerManager.SpawnNPC(new PlayerInfo(CharacterType.BonBon, SkinType.BonBon), Singleton<AdventureManager>.instance.transform));
		spawnedNPCs.Add(PlayerManager.SpawnNPC(new PlayerInfo(CharacterType.Spit, SkinType.Spit), Singleton<AdventureManager>.instance.transform));
		spawnedNPCs.Add(PlayerManager.SpawnNPC(new PlayerInfo(CharacterType.Scout, SkinType.Scout), Singleton<AdventureManager>.instance.transform));
		for (int i = 0; i < spawnedNPCs.Count; i++) {
			// Each NPC snaps to a different offscreen location: ArenaNPC, then each
			// following enum value in turn.
			spawnedNPCs[i].SnapToLocation((QuestLocation)(int)QuestLocation.ArenaNPC + i);
		}
		// The spawned NPCs join _npcs for the dialogue and the team setup.
		_npcs.AddRange(spawnedNPCs);
		yield return PlayDialogue(_surpriseDialogue, true);
		yield return new WaitForSeconds(1f);
		_playerTeamID = TeamID.Red;
		RegisterNPCAI(CharacterType.Peck, TeamID.Red);
		// The opponent count is the number of human players plus one, capped at 4. For example,
		// two humans give 3, so Piotr, Remmy and Flop join blue and BonBon does not. Spit and
		// Scout are not registered here.
		int numRedPlayers = Mathf.Min(4, PlayerManager.GetPlayerInfos().Count(pi => pi.IsHuman()) + 1);
		for (int i = 0; i < numRedPlayers; i++) {
			switch (i) {
				case 0:
					RegisterNPCAI(CharacterType.Piotr, TeamID.Blue);
					break;
				case 1:
					RegisterNPCAI(CharacterType.Remmy, TeamID.Blue);
					break;
				case 2:
					RegisterNPCAI(CharacterType.Flop, TeamID.Blue);
					break;
				case 3:
					RegisterNPCAI(CharacterType.BonBon, TeamID.Blue);
					break;
			}
		}
		yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Load);
		for (int i = 0; i < spawnedNPCs.Count; i++) {
			_npcs.Remove(spawnedNPCs[i]);
			Destroy(spawnedNPCs[i].gameObject);
		}
	}

	protected override IEnumerator PostMatchRoutine() {
		// The NPCs hidden for the arena are shown again in the hub.
		foreach (PlayerNPCInput npc in AdventureManager.GetActiveNPCs())
			npc.GetPlayer().GetPhysics().gameObject.SetActive(true);
		// The hidden NPCs are shown before the base post-match routine starts, so they are present
		// while it runs.
		yield return AdventureManager.StartQuestRoutine(base.PostMatchRoutine());
		SetPlayersLocked(true);
		PlayerNPCInput peck = GetNPC(CharacterType.Peck);
		SendNPCOffscreen(peck);
		yield return new WaitForSeconds(1.4f);
		SetPlayersLocked(false);
	}
}
