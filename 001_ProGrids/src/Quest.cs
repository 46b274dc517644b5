/*
 * Base class for scripted quests whose steps run as coroutines on AdventureManager rather than on
 * the quest object, so OnDestroy must stop the main routine itself. Subclasses implement
 * QuestRoutine and chain the protected helpers, each returning a Coroutine to yield on. Dialogue
 * first moves players into listening poses beside the speaking NPC, and the waiting helpers poll
 * the lead player's distance each frame. PlayMatch rebuilds teams, swaps the overworld state for a
 * match and restores teams and player locks once the overworld returns. Per-NPC widgets, pose-move
 * handles and lens requests are shared state keyed or tagged with this quest as context.
 */
using System.Collections;
using System.Collections.Generic;
using LinqTools;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;

public abstract class Quest : EvreNix {
	/// <summary>
	/// Serialized per-character placement; subLocation defaults to Random, which QuestLocationTag
	/// resolves to Left or Right.
	/// </summary>
	[System.Serializable] public class CharacterSetup {
		public CharacterType character;
		public QuestSubLocation subLocation = QuestSubLocation.Random;
	}

	[SerializeField, FormerlySerializedAs("_requiredBiome")] public Biome requiredBiome = Biome.None;
	protected Biome _assignedBiome = Biome.None;
	/// <summary>
	/// Radius the lead player must enter for WaitTillNearLocation and WaitTillNearNPC; arena
	/// entrances use the larger, non-serialized _minNearArenaDist.
	/// </summary>
	[SerializeField] protected float _minNearDist = 1.5f;
	protected float _minNearArenaDist = 5.5f;
	[SerializeField] int _hatCoins = 5;
	protected MatchResults _matchResults = new MatchResults();
	/// <summary>
	/// Stays None until a subclass sets it; PlayMatchRoutine passes it to SetupNPCFriendTeam as the
	/// humans' team.
	/// </summary>
	protected TeamID _playerTeamID = TeamID.None;

	[SerializeField] QuestType _questType;
	[SerializeField] protected CharacterSetup[] _characterSetups;

	protected List<PlayerNPCInput> _npcs = new List<PlayerNPCInput>();
	/// <summary>
	/// Handles for per-player pose moves started in parallel; PlayDialogueRoutine stops any still
	/// listed once its dialogue ends.
	/// </summary>
	List<Coroutine> _movePlayerToListenPoseRoutines = new List<Coroutine>();
	protected QuestStartTrigger _startTrigger;
	protected Coroutine _questRoutine;
	
	[SerializeField] GameStateType[] _preferredGameModes;
	[SerializeField] GameStateType[] _bannedGameModes;
	
	[SerializeField] protected DialogueChunk[] _dirkRecapDialogue;
	[SerializeField] protected DialogueChunk[] _introDialogue;
	
	NavMeshPath _locationValidatePath;
	NavMeshHit _playerTargetPoseSampleHit = new NavMeshHit();
	
	/// <summary>
	/// Non-null while a listen-pose sequence runs, so a new dialogue waits on it instead of
	/// starting another.
	/// </summary>
	Coroutine _movePlayerToListenPoseRoutine;
	PanelGameNotifications _panelGameNotifications;
	/// <summary>
	/// One widget per NPC, created on first use and hidden rather than destroyed; OnDestroy
	/// recycles them all.
	/// </summary>
	Dictionary<PlayerNPCInput, WidgetTextFollowTarget> _npcToWidgetMap = new Dictionary<PlayerNPCInput, WidgetTextFollowTarget>();
	
	/// <summary>
	/// Upper bound in seconds on how long secondary players' pose moves may hold up the dialogue.
	/// </summary>
	const float _maxMovePlayersToListenPosesTime = 3f;
	protected RaycastHit[] _rayHits = new RaycastHit[10];
	
	Coroutine _moveSecondaryPlayersRoutine;

	public QuestType GetQuestType() {
		return _questType;
	}

	/// <summary>
	/// Strips the instantiation suffix from the object name and splits the rest into words by
	/// letter case.
	/// </summary>
	public virtual string GetQuestName() {
		return WadeUtils.SplitIntoWordsByCase(name.Replace("(Clone)", string.Empty));
	}

	public CharacterSetup[] GetCharacterSetups() {
		return _characterSetups;
	}

