/*
 * Keeps the game's roster of players: the PlayerInfo records that outlive a match, the Player
 * objects now spawned, and the NPCs, all reached through static methods on the singleton instance.
 * Awake builds lookup maps by matching inspector-assigned prefab and sprite names to enum values.
 * The spawn methods use these maps to instantiate a character root, attach a payload and a skin
 * material, and add either manual or AI input. Update and the InControl attach and detach handlers
 * move input devices between PlayerInfos. A button press can take over a bot, and a reconnected
 * controller goes back to a player that lost one. Helpers cover team shuffles, free skins, the
 * lead player, input locking and console commands.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using InControl;

public class PlayerManager : Singleton<PlayerManager>
{
  public const int MaxPlayerCount = 8;

  /// <summary>
  /// Character prefabs; Awake picks each one by its GameObject name, which must be the
  /// CharacterType name followed by "Player".
  /// </summary>
  [SerializeField] PlayerPhysics[]
    _playerPhysicsPrefabs;

  [SerializeField] GameObject
    _playerPayloadPrefab,
    _npcPayloadPrefab;

  [SerializeField] HatTag[]
    _hatPrefabs;
  /// <summary>
  /// Hat sprites; Awake matches each by its asset name, which must equal a HatType name.
  /// </summary>
  [SerializeField] Sprite[]
    _hatSprites;

  /// <summary>
  /// Registered players in registration order, humans and AI alike, whether spawned or not;
  /// playerNumber is assigned from this list's count.
  /// </summary>
  List<PlayerInfo>
    _playerInfos = new List<PlayerInfo>();
  /// <summary>
  /// Snapshot of _playerInfos taken by CachePlayerInfos; it holds the same PlayerInfo objects, not
  /// copies.
  /// </summary>
  List<PlayerInfo>
    _previousPlayerInfos = new List<PlayerInfo>();
  /// <summary>
  /// Players in the current scene. Entries can become destroyed objects, which GetSpawnedPlayers
  /// prunes.
  /// </summary>
  List<Player>
    _spawnedPlayers = new List<Player>();
  /// <summary>
  /// NPCs are kept apart from _spawnedPlayers, since SpawnNPC registers only here.
  /// </summary>
  List<PlayerNPCInput>
    _npcs = new List<PlayerNPCInput>();

  Dictionary<CharacterType, Player>
    _characterPrefabMap = new Dictionary<CharacterType, Player>();

  [SerializeField] List<SkinData>
    _skinData = new List<SkinData>();

  Dictionary<HatType, Sprite>
    _hatSpriteMap = new Dictionary<HatType, Sprite>();

  List<SpawnPoint>
    _spawnPoints = new List<SpawnPoint>();

  /// <summary>
  /// Fifty three-letter names that RegisterAI draws from when naming bots.
  /// </summary>
  string[]
    _randomNameOptions = {
      "PLZ", "FOX", "ZOO", "OAT", "YIP", "DUD", "DAB", "GIR", "DIB", "GAL",
      "KIT", "KID", "LOL", "BOW", "LUV", "PAT", "PAL", "POM", "BAM", "ROO",
      "SON", "REX", "UMI", "BIB", "GUB", "NOM", "MOM", "MAM", "POW", "WEE",
      "GAR", "GOO", "PIP", "GUF", "NUB", "BUF", "DAD", "ZIP", "RIP", "BIT",
      "BOP", "BUD", "GIL", "PUP", "POP", "ZAP", "BOO", "FUZ", "WAD", "HOP"
    };

  public PlayerManager() { }

  public static List<PlayerInfo> GetPlayerInfos() {
    return instance._playerInfos;
  }
  public static bool PlayersLoaded() {
    return instance._playerInfos.Count > 0;
  }
  public static List<PlayerInfo> GetPreviousPlayerInfos() {
    return instance._previousPlayerInfos;
  }
  /// <summary>
  /// Walks forward and drops destroyed entries; the i-- makes the next element, which shifted into
  /// slot i, get checked. For example, with [A, destroyed, B], index 1 is removed and B is tested
  /// at index 1.
  /// </summary>
  public static List<Player> GetSpawnedPlayers() {
    for (int i = 0; i < instance._spawnedPlayers.Count; i++) {
      if (instance._spawnedPlayers[i] == null) {
        instance._spawnedPlayers.RemoveAt(i--);
      }
    }
    return instance._spawnedPlayers;
  }
  public static void RegisterSpawnedPlayer(Player player) {
    if (!instance._spawnedPlayers.Contains(player)) {
      instance._spawnedPlayers.Add(player);
    }
  }
  public static void DeregisterSpawnedPlayer(Player player) {
    instance._spawnedPlayers.Remove(player);
  }
  public static List<PlayerNPCInput> GetNPCs() {
    return instance._npcs;
  }
  /// <summary>
  /// Returns the first NPC whose info has the given character; with requireActive false, inactive
  /// NPCs match too. Returns null when none matches.
  /// </summary>
  public static PlayerNPCInput GetNPC(CharacterType character,
                                      bool requireActive) {
    for (int i = 0; i < instance._npcs.Count; i++) {
      if ((!requireActive || instance._npcs[i].gameObject.activeInHierarchy) &&
          instance._npcs[i].GetPlayer().GetInfo().character == character) {
        return instance._npcs[i];
      }
    }
    return null;
  }
  public static void RegisterNPC(PlayerNPCInput npc) {
    if (!instance._npcs.Contains(npc)) {
      instance._npcs.Add(npc);
    }
  }
  public static void DeregisterNPC(PlayerNPCInput npc) {
    instance._npcs.Remove(npc);
  }
  /// <summary>
  /// The Player sits on a child of the root, and the root holds PlayerPhysics, so this returns the
  /// object that gets instantiated. Characters whose prefab Awake did not find have no key, and the
  /// lookup throws.
  /// </summary>
  public static GameObject GetPlayerRootPrefab(CharacterType character) {
    return instance._characterPrefabMap[character].transform.parent.gameObject;
  }
  public static Player GetPlayerPrefab(CharacterType character) {
    return instance._characterPrefabMap[character];
  }
  public static List<SkinData> GetSkinData() {
    return instance._skinData;
  }
  /// <summary>
  /// Linear search for the first SkinData entry of that type; null if none.
  /// </summary>
  public static SkinData GetSkinData(SkinType skinType) {
    for (int i = 0; i < instance._skinData.Count; i++) {
      if (instance._skinData[i].GetSkinType() == skinType) {
        return instance._skinData[i];
      }
    }
    return null;
  }
  /// <summary>
  /// Maps each character to the SkinType of the same name. CharacterType.None and any unlisted
  /// value return null, and so does a listed type with no SkinData entry.
  /// </summary>
  public static SkinData GetDefaultSkinData(CharacterType character) {
    switch (character) {
      case CharacterType.Allie:
        return GetSkinData(SkinType.Allie);
      case CharacterType.BonBon:
        return GetSkinData(SkinType.BonBon);
      case CharacterType.Dirk:
        return GetSkinData(SkinType.Dirk);
      case CharacterType.Flop:
        return GetSkinData(SkinType.Flop);
      case CharacterType.Hedgie:
        return GetSkinData(SkinType.Hedgie);
      case CharacterType.Jaws:
        return GetSkinData(SkinType.Jaws);
      case CharacterType.Omnibus:
        return GetSkinData(SkinType.Omnibus);
      case CharacterType.Peck:
        return GetSkinData(SkinType.Peck);
      case CharacterType.Piotr:
        return GetSkinData(SkinType.Piotr);
      case CharacterType.Remmy:
        return GetSkinData(SkinType.Remmy);
      case CharacterType.Scout:
        return GetSkinData(SkinType.Scout);
      case CharacterType.Sniff:
        return GetSkinData(SkinType.Sniff);
      case CharacterType.Spit:
        return GetSkinData(SkinType.Spit);
      case CharacterType.Young:
        return GetSkinData(SkinType.Young);
    }
    return null;
  }
  /// <summary>
  /// First hat prefab whose hatType matches, or null.
  /// </summary>
  public static HatTag GetHatsPrefab(HatType hatType) {
    for (int i = 0; i < instance._hatPrefabs.Length; i++) {
      if (instance._hatPrefabs[i].hatType == hatType) {
        return instance._hatPrefabs[i];
      }
    }
    return null;
  }
  /// <summary>
  /// None maps to null because Awake adds it explicitly. Random and any type without a matching
  /// sprite have no key, so the lookup throws.
  /// </summary>
  public static Sprite GetHatSprite(HatType hatType) {
    return instance._hatSpriteMap[hatType];
  }
  public static List<SpawnPoint> GetSpawnPoints() {
    return instance._spawnPoints;
  }
  public static string GetRandomName() {
    return WadeUtils.Random(instance._randomNameOptions);
  }

  /// <summary>
  /// Runs once before the static lookups are used. Any character or hat without a matching asset
  /// name is left out of its map. Each enum value is visited once, so Dictionary.Add sees no
  /// duplicate key.
  /// </summary>
  void Awake() {
    float startTime = Time.realtimeSinceStartup;
    foreach (CharacterType character in
             System.Enum.GetValues(typeof(CharacterType))) {
      if (character == CharacterType.None) {
        continue;
      }
      string name = character.ToString() + "Player";
      for (int i = 0; i < _playerPhysicsPrefabs.Length; i++) {
        if (_playerPhysicsPrefabs[i].gameObject.name == name) {
          Player prefab = _playerPhysicsPrefabs[i].GetPlayer();
          // Writes the character into the prefab's own info so the prefab carries the key it is
          // stored under.
          prefab.GetInfo().character = character;
          _characterPrefabMap.Add(prefab.GetInfo().character, prefab);
          break;
        }
      }
    }

    foreach (HatType hatType in
             System.Enum.GetValues(typeof(HatType))) {
      if (hatType == HatType.None
          || hatType == HatType.Random) {
        continue;
      }
      string name = hatType.ToString();
      for (int i = 0; i < _hatSprites.Length; i++) {
        if (_hatSprites[i].name == name) {
          _hatSpriteMap.Add(hatType, _hatSprites[i]);
          break;
        }
      }
    }
    // Added after the loop, because the loop skips None.
    _hatSpriteMap.Add(HatType.None, null);
    Debug.Log("Player Manager Setup Time: " +
              (Time.realtimeSinceStartup - startTime));
  }

  /// <summary>
  /// The InControl events are static, so the handlers are removed again in OnDisable; otherwise a
  /// disabled or destroyed manager would still receive device changes.
  /// </summary>
  void OnEnable() {
    InputManager.OnDeviceAttached +=
        OnDeviceAttached;
    InputManager.OnDeviceDetached +=
        OnDeviceDetached;
  }
  void OnDisable() {
    InputManager.OnDeviceAttached -=
        OnDeviceAttached;
    InputManager.OnDeviceDetached -=
        OnDeviceDetached;
  }

  /// <summary>
  /// Handles drop-in joins only during a started match, the overworld, or arcade mode select.
  /// </summary>
  void Update() {
    GameStateGameMode gameModeState =
        GameManager.GSM.GetStackedState<GameStateGameMode>();
    bool inGame = gameModeState && gameModeState.GetStartedMatch();
    bool inAdventure = GameManager.GSM.IsInState(GameStateType.Overworld);
    bool inArcade = GameManager.GSM.IsInState(GameStateType.ArenaModeSelect);

    if (inGame || inAdventure || inArcade) {
      // Check for joins
      InputDevice activeDevice = InputManager.ActiveDevice;
      // The press counts as a join only if the device is not already on some PlayerInfo.
      if (activeDevice.Action1.WasPressed && !GetPlayerInfo(activeDevice)) {
        // Assign the input to the AI
        int minPlayerNumber = 10000;
        Player minPlayer = null;
        for (int i = 0; i < _spawnedPlayers.Count; i++) {
          Player player = _spawnedPlayers[i];
          {
            if (player.GetInfo().inputDevice == null &&
                player.GetInfo().playerNumber < minPlayerNumber) {
              minPlayerNumber = player.GetInfo().playerNumber;
              minPlayer = player;
            }
          }
        }
        if (minPlayer) {
          minPlayer.GetInfo().inputDevice = activeDevice;
          // The manual input's Awake makes it the player's input, so the bot input is kept here
          // for its lenses to be copied below; Destroy removes it at the end of the frame.
          PlayerInput botInput = minPlayer.GetInput();
          Destroy(botInput);
          // Gives the joining player the first platform save that no registered PlayerInfo already
          // uses; if every save is taken, saveData is left as it was.
          List<PlayerSave> playerSaves =
              PlatformServices.GetPlayerSaves();
          for (int i = 0; i < playerSaves.Count; i++) {
            bool used = false;
            for (int j = 0; j < _playerInfos.Count; j++) {
              if (_playerInfos[j].saveData == playerSaves[i]) {
                used = true;
                break;
              }
            }
            if (!used) {
              minPlayer.GetInfo().saveData = playerSaves[i];
              break;
            }
          }
          PlayerManualInput manualInput =
            minPlayer.transform.parent.AddComponent<PlayerManualInput>();
          // Copying the four lenses keeps any lock or control requests that were on the bot, such
          // as those from SetPlayersLocked.
          manualInput.topControlLens = botInput.topControlLens;
          manualInput.bottomControlLens = botInput.bottomControlLens;
          manualInput.fullControlLens = botInput.fullControlLens;
          manualInput.flipSticksLens = botInput.flipSticksLens;
        }
      }
    }
  }

  /// <summary>
  /// Finds the spawned player whose head, projected to the screen, is nearest the touch, and
  /// measures that distance in pixels divided by screen width.
  /// </summary>
  void TryFacePush(Vector2 touchPos) {
    float minSqrMag = Mathf.Infinity;
    Player minPlayer = null;
    Vector2 minScreenPos = Vector2.zero;
    for (int i = 0; i <_spawnedPlayers.Count; i++) {
      Vector3 head = _spawnedPlayers[i].GetBoneLocationTag(
        BoneLocation.Head).transform.position;
      Vector2 screenPos =
          CameraManager.instance.camera.WorldToScreenPoint(head);
      var sqrMag = (touchPos - screenPos).magnitude;
      if (sqrMag < minSqrMag) {
        minSqrMag = sqrMag;
        minPlayer = _spawnedPlayers[i];
        minScreenPos = screenPos;
      }
    }
    // Example: on a 1000-pixel-wide screen, a touch 50 pixels from a head gives 0.05. With a
    // threshold of 0.1, the curve is sampled at 0.5, and the push is scaled by one minus that
    // value.
    if (minSqrMag / Screen.width <
        Tweakables.Player.touchMinScreenDist) {
      float pushMod = 1.0f - Tweakables.Common.slowInCurve.
          Evaluate(minSqrMag / Screen.width /
                   Tweakables.Player.touchMinScreenDist);
      // The negated offset runs from the head toward the touch. It goes through the camera's
      // InverseTransformDirection and is clamped to length 1 before the side force scales it. A
      // push along the camera's forward axis is then added, and the sum is applied as one impulse.
      Vector2 rawSideDir = (minScreenPos - touchPos) / Screen.width;
      Vector3 pushDir = Vector3.ClampMagnitude(
        CameraManager.instance.transform.
            InverseTransformDirection(-rawSideDir),
        1.0f) * Tweakables.Player.touchPushSideForce;
      pushDir += CameraManager.instance.transform.forward *
                 Tweakables.Player.touchPushDepthForce;
      minPlayer.GetPhysics().GetSausage().rigidbody.
          AddForce(pushDir * pushMod, ForceMode.Impulse);
    }
  }

  public void RegisterSpawnPoint(SpawnPoint spawnPoint) {
    if (!_spawnPoints.Contains(spawnPoint)) {
      _spawnPoints.Add(spawnPoint);
    }
  }
  public bool DeregisterSpawnPoint(SpawnPoint spawnPoint) {
    return _spawnPoints.Remove(spawnPoint);
  }

  public static bool HasPlayerCache() {
    return instance._previousPlayerInfos.Count > 0;
  }

  /// <summary>
  /// Replaces the cache with the current roster, so a later LoadCachedPlayerInfos can restore it.
  /// </summary>
  public static void CachePlayerInfos() {
    instance._previousPlayerInfos.Clear();
    instance._previousPlayerInfos.AddRange(instance._playerInfos);
  }
  /// <summary>
  /// Restores the roster and then empties the cache, so HasPlayerCache returns false afterwards.
  /// </summary>
  public static void LoadCachedPlayerInfos() {
    instance._playerInfos.Clear();
    instance._playerInfos.AddRange(instance._previousPlayerInfos);
    instance._previousPlayerInfos.Clear();
  }
  public static void ClearPlayersAndCache() {
    instance._playerInfos.Clear();
    instance._previousPlayerInfos.Clear();
  }

  /// <summary>
  /// Each element's sort key compares two fresh random floats, so it is -1, 0 or 1. OrderBy is
  /// stable, so this regroups the list by those keys. Alternating indices then split the teams:
  /// five players give Red three and Blue two.
  /// </summary>
  public void ShuffleTwoTeams() {
    _playerInfos = _playerInfos.OrderBy(pi => UnityEngine.Random.value.CompareTo(UnityEngine.Random.value)).ToList<PlayerInfo>();
    for (int i = 0; i < _playerInfos.Count; i++) {
      _playerInfos[i].teamID = (i % 2) == 0 ? TeamID.Red : TeamID.Blue;
    }
  }

  /// <summary>
  /// Index modulo four gives TeamID values 0 to 3, so six players fill teams 0, 1, 2, 3, 0, 1.
  /// </summary>
  public void ShuffleFourTeams() {
    _playerInfos = _playerInfos.OrderBy(pi => UnityEngine.Random.value.CompareTo(UnityEngine.Random.value)).ToList<PlayerInfo>();
    for (int i = 0; i < _playerInfos.Count; i++) {
      _playerInfos[i].teamID = (TeamID)(i % 4);
    }
  }

  /// <summary>
  /// Every player gets its own TeamID equal to its shuffled index.
  /// </summary>
  public void ShuffleFullRandomTeams() {
    _playerInfos = _playerInfos.OrderBy(pi => UnityEngine.Random.value.CompareTo(UnityEngine.Random.value)).ToList<PlayerInfo>();
    for (int i = 0; i < _playerInfos.Count; i++) {
      _playerInfos[i].teamID = (TeamID)i;
    }
  }

  /// <summary>
  /// A skin is free when the game save has it unlocked and no registered PlayerInfo holds an equal
  /// SkinData.
  /// </summary>
  public static List<SkinData> GetAllUnusedUnlockedSkins() {
    List<SkinType> unlockedSkins =
        PlatformServices.GetGameSave().GetUnlockedSkinTypes();
    List<SkinData> freeSkins = new List<SkinData>();
    for (int i = 0; i < instance._skinData.Count; i++) {
      SkinData skinData = instance._skinData[i];
      if (unlockedSkins.Contains(skinData.GetSkinType())) {
        bool used = false;
        for (int j = 0; j < instance._playerInfos.Count; j++) {
          PlayerInfo playerInfo = instance._playerInfos[j];
          if (playerInfo.skinData && skinData.Equals(playerInfo.skinData)) {
            used = true;
          }
        }
        if (!used) {
          freeSkins.Add(skinData);
        }
      }
    }
    return freeSkins;
  }
  /// <summary>
  /// Callers need at least one free skin; with an empty list, Random.Range(0, 0) yields 0 and
  /// indexing fails.
  /// </summary>
  public static SkinData GetRandomUnusedUnlockedSkin() {
    List<SkinData> freeSkins = GetAllUnusedUnlockedSkins();
    return freeSkins[Random.Range(0, freeSkins.Count)];
  }

  /// <summary>
  /// Searches spawned players first and then NPCs. NPCs are not in _spawnedPlayers, so without the
  /// second loop their bodies would have no owner. Returns null for a body no player contains.
  /// </summary>
  public static Player GetRigidbodyOwner(Rigidbody rb) {
    for (int i = 0; i < instance._spawnedPlayers.Count; i++) {
      Rigidbody[] playerRBs = instance._spawnedPlayers[i].GetPhysics().GetContainedRBs();
      for (int j = 0; j < playerRBs.Length; j++) {
        if (rb == playerRBs[j]) {
          return instance._spawnedPlayers[i];
        }
      }
    }
    for (int i = 0; i < instance._npcs.Count; i++) {
      Rigidbody[] playerRBs = instance._npcs[i].GetPlayer().GetPhysics().GetContainedRBs();
      for (int j = 0; j < playerRBs.Length; j++) {
        if (rb == playerRBs[j]) {
          return instance._npcs[i].GetPlayer();
        }
      }
    }
    return null;
  }

  /// <summary>
  /// When there is no lead player, passing null returns true.
  /// </summary>
  public static bool IsLeadPlayer(Player player) {
    return GetLeadPlayer() == player;
  }

  public static bool HasLeadPlayer() {
    if (instance._spawnedPlayers.Count == 0) {
      return false;
    }
    for (int i = 0; i < instance._spawnedPlayers.Count; i++) {
      if (instance._spawnedPlayers[i].GetInfo().IsHuman()) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// The lead is the human spawned player with the lowest playerNumber; bots are ignored. With
  /// humans numbered 3 and 1, player 1 leads. Returns null when no human is spawned.
  /// </summary>
  public static Player GetLeadPlayer() {
    if (instance._spawnedPlayers.Count == 0) {
      return null;
    }
    int? minIndex = null;
    int min = int.MaxValue;
    var spawnedPlayers = instance._spawnedPlayers;
    for (int i = 0; i < spawnedPlayers.Count; i++) {
      if (spawnedPlayers[i].GetInfo().IsHuman()) {
        if (spawnedPlayers[i].GetInfo().playerNumber < min) {
          minIndex = i;
          min = spawnedPlayers[i].GetInfo().playerNumber;
        }
      }
    }
    return minIndex.HasValue ? spawnedPlayers[minIndex.Value] : null;
  }

  /// <summary>
  /// Requests are tied to a context: each call first removes that context's earlier request, so
  /// repeat calls do not stack. Unlocking only removes it, and locks held by other contexts stay in
  /// place.
  /// </summary>
  public static void SetPlayersLocked(bool setLocked, object context) {
    var players = GetSpawnedPlayers();
    for (int i = 0; i < players.Count; i++) {
      players[i].GetInput().bottomControlLens.RemoveRequestsWithContext(context);
      if (setLocked) {
        players[i].GetInput().bottomControlLens.AddRequest(new LensHandle<bool>(context, false));
      }
    }
  }

  /// <summary>
  /// Prefers a player that lost its device and last had this device's GUID. Failing that, it takes
  /// the first player that once had input and now has none. A device matching neither is not
  /// claimed here; joins go through Update.
  /// </summary>
  void OnDeviceAttached(InputDevice inputDevice) {
    PlayerInfo matchedPlayerInfo = null;
    for (int i = 0; i < _playerInfos.Count; i++) {
      if ((!_playerInfos[i].HasInputDevice()) && _playerInfos[i].GetOnceHadInput() &&
          _playerInfos[i].GetPrevInputGUI() == inputDevice.GUID) {
        matchedPlayerInfo = _playerInfos[i];
        break;
      }
    }
    if (!matchedPlayerInfo) {
      for (int i = 0; i < _playerInfos.Count; i++) {
        if ((!_playerInfos[i].HasInputDevice()) && _playerInfos[i].GetOnceHadInput()) {
          matchedPlayerInfo = _playerInfos[i];
          break;
        }
      }
    }
    if (matchedPlayerInfo) {
      matchedPlayerInfo.inputDevice = inputDevice;
      // The info may belong to no spawned player, for example between matches; then only the
      // record gets the device.
      Player player = GetSpawnedPlayers().FirstOrDefault(p => p.GetInfo() == matchedPlayerInfo);
      if (player) {
        player.GetInput().ResetInputs();
      }
    }
  }
  /// <summary>
  /// Only the first holder of the device is cleared. A spawned player also gets its inputs reset;
  /// an unspawned info only loses the device.
  /// </summary>
  void OnDeviceDetached(InputDevice inputDevice) {
    for (int i = 0; i < _spawnedPlayers.Count; i++) {
      if (_spawnedPlayers[i].GetInfo().HasInputDevice() &&
          (_spawnedPlayers[i].GetInfo().inputDevice == inputDevice)) {
        _spawnedPlayers[i].GetInfo().inputDevice = null;
        _spawnedPlayers[i].GetInput().ResetInputs();
        return;
      }
    }
    for (int i = 0; i < _playerInfos.Count; i++) {
      if (_playerInfos[i].HasInputDevice() &&
          (_playerInfos[i].inputDevice == inputDevice)) {
        _playerInfos[i].inputDevice = null;
        return;
      }
    }
  }

  /// <summary>
  /// Returns the existing info for the device, or appends a new one whose playerNumber is the
  /// current count. That number equals the list index only while nothing has been removed.
  /// </summary>
  public static PlayerInfo RegisterDevice(InputDevice inputDevice) {
    for (int i = 0; i < instance._playerInfos.Count; i++) {
      PlayerInfo playerInfo = instance._playerInfos[i];
      if (playerInfo.inputDevice == inputDevice) {
        // Player device already registered
        return playerInfo;
      }
    }

    // New device, create a PlayerInfo
    PlayerInfo newInfo = new PlayerInfo(inputDevice, instance._playerInfos.Count);
    instance._playerInfos.Add(newInfo);
    return newInfo;
  }
  /// <summary>
  /// Removes only the first info holding the device; nothing is destroyed in the scene.
  /// </summary>
  public static void DeregisterDevice(InputDevice inputDevice) {
    for (int i = 0; i < instance._playerInfos.Count; i++) {
      PlayerInfo playerInfo = instance._playerInfos[i];
      if (playerInfo.inputDevice == inputDevice) {
        instance._playerInfos.Remove(playerInfo);
        return;
      }
    }
  }

  /// <summary>
  /// Draws random names until none matches a registered short name. The new info is not in the list
  /// yet, so its own name is never compared.
  /// </summary>
  public static PlayerInfo RegisterAI() {
    PlayerInfo newInfo = new PlayerInfo(null, instance._playerInfos.Count);
    string name = newInfo.GetShortName();
    bool nameUsed;
    do {
      name = GetRandomName();
      nameUsed = false;
      List<PlayerInfo> playerInfos = GetPlayerInfos();
      for (int i = 0; i < playerInfos.Count; i++) {
        if (playerInfos[i].GetShortName() == name) {
          // Invalid AI name because it is already used
          nameUsed = true;
          break;
        }
      }
    } while (nameUsed);
    newInfo.nameOverride = name;
    instance._playerInfos.Add(newInfo);
    return newInfo;
  }
  /// <summary>
  /// Re-adds an existing AI info, ignoring duplicates; its playerNumber and name are kept.
  /// </summary>
  public static void RegisterAI(PlayerInfo playerInfo) {
    if (!instance._playerInfos.Contains(playerInfo)) {
      instance._playerInfos.Add(playerInfo);
    }
  }
  public static void DeregisterAI(PlayerInfo playerInfo) {
    if (playerInfo) {
      instance._playerInfos.Remove(playerInfo);
    }
  }
  /// <summary>
  /// The i-- keeps the element that shifts into slot i from being skipped when adjacent NPC infos
  /// are removed.
  /// </summary>
  public static void ClearNPCAI() {
    for (int i = 0; i < instance._playerInfos.Count; i++) {
      if (instance._playerInfos[i].npc) {
        instance._playerInfos.RemoveAt(i--);
      }
    }
  }
  public static PlayerInfo GetPlayerInfo(InputDevice inputDevice) {
    for (int i = 0; i < instance._playerInfos.Count; i++) {
      PlayerInfo playerInfo = instance._playerInfos[i];
      if (playerInfo.inputDevice == inputDevice) {
        // Player device already registered
        return playerInfo;
      }
    }
    return null;
  }

  /// <summary>
  /// Destroys each spawned player's root object, the one holding PlayerPhysics. NPCs and the cached
  /// roster are left alone.
  /// </summary>
  public static void ClearPlayerInfos() {
    instance._playerInfos.Clear();
    for (int i = 0; i < instance._spawnedPlayers.Count; i++) {
      Destroy(instance._spawnedPlayers[i].GetPhysics().gameObject);
    }
    instance._spawnedPlayers.Clear();
  }

  /// <summary>
  /// A null inputDevice marks a bot, which gets AI chosen by gameStateType; any device gets manual
  /// input on the root. Registration comes last, once input is attached.
  /// </summary>
  public static Player SpawnPlayer(PlayerInfo playerInfo,
                                   Transform parent,
                                   GameStateType gameStateType = GameStateType.NONE) {
    Player player = _SpawnPlayerInternal(playerInfo, parent);
    // Add input
    if (playerInfo.inputDevice == null) {
      // CPU Player
      AssignAIForMode(player, gameStateType);
    } else {
      // Any InputDevice including KeyboardMouse
      player.transform.parent.gameObject.AddComponent<PlayerManualInput>();
    }
    RegisterSpawnedPlayer(player);
    return player;
  }
  /// <summary>
  /// Dummies get generic AI and are never registered, so the roster queries and GetRigidbodyOwner
  /// do not see them.
  /// </summary>
  public static Player SpawnDummyPlayer(PlayerInfo playerInfo) {
    Player player = _SpawnPlayerInternal(playerInfo);
    AssignAIForMode(player, GameStateType.NONE);
    return player;
  }

  /// <summary>
  /// playerInfo.skinData must be set: its character picks the prefab, and its material skins the
  /// mesh. Only when the menu is skipped does a missing skin get replaced with a random free one.
  /// </summary>
  static Player _SpawnPlayerInternal(PlayerInfo playerInfo,
                                     Transform parent = null) {
    if (SausageSoccerPrefs.skipMenu && playerInfo.skinData == null) {
      playerInfo.skinData = GetRandomUnusedUnlockedSkin();
    }
    Player player = Instantiate<GameObject>(
      GetPlayerRootPrefab(playerInfo.skinData.GetCharacter())).
            GetComponentInChildren<Player>();
    player.SetInfo(playerInfo);
    PlayerPhysics playerPhysics = player.transform.parent.GetComponent<PlayerPhysics>();
    // The root is named after playerNumber; with a parent, it also takes the parent's position and
    // rotation.
    playerPhysics.gameObject.name = "Player" + playerInfo.playerNumber;
    if (parent) {
      playerPhysics.transform.SetParent(parent);
      playerPhysics.transform.SetPositionAndRotation(parent.position, parent.rotation);
    }
    // Instantiate payload
    GameObject newPayload = Instantiate<GameObject>(
      instance._playerPayloadPrefab);
    newPayload.transform.SetParent(playerPhysics.transform);
    // Resets the payload's local position, rotation and scale so it lines up with the root.
    WadeUtils.ResetLocals(newPayload.transform, WadeUtils.ResetType.PositionRotationScale);
    newPayload.GetComponent<PlayerPayload>().SetPlayer(player);
    // Setup skin
    player.GetSkinnedMeshRenderer().sharedMaterial = playerInfo.skinData.GetMaterial();
    return player;
  }

  /// <summary>
  /// The npc flag is set before spawning so ClearNPCAI can find this info later. NPCs are
  /// registered in _npcs only.
  /// </summary>
  public static PlayerNPCInput SpawnNPC(PlayerInfo playerInfo, Transform parent = null) {
    playerInfo.npc = true;
    Player player = _SpawnPlayerInternal(playerInfo, parent);
    player.transform.parent.gameObject.name =
        "NPC" + playerInfo.skinData.GetCharacter().ToString();
    // Moves the hat cache under the adventure manager, so this needs AdventureManager.instance to
    // exist.
    player.GetHatCache().SetParent(AdventureManager.instance.transform);
    // Instantiate NPC payload
    GameObject newPayload = Instantiate(
      instance._npcPayloadPrefab);
    newPayload.transform.SetParent(player.transform.parent);
    WadeUtils.ResetLocals(newPayload.transform, WadeUtils.ResetType.PositionRotationScale);
    // Add NPC input
    PlayerNPCInput npcInput = player.transform.parent.gameObject.AddComponent<PlayerNPCInput>();
    RegisterNPC(npcInput);
    return npcInput;
  }

  /// <summary>
  /// Adds the AI component for the mode; any other mode, including NONE, gets the base
  /// PlayerAIInput.
  /// </summary>
  public static void AssignAIForMode(Player inPlayer, GameStateType inGameModeType) {
    switch (inGameModeType) {
      case GameStateType.Soccer:
        inPlayer.transform.parent.gameObject.AddComponent<PlayerAISoccer>();
        break;
      case GameStateType.CaptureTheFlag:
        inPlayer.transform.parent.gameObject.AddComponent<PlayerAICaptureTheFlag>();
        break;
      case GameStateType.Coinz:
        inPlayer.transform.parent.gameObject.AddComponent<PlayerAICoinz>();
        break;
      case GameStateType.Sumo:
        inPlayer.transform.parent.gameObject.AddComponent<PlayerAISumo>();
        break;
      case GameStateType.PaintBall:
        inPlayer.transform.parent.gameObject.AddComponent<PlayerAIPaint>();
        break;
      case GameStateType.Overworld:
        inPlayer.transform.parent.gameObject.AddComponent<PlayerAIOverworld>();
        break;
      default:
        inPlayer.transform.parent.gameObject.AddComponent<PlayerAIInput>();
        break;
    }
    // With bot logic off, the root's PlayerAIInput component is found and disabled, so the bot
    // stays idle.
    if (!SausageSoccerPrefs.enableBotLogic) {
      inPlayer.transform.parent.gameObject.GetComponent<PlayerAIInput>().enabled = false;
      return;
    }
  }

  public static List<Player> SpawnPlayersOnTeams(List<PlayerInfo> playerInfos,
                                                 Dictionary<TeamID, TeamSpawn> teamSpawns,
                                                 GameStateType gameStateType) {
    // Assignment is by position: the nth info, sorted by team and then playerNumber, takes the nth
    // spawn point in TeamID order. Teams line up only when each team has as many infos as its
    // TeamSpawn has points.
    List<PlayerInfo> sortedPlayerInfos = playerInfos.OrderBy(pi =>
      pi.teamID).ThenBy(pi => pi.playerNumber).ToList<PlayerInfo>();
    List<KeyValuePair<TeamID, TeamSpawn>> sortedTeamSpawns = teamSpawns.OrderBy(kvp => kvp.Key).ToList();
    List<Player> spawnedPlayers = new List<Player>();
    int index = 0;
    foreach (var teamSpawnKV in sortedTeamSpawns) {
      var teamSpawn = teamSpawnKV.Value;
      foreach (var spawnPoint in teamSpawn.spawnPoints) {
        var pi = sortedPlayerInfos[index];
        if (pi) {
          Player spawnedPlayer =
              SpawnPlayer(pi, spawnPoint.transform, gameStateType);
          // Humans and bots get different camera follow weights. Each player is registered with
          // the camera, scores and notifications before the spawn event is sent.
          CameraManager.RegisterFollowActor(spawnedPlayer,
                                            pi.IsHuman() ? Tweakables.AI.humanCameraWeightMod :
                                                           Tweakables.AI.aiCameraWeightMod);
          ScoreManager.RegisterPlayer(spawnedPlayer);
          UIManager.GetPanel<PanelGameNotifications>().RegisterPlayer(spawnedPlayer);
          GameEvents.Dispatch<GameEventPlayerSpawned>(GameEventPlayerSpawned.Create(spawnedPlayer));
          spawnedPlayers.Add(spawnedPlayer);
          index++;
        }
      }
    }
    return spawnedPlayers;
  }

  /// <summary>
  /// Kills every active player as a death in play does (Kill also deregisters it).
  /// </summary>
  [Tilde.ConsoleCommand("killplayers", "Kill all active players.")]
  public static void KillPlayers() {
    // Finds every active PlayerPhysics in the scene, so NPCs and dummies are killed too, not just
    // the registered players.
    var playerPhysicsArray = GameObject.FindObjectsOfType<PlayerPhysics>();
    foreach (var playerPhysics in playerPhysicsArray) {
      playerPhysics.GetPlayer().Kill();
    }
  }

  [Tilde.ConsoleCommand("toggleai", "Toggle whether AI are active.")]
  public static void ToggleAI() {
    // The new state is the opposite of the first AI found, and every AI is set to it, even when
    // their states differ.
    var playerAIArray = GameObject.FindObjectsOfType<PlayerAIInput>();
    if (playerAIArray.Length > 0) {
      bool enabled = !playerAIArray[0].enabled;
      foreach (var playerAI in playerAIArray) {
        playerAI.enabled = enabled;
        playerAI.ResetInputs();
      }
    }
  }

  /// <summary>
  /// Unlike ToggleAI, sets an explicit state and calls ResetInputs on every AI.
  /// </summary>
  public static void SetAIActive(bool setActive) {
    var playerAIArray = GameObject.FindObjectsOfType<PlayerAIInput>();
    if (playerAIArray.Length > 0) {
      foreach (var playerAI in playerAIArray) {
        playerAI.enabled = setActive;
        playerAI.ResetInputs();
      }
    }
  }
}