	public List<PlayerNPCInput> GetNPCs() {
		return _npcs;
	}

	public Biome GetAssignedBiome() {
		return _assignedBiome;
	}

	public int GetHatCoins() {
		return _hatCoins;
	}

	public DialogueChunk[] GetDirkRecapDialogue() {
		return _dirkRecapDialogue;
	}

	/// <summary>
	/// Returns null for an NPC that never had a widget made by SetNPCWidgetActive.
	/// </summary>
	public WidgetTextFollowTarget GetWidgetForNPC(PlayerNPCInput npc) {
		WidgetTextFollowTarget widget = null;
		_npcToWidgetMap.TryGetValue(npc, out widget);
		return widget;
	}

	protected virtual void Awake() {
		_locationValidatePath = new NavMeshPath();
		// The prefab is deactivated before cloning so the trigger instance starts inactive under
		// this quest; the prefab itself is left inactive as well.
		Tweakables.Adventure.questTriggerPrefab.gameObject.SetActive(false);
		_startTrigger = Instantiate(Tweakables.Adventure.questTriggerPrefab, transform.position,  Quaternion.identity, transform);
	}

	protected abstract IEnumerator QuestRoutine();

	/// <summary>
	/// Returns the first NPC whose character matches, skipping null entries; inactive NPCs can
	/// match only when requireActive is false. Returns null when nothing matches.
	/// </summary>
	public PlayerNPCInput GetNPC(CharacterType character, bool requireActive = false) {
		for (int i = 0; i < _npcs.Count; i++) {
			if (_npcs[i] == null) continue;
			if (_npcs[i].gameObject.activeInHierarchy || !requireActive) {
				if (character == _npcs[i].GetPlayer().GetInfo().character) {
					return _npcs[i];
				}
			}
		}

		return null;
	}

	public Player GetLeadPlayer() {
		return PlayerManager.GetLeadPlayer();
	}

	protected void SetPlayersLocked(bool setLocked) {
		PlayerManager.SetPlayersLocked(setLocked, this);
	}

	/// <summary>
	/// Lazily spawns the head-following widget labelled "?", then retargets it to the NPC's head
	/// bone on every call. Showing adds a false request, keyed to this quest, to the NPC chat
	/// trigger's enabled lens. Hiding removes all of this quest's requests on that lens, and the
	/// widget stays in the map for reuse.
	/// </summary>
	public WidgetTextFollowTarget SetNPCWidgetActive(PlayerNPCInput npc, bool setActive, string text = null) {
		WidgetTextFollowTarget widget = null;
		if (!_npcToWidgetMap.TryGetValue(npc, out widget)) {
			widget = Tweakables.UI.questNPCPrefab.Spawn(UIManager.GetWorldUICanvas().transform);
			widget.SetText("?");
			_npcToWidgetMap.Add(npc, widget);
		}

		if (text != null) widget.SetText(text);

		widget.SetTarget(npc.transform.GetBoneTagInChildren(BoneLocation.Head).transform);

		if (setActive) {
			npc.GetPayload().GetChatTrigger().enabledLens.AddRequest(new LensHandle<bool>(this, false));
			widget.gameObject.SetActive(true);
		}
		else {
			npc.GetPayload().GetChatTrigger().enabledLens.RemoveRequestsWithContext(this);
			widget.Hide();
		}

		return widget;
	}

	/// <summary>
	/// Requires an NPC of this character in _npcs, since GetNPC's result is dereferenced directly.
	/// Reuses that NPC's existing PlayerInfo, unlike RegisterNPCFriend which creates one, and
	/// copies the name override from the character prefab.
	/// </summary>
	public PlayerInfo RegisterNPCAI(CharacterType character, TeamID teamID) {
		PlayerInfo info = GetNPC(character).GetPlayer().GetInfo();
		info.teamID = teamID;
		info.npc = true;
		info.nameOverride = PlayerManager.GetPlayerPrefab(character).GetInfo().nameOverride;
		PlayerManager.RegisterAI(info);
		return info;
	}

	public static PlayerInfo RegisterNPCFriend(CharacterType character, TeamID teamID) {
		PlayerInfo info = new PlayerInfo(character);
		info.teamID = teamID;
		info.npc = true;
		info.nameOverride = PlayerManager.GetPlayerPrefab(character).GetInfo().nameOverride;
		PlayerManager.RegisterAI(info);
		return info;
	}

	public void BeginQuest() {
		// The handle is kept so OnDestroy can stop the routine on AdventureManager.
		_questRoutine = AdventureManager.StartQuestRoutine(QuestRoutine());
	}

	protected Coroutine PlayMatch() {
		return AdventureManager.StartQuestRoutine(PlayMatchRoutine());
	}

	/// <summary>
	/// Builds teams for a quest match and returns each human's previous team so PlayMatchRoutine
	/// can restore them afterwards. Humans are moved onto playerTeamID and counted with NPCs
	/// already on it. Any other NPC counts as an enemy, and the last one seen sets enemyTeamID,
	/// which stays Red if there are none.
	/// </summary>
	public static Dictionary<PlayerInfo, TeamID> SetupNPCFriendTeam(TeamID playerTeamID) {

		int playerTeamCount = 0;
		int enemyTeamCount = 0;
		TeamID enemyTeamID = TeamID.Red;
		Dictionary<PlayerInfo, TeamID> playerInfoToPrevTeamIDMap = new Dictionary<PlayerInfo, TeamID>();

		List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
		
		for (int i = 0; i < playerInfos.Count; i++) {
			if (playerInfos[i].npc) {
				if (playerInfos[i].teamID == playerTeamID) playerTeamCount++;
				else {
					enemyTeamID = playerInfos[i].teamID;
					enemyTeamCount++;
				}
			}
			else {
				// This is a player char
				playerInfoToPrevTeamIDMap.Add(playerInfos[i], playerInfos[i].teamID);
				playerInfos[i].teamID = playerTeamID;
				playerTeamCount++;
			}
		}
		
		List<CharacterType> npcFriendCharacters = new List<CharacterType>();

		// Walks the list backwards, deregistering NPCs on the player team while the count is 4 or
		// more. With 2 humans and 3 friends the count starts at 5: the first two friends visited
		// drop it to 4 then 3, and the third is kept. An enemy's character supplies the friend
		// list used for padding; the lowest-index enemy, visited last, wins.
		for (int i = playerInfos.Count - 1; i >= 0; i--) {
			if (playerInfos[i].npc) {
				bool isNPCFriend = playerInfos[i].teamID == playerTeamID;
				AdventureManager.InteractWithNPC(playerInfos[i].character, isNPCFriend);
				if (isNPCFriend) {
					// This is an NPC friend
					// Deregister extra NPC friends if we have enough pople for the match
					if (playerTeamCount >= 4) {
						playerTeamCount--;
						PlayerManager.DeregisterAI(playerInfos[i]);
					}
				}
				else {
					// This is an NPC enemy
					npcFriendCharacters = AdventureManager.GetNPCFriendList(playerInfos[i].character);
				}
			}
		}

		// Random.Range with int arguments excludes the upper bound, so this adds -1 or 0, and
		// Mathf.Max then lifts the count to at least 4; for example 3 becomes 2 or 3, then 4.
		if (playerTeamCount > 2) {
			playerTeamCount += Random.Range(-1, 1);
			playerTeamCount = Mathf.Max(playerTeamCount, 4);
		}

		// If the enemy team has fewer members than the player team then add more characters
		if (playerTeamCount > enemyTeamCount) {
			// Add all remaining characters as additional friends, locked ones first, in random order
			List<CharacterType> npcOutNumberFriends = ((CharacterType[])System.Enum.GetValues(typeof(CharacterType))).ToList();
			// The enemy's friend list is taken out of the full character list here and put back in
			// front by AddRange, so those friends are tried first.
			for (int i = 0; i < npcFriendCharacters.Count; i++) {
				npcOutNumberFriends.Remove(npcFriendCharacters[i]);
			}
			npcOutNumberFriends.Remove(CharacterType.None);
			npcOutNumberFriends.Remove(CharacterType.Omnibus);
			// OrderBy on a bool sorts false first, so locked characters precede unlocked ones,
			// each group shuffled by Random.value.
			npcOutNumberFriends = npcOutNumberFriends.OrderBy(c => PlatformServices.GetGameSave().IsCharacterUnlocked(c)).ThenBy(c => Random.value).ToList();
			
			npcFriendCharacters.AddRange(npcOutNumberFriends);

			// Padding NPCs join enemyTeamID. Characters already in playerInfos are skipped, and
			// the loop stops once both teams are equal or candidates run out.
			for (int i = 0; i < npcFriendCharacters.Count; i++) {
				if (playerInfos.Any(info => info.character == npcFriendCharacters[i])) {
					// There's already an NPC with this character. Skip it
					continue;
				}

				enemyTeamCount++;
				RegisterNPCFriend(npcFriendCharacters[i], enemyTeamID);
				
				if (playerTeamCount == enemyTeamCount) {
					break;
				}
			}
		}

		PlayerManager.CachePlayerInfos();
		return playerInfoToPrevTeamIDMap;
	}
	
	/// <summary>
	/// Locks players and waits for the load panel before touching teams. The match biome is the
	/// assigned one; otherwise a random allowed biome is drawn, rerolling past None. The mode comes
	/// from the preferred list if it has entries, else from any allowed mode.
	/// </summary>
	IEnumerator PlayMatchRoutine() {
		// Freeze our player until we can get setup
		PlayerManager.SetPlayersLocked(true, this);
		yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Load);

		Dictionary<PlayerInfo, TeamID> playerInfoToPrevTeamIDMap = SetupNPCFriendTeam(_playerTeamID);

		Biome matchBiome = _assignedBiome;
		while (matchBiome == Biome.None) {
			matchBiome = AdventureManager.AllowedBiomes().Random();
		}
		
		GameStateGameModeParams modeParams = new GameStateGameModeParams() {
			ownerQuest = this,
			level = AdventureManager.GetBiomeAssociatedArena(matchBiome),
			rootGameStateType = GameStateType.Overworld,
			skipTeamSelect = true,
			matchResults = _matchResults
		};
		CameraManager.SetOverrideSettings(null, null);
		
		GameStateType gameMode = GameManager.allowedGameModes.Random();
		if (_preferredGameModes.Length > 0) gameMode = _preferredGameModes.Random();
		
		// Rerolls draw from allowedGameModes, not the preferred list. && binds tighter than ||, so
		// the four-player check applies only to Capture the Flag.
		while (_bannedGameModes.Contains(gameMode) ||
		      PlayerManager.GetPlayerInfos().Count < 4 && gameMode == GameStateType.CaptureTheFlag) {
			gameMode = GameManager.allowedGameModes.Random();
		}

		if (GameManager.GSM.IsInState(GameStateType.Overworld)) {
			// Save off our last poses
			foreach (Player wadePlayer in PlayerManager.GetSpawnedPlayers())
				wadePlayer.GetInfo().lastOverworldPose = new PoseInfo(wadePlayer.GetPhysics().transform.position, wadePlayer.GetPhysics().transform.rotation);
		}

		// Twitch requests are applied after the ban check, so they can select a banned mode.
		if (Singleton<TwitchManager>.DoesExist()) {
			// Override level if requested by twitch sdk
			GameScenes argLevel = TwitchManager.GetRequestedArena();
			if (argLevel != GameScenes.None) {
				modeParams.level = argLevel;
			}

			// Override mode if requested by twitch sdk
			GameStateType requestedGameMode = TwitchManager.GetRequestedMode();
			if (requestedGameMode != GameStateType.NONE) {
				gameMode = requestedGameMode;
			}
		}

		// The overworld state is popped and the match pushed. Waiting for Overworld below
		// therefore resumes only after the match returns to the overworld.
		GameManager.GSM.PopGameState();

		GameManager.GSM.PushGameState(gameMode, modeParams);
		yield return new WaitForGameState(GameStateType.Overworld);

		// Reset everything
		foreach (KeyValuePair<PlayerInfo,TeamID> keyValues in playerInfoToPrevTeamIDMap) {
			// Puts each human back on the team SetupNPCFriendTeam recorded before the match.
			if (keyValues.Key != null) keyValues.Key.teamID = keyValues.Value;
		}

		// Once the overworld returns, waits in turn for players to load, the load panel to close
		// and the overworld to finish spawning, keeping players locked until all three are done.
		while (!PlayerManager.PlayersLoaded()) {
			yield return null;
		}

		PlayerManager.SetPlayersLocked(true, this);
		
		PanelLoadSave loadSavePanel = UIManager.GetPanel<PanelLoadSave>();
		while (loadSavePanel.gameObject.activeSelf) {
			yield return null;
		}
		
		GameStateOverworld overworldState = GameManager.GSM.GetActiveState<GameStateOverworld>();
		while (overworldState && !overworldState.GetFinishedSpawning()) {
			yield return null;
		}
		
		PlayerManager.SetPlayersLocked(false, this);
	}

	/// <summary>
	/// lockOnFinish decides whether players stay locked after the last line; false unlocks them.
	/// </summary>
	protected Coroutine PlayDialogue(DialogueChunk[] dialogue, bool lockOnFinish = false, CharacterType characterOverride = CharacterType.None) {
		return AdventureManager.StartQuestRoutine(PlayDialogueRoutine(dialogue, lockOnFinish, characterOverride));
	}

	IEnumerator PlayDialogueRoutine(DialogueChunk[] dialogue, bool lockOnFinish, CharacterType characterOverride) {
		if (_panelGameNotifications == null) {
			_panelGameNotifications = UIManager.GetPanel<PanelGameNotifications>();
		}
		_panelGameNotifications.showOffscreenWidgetsLens.AddRequest(new LensHandle<bool>(this, false));

		// The override is written into the passed array itself, so it persists for later plays of
		// that array.
		if (characterOverride != CharacterType.None) {
			for (int i = 0; i < dialogue.Length; i++) {
				dialogue[i].character = characterOverride;
			}
		}
		// Players gather around the first chunk's speaker if it is an active NPC; an already
		// running pose sequence is awaited instead of restarted. Empty dialogue skips posing.
		if (dialogue.Length > 0) {
			PlayerNPCInput npc = PlayerManager.GetNPC(dialogue[0].character, true);
			if (_movePlayerToListenPoseRoutine != null) {
				yield return _movePlayerToListenPoseRoutine;
			}
			else if (npc) {
				yield return MovePlayersToListenPose(npc);
			}
		}

		yield return UIManager.GetPanel<PanelDialogue>().ReadDialogue(dialogue, FacingMode.FacePlayer);
		
		// If the dialogue finishes before we finish finding head poses, just stop early
		for (int i = 0; i < _movePlayerToListenPoseRoutines.Count; i++) {
			if (_movePlayerToListenPoseRoutines[i] != null) {
				if (AdventureManager.DoesExist()) AdventureManager.instance.StopCoroutine(_movePlayerToListenPoseRoutines[i]);
			}
		}
		
		// Runs last, so players are locked or unlocked only after pending pose moves are cut off.
		SetPlayersLocked(lockOnFinish);
		_panelGameNotifications.showOffscreenWidgetsLens.RemoveRequestsWithContext(this);
	}

	/// <summary>
	/// Stops a previous sequence before starting a new one, so only one handle lives in
	/// _movePlayerToListenPoseRoutine.
	/// </summary>
	protected Coroutine MovePlayersToListenPose(PlayerNPCInput npc) {
		if (_movePlayerToListenPoseRoutine != null) {
			if (AdventureManager.DoesExist()) AdventureManager.instance.StopCoroutine(_movePlayerToListenPoseRoutine);
		}

		_movePlayerToListenPoseRoutine = AdventureManager.StartQuestRoutine(MovePlayersToListenPoseRoutine(npc));
		return _movePlayerToListenPoseRoutine;
	}
	/// <summary>
	/// The lead player goes first in the list. With a non-kinematic NPC only the lead player is
	/// moved. With a kinematic NPC all players move at once and the lead player's move is awaited.
	/// The rest then drain in MoveSecondaryPlayersRoutine, waited on until
	/// _maxMovePlayersToListenPosesTime after the start: started at 10 s, waiting ends by about 13
	/// s.
	/// </summary>
	IEnumerator MovePlayersToListenPoseRoutine(PlayerNPCInput npc) {
		bool npcKinematic = npc.GetPlayer().GetPhysics().rigidbody.isKinematic;
		List<Player> players = PlayerManager.GetSpawnedPlayers();
		// Always start with the lead player
		Player leadPlayer = PlayerManager.GetLeadPlayer();
		players.Remove(leadPlayer);
		players.Insert(0, leadPlayer);

		if (!npcKinematic) {
			// If we're in a sequence, don't run these simultaneously.
			yield return AdventureManager.StartQuestRoutine(MovePlayerToListenPoseRoutine(players[0], npc, true));
		}
		else {
			// If we're not sequencing (speaking to an npc kinematic), then we want to do these simultaneously.
			_movePlayerToListenPoseRoutines.Clear();
			for (int i = 0; i < players.Count; i++) {
				Coroutine movePlayerToListenPoseRoutine =
					AdventureManager.StartQuestRoutine(MovePlayerToListenPoseRoutine(players[i], npc, true));
				_movePlayerToListenPoseRoutines.Add(movePlayerToListenPoseRoutine);
			}

			// For whatever reason we can continue onto our dialogue even if not all players have found their head poses
			// This prevents players from softlocking
			float startTime = Time.time;
			yield return _movePlayerToListenPoseRoutines[0];
			_movePlayerToListenPoseRoutines.RemoveAt(0);
			
			// The routine drains its own copy: the next dialogue line clears and refills the shared list while a
			// slow secondary move may still be awaited here.
			_moveSecondaryPlayersRoutine = AdventureManager.StartQuestRoutine(MoveSecondaryPlayersRoutine(new List<Coroutine>(_movePlayerToListenPoseRoutines)));
			// Exits early once MoveSecondaryPlayersRoutine clears its field; after the timeout the
			// secondary moves keep running while dialogue proceeds.
			while (Time.time <= startTime + _maxMovePlayersToListenPosesTime) {
				if (_moveSecondaryPlayersRoutine != null) {
					yield return null;
				}
				else {
					break;	
				}
			}
		}

		// Clearing both fields lets the next dialogue start a fresh sequence.
		_moveSecondaryPlayersRoutine = null;
		_movePlayerToListenPoseRoutine = null;
	}

	/// <summary>
	/// RemoveAt(i--) keeps i at 0, so each pass waits on and removes the head of this private copy
	/// until it is empty.
	/// </summary>
	IEnumerator MoveSecondaryPlayersRoutine(List<Coroutine> movePlayerRoutines) {
		for (int i = 0; i < movePlayerRoutines.Count; i++) {
			if (movePlayerRoutines[i] != null) yield return movePlayerRoutines[i];
			movePlayerRoutines.RemoveAt(i--);
		}
		_moveSecondaryPlayersRoutine = null;
	}

	/// <summary>
	/// Inactive players skip the move but still get their lens updated. This quest's earlier
	/// requests on bottomControlLens are removed first, so at most one remains, and a false request
	/// is added when lockOnFinish is set.
	/// </summary>
	IEnumerator MovePlayerToListenPoseRoutine(Player player, PlayerNPCInput npc, bool lockOnFinish) {
		if (player.gameObject.activeInHierarchy) {
			yield return player.MovePlayerToListenPose(npc);	
		}
		
		player.GetInput().bottomControlLens.RemoveRequestsWithContext(this);
		if (lockOnFinish) player.GetInput().bottomControlLens.AddRequest(new LensHandle<bool>(this, false));
	}
	
	protected Coroutine WaitTillNearLocation(QuestLocation questLocation, QuestSubLocation subLocation = QuestSubLocation.Random) {
		return AdventureManager.StartQuestRoutine(WaitTillNearLocationRoutine(questLocation, subLocation));
	}
	/// <summary>
	/// Distance is checked before the first yield, so the routine ends at once if the lead player
	/// is already within _minNearDist; otherwise it rechecks once per frame.
	/// </summary>
	IEnumerator WaitTillNearLocationRoutine(QuestLocation questLocation, QuestSubLocation subLocation) {
		QuestLocationTag locationTag = AdventureManager.GetLocationTag(questLocation);
		QuestSubLocationTag subLocationTag = locationTag.GetSubLocationTag(subLocation);

		float focusDist = Vector3.Distance(GetLeadPlayer().transform.position, subLocationTag.transform.position);
		
		while (focusDist > _minNearDist) {
			yield return null;
			focusDist = Vector3.Distance(GetLeadPlayer().transform.position, subLocationTag.transform.position);
		}
	}
	protected Coroutine WaitTillNearNPC(PlayerNPCInput npc, bool showNPCWidget = true) {
		return AdventureManager.StartQuestRoutine(WaitTillNearNPCRoutine(npc, showNPCWidget));
	}
	/// <summary>
	/// Shows the "!" widget while waiting and hides it on arrival; distance is polled per frame as
	/// in the location wait.
	/// </summary>
	IEnumerator WaitTillNearNPCRoutine(PlayerNPCInput npc, bool showNPCWidget) {
		if (showNPCWidget) SetNPCWidgetActive(npc, true, "!");

		float focusDist = Vector3.Distance(GetLeadPlayer().transform.position, npc.transform.position);
		
		while (focusDist > _minNearDist) {
			yield return null;
			focusDist = Vector3.Distance(GetLeadPlayer().transform.position, npc.transform.position);
		}
		
		if (showNPCWidget) SetNPCWidgetActive(npc, false);
	}

	protected Coroutine WaitTillNearArenaEntrance(ArenaEntranceTag arenaEntranceTa) {
		return AdventureManager.StartQuestRoutine(WaitTillNearArenaEntranceRoutine(arenaEntranceTa));
	}
	IEnumerator WaitTillNearArenaEntranceRoutine(ArenaEntranceTag arenaEntranceTag) {
		float focusDist = Vector3.Distance(GetLeadPlayer().transform.position, arenaEntranceTag.transform.position);
		
		while (focusDist > _minNearArenaDist) {
			yield return null;
			focusDist = Vector3.Distance(GetLeadPlayer().transform.position, arenaEntranceTag.transform.position);
		}
	}

	public Coroutine SendNPCOffscreen(PlayerNPCInput npc, QuestLocation location) {
		return AdventureManager.StartQuestRoutine(SendNPCOffscreenRoutine(npc, location));
	}

	/// <summary>
	/// Picks an offscreen location by sortType and checks for a navmesh path from the NPC to a
	/// random sub-location. The NPC's position is snapped to the navmesh within 5 units when
	/// possible, and random locations are drawn until a path exists. Only the location is passed
	/// on, so GoToLocation picks its own sub-location.
	/// </summary>
	public Coroutine SendNPCOffscreen(PlayerNPCInput npc, LocationSortType sortType = LocationSortType.Random) {
		QuestLocationTag locationTag = AdventureManager.GetOffscreenLocationTag(sortType);
		
		while (true) {
			QuestSubLocationTag subLocationTag = locationTag.GetSubLocationTag(QuestSubLocation.Random);
			Vector3 npcPosition = npc.transform.position;
			if (NavMesh.SamplePosition(npcPosition, out _playerTargetPoseSampleHit, 5f, NavMesh.AllAreas)) {
				npcPosition = _playerTargetPoseSampleHit.position;
			}

			if (NavMesh.CalculatePath(npcPosition, subLocationTag.transform.position, NavMesh.AllAreas, _locationValidatePath)) {
				// We found a good path!
				break;
			}
			else {
				// Resample the location, this one has no path
				locationTag = AdventureManager.GetOffscreenLocationTag(LocationSortType.Random);
			}
		}
		
		return AdventureManager.StartQuestRoutine(SendNPCOffscreenRoutine(npc, locationTag.GetLocation()));
	}
	/// <summary>
	/// Ends once the NPC's mesh is no longer visible or maxTime (8 s) has passed, so the NPC may
	/// still be walking afterwards.
	/// </summary>
	IEnumerator SendNPCOffscreenRoutine(PlayerNPCInput npc, QuestLocation location, float maxTime = 8f) {
		Coroutine goToLocationRoutine = npc.GoToLocation(location, QuestSubLocation.Random);
		float startTime = Time.time;
		while (goToLocationRoutine != null && npc.GetPlayer().GetSkinnedMeshRenderer().isVisible && Time.time - startTime < maxTime) {
			yield return null;
		}
	}

	/// <summary>
	/// Quest routines run on AdventureManager, so the main routine is stopped explicitly here. NPC
	/// objects are destroyed and their widgets recycled along with the quest.
	/// </summary>
	void OnDestroy() {
		for (int i = 0; i < _npcs.Count; i++) {
			if (_npcs[i] != null) Destroy(_npcs[i].gameObject);	
		}
		foreach (KeyValuePair<PlayerNPCInput, WidgetTextFollowTarget> keyValuePair in _npcToWidgetMap) {
			if (keyValuePair.Value != null) keyValuePair.Value.Recycle();
		}
		_npcToWidgetMap.Clear();

		if (_questRoutine != null) {
			if (AdventureManager.DoesExist()) AdventureManager.instance.StopCoroutine(_questRoutine);
			_questRoutine = null;
		}
	}
}
