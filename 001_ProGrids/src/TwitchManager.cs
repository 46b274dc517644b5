/*
 * Turns chat messages from a joined channel into game actions. OnChatMessage reads the first word
 * as a command and finds a public method of this class with that name. It converts the remaining
 * words into that method's arguments and invokes it, subject to a per-chatter cooldown. Commands
 * spawn prefabs near the camera focus, change hats, change gravity, add match time, or queue arena
 * and mode requests. GetRequestedArena and GetRequestedMode pick one queued request at random and
 * then clear the queue. Update runs only while the spawn cooldown meter is filling.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Collections;

using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;

public class TwitchManager : Singleton<TwitchManager> {
	[SerializeField]
	private TwitchChatClient _chatClient;
	[SerializeField, FormerlySerializedAs("_spawnables")]
	private List<GameObject> _airSpawnables = new List<GameObject>();
	[SerializeField]
	private List<GameObject> _groundSpawnables = new List<GameObject>();
	[SerializeField]
	private float _maxSpawnRange = 5f;
	/// <summary>
	/// Filled in Start from both spawnable lists and keyed by upper-case prefab name, so Spawn
	/// matches names regardless of case.
	/// </summary>
	private Dictionary<string, GameObject> _nameToSpawnableMap = new Dictionary<string, GameObject>();
	[SerializeField]
	private GameObject _spikesPrefab;
	[SerializeField]
	private int _maxSpawnedGOs = 10;
	/// <summary>
	/// Holds spawned objects oldest first; once it reaches _maxSpawnedGOs, the first entry is
	/// shrunk away to make room.
	/// </summary>
	private List<GameObject> _spawnedGOs = new List<GameObject>();
	[SerializeField]
	private float _spawnTweenTime = 0.3f;
	[SerializeField]
	private Dictionary<string, float> _chatterToTimeMap = new Dictionary<string, float>();
	private HashSet<string> _allChatters = new HashSet<string>();
	[SerializeField]
	private int _maxTimeAdded = 60;
	private int _timeAdded;
	/// <summary>
	/// Holds the chatters who have already added time in the current match; it is cleared when the
	/// match exits.
	/// </summary>
	private HashSet<string> _chatterTimeAdders = new HashSet<string>();
	[SerializeField]
	private float _spawnCooldownTime = 5f;
	private float _lastSpawnTime;
	[SerializeField]
	private PanelTwitch _twitchPanel;
	private string _lastChatterName = string.Empty;
	private string _lastChatterColor = string.Empty;
	private List<GameScenes> _arenaRequests = new List<GameScenes>();
	private List<GameStateType> _modeRequests = new List<GameStateType>();
	private MethodInfo[] _chatCommands;
	private Vector3 _initGravity = Vector3.zero;
	private List<MethodInfo> _matchingCommands = new List<MethodInfo>();

	public static TwitchChatClient GetChatClient() {
		return instance._chatClient;
	}

	/// <summary>
	/// Returns one queued arena at random, or None when nothing is queued. The queue is cleared
	/// either way, so each batch of requests is used once.
	/// </summary>
	public static GameScenes GetRequestedArena() {
		GameScenes requestedArena = GameScenes.None;
		if (instance._arenaRequests.Count > 0) {
			requestedArena = instance._arenaRequests.Random();
		}
		instance._arenaRequests.Clear();
		return requestedArena;
	}

	public static GameStateType GetRequestedMode() {
		GameStateType requestedGameState = GameStateType.NONE;
		if (instance._modeRequests.Count > 0) {
			requestedGameState = instance._modeRequests.Random();
		}
		instance._modeRequests.Clear();
		return requestedGameState;
	}

	private void Start() {
		// Gravity is captured here so the gravity commands can restore it later.
		_initGravity = Physics.gravity;
		_chatClient.AddChannelJoinedListener(OnChannelJoined);
		_chatClient.AddChatListener(OnChatMessage);
		for (int i = 0; i < _groundSpawnables.Count; i++) {
			// Dictionary.Add throws if two spawnables have the same name when case is ignored.
			_nameToSpawnableMap.Add(_groundSpawnables[i].name.ToUpper(), _groundSpawnables[i]);
		}
		for (int i = 0; i < _airSpawnables.Count; i++) {
			_nameToSpawnableMap.Add(_airSpawnables[i].name.ToUpper(), _airSpawnables[i]);
		}
		// Only public methods declared on this class, and overloads are told apart only by argument
		// count.
		_chatCommands = typeof(TwitchManager).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
		// Update stays off until a spawn turns it on.
		this.enabled = false;
	}

	private void Update() {
		// The meter fraction rises from 0 at a spawn to 1 after _spawnCooldownTime. For example,
		// 2.5 s into a 5 s cooldown gives 0.5.
		_twitchPanel.UpdateCooldownMeter((Time.time - _lastSpawnTime) / _spawnCooldownTime);
		if (Time.time > _lastSpawnTime + _spawnCooldownTime) {
			this.enabled = false;
		}
	}

	public void OnChannelJoined(string channelName) {
		_twitchPanel.ShowNotification(string.Format("Joined: {0}", channelName));
	}

	public void OnChatMessage(ref TwitchChatter.TwitchChatMessage msg) {
		if (msg.type == TwitchChatter.TwitchChatMessage.TwitchChatMessageType.Chat) {
			_lastChatterName = msg.userName;
			_lastChatterColor = msg.userNameColor;
			if (!_allChatters.Contains(msg.userName)) {
				_allChatters.Add(msg.userName);
			}
			float lastChatterTime = 0f;
			// A chatter who has run a command must wait out the cooldown before running another.
			if (!_chatterToTimeMap.TryGetValue(_lastChatterName, out lastChatterTime) || Time.time > lastChatterTime + _spawnCooldownTime) {
				// The entry is removed here and written again only when a command actually runs.
				// So a message that matches no command does not restart the chatter's cooldown.
				_chatterToTimeMap.Remove(_lastChatterName);
				string[] chatString = msg.chatMessagePlainText.Split(' ');
				if (chatString.Length > 0) {
					_matchingCommands.Clear();
					for (int i = 0; i < _chatCommands.Length; i++) {
						// Name matching ignores case, and a method qualifies only if the message
						// has more words than the method has parameters. For example, "spawn crate
						// 2 3" has four words, so both Spawn(string) and Spawn(string, float,
						// float) match.
						if (_chatCommands[i].Name.ToUpper() == chatString[0].ToUpper() && _chatCommands[i].GetParameters().Length < chatString.Length) {
							_matchingCommands.Add(_chatCommands[i]);
						}
					}
					// Methods with the most parameters sort first, so in that example the
					// three-parameter Spawn is the one invoked.
					_matchingCommands.Sort(delegate (MethodInfo x, MethodInfo y) {
						return y.GetParameters().Length.CompareTo(x.GetParameters().Length);
					});
					if (_matchingCommands.Count > 0) {
						ParameterInfo[] parameters = _matchingCommands[0].GetParameters();
						object[] parameterObjs = new object[parameters.Length];
						for (int i = 0; i < parameterObjs.Length; i++) {
							if (i < chatString.Length) {
								// Argument i comes from word i + 1, because word 0 is the command
								// name. Enum parameters are matched by value name, ignoring case.
								// If no name matches, the argument stays null and the message is
								// dropped without starting the cooldown.
								if (parameters[i].ParameterType.IsEnum) {
									string match = chatString[i + 1].ToUpper();
									var names = Enum.GetValues(parameters[i].ParameterType);
									foreach (var val in names) {
										if (val.ToString().ToUpper() == match) {
											parameterObjs[i] = val;
											break;
										}
									}
								} else {
									// Other parameter types go through Convert.ChangeType; for
									// example, the word 2 becomes 2f for a float parameter.
									parameterObjs[i] = Convert.ChangeType(chatString[i + 1], parameters[i].ParameterType);
								}
								if (parameterObjs[i] == null) {
									return;
								}
							} else {
								if (parameters[i].ParameterType.IsValueType) {
									parameterObjs[i] = Activator.CreateInstance(parameters[i].ParameterType);
								} else {
									parameterObjs[i] = null;
								}
							}
						}
						// The cooldown is stamped before the invoke, so it starts even if the
						// command ends up doing nothing.
						_chatterToTimeMap[_lastChatterName] = Time.time;
						_matchingCommands[0].Invoke(this, parameterObjs);
					}
				}
			}
		}
	}

	private void ShowNotification(string text) {
		// Prefixes the chatter's name wrapped in a rich-text color tag, using white when the
		// chatter's color is null.
		_twitchPanel.ShowNotification(string.Format("<color={0}>{1}</color>: {2}", _lastChatterColor ?? "#ffffff", _lastChatterName, text));
	}

	public void Spike() {
		if (AdventureManager.QuestInProgress == null) {
			SpawnPrefab(_spikesPrefab);
		} else {
			ShowNotification("No Spikes In Adventure");
		}
	}

	public void Spike(float x, float z) {
		if (AdventureManager.QuestInProgress == null) {
			// x and z are rotated by the camera's transform, so they act as offsets relative to
			// the camera's facing. They are then added to the camera's focus point.
			Vector3 spikesPos = CameraManager.GetFocusPoint() + Singleton<CameraManager>.instance.transform.TransformDirection(new Vector3(x, 0f, z));
			SpawnPrefab(_spikesPrefab, spikesPos);
		} else {
			ShowNotification("No Spikes In Adventure");
		}
	}

	public void Spawn(string name) {
		GameObject prefab = null;
		if (_nameToSpawnableMap.TryGetValue(name.ToUpper(), out prefab)) {
			SpawnPrefab(prefab);
		}
	}

	public void Spawn(string name, float x, float z) {
		GameObject prefab = null;
		if (_nameToSpawnableMap.TryGetValue(name.ToUpper(), out prefab)) {
			Vector3 spawnPos = CameraManager.GetFocusPoint() + Singleton<CameraManager>.instance.transform.TransformDirection(new Vector3(x, 0f, z));
			SpawnPrefab(prefab, spawnPos);
		}
	}

	private void SpawnPrefab(GameObject prefab, Vector3? pos = null) {
		if (PlayerManager.GetSpawnedPlayers().Count > 0) {
			// Without a given position, a random point up to _maxSpawnRange around the focus point
			// on the horizontal plane is chosen. The point is then snapped to the nearest NavMesh
			// position within the same range. Nothing spawns if no NavMesh point is found or no
			// players are spawned.
			pos = pos ?? CameraManager.GetFocusPoint() + (UnityEngine.Random.insideUnitSphere * _maxSpawnRange).SetY(0f);
			NavMeshHit hit = new NavMeshHit();
			if (NavMesh.SamplePosition(pos.Value, out hit, _maxSpawnRange, NavMesh.AllAreas)) {
				// At the cap, the oldest object leaves the list at once and shrinks away in the
				// background; an entry that was already destroyed is simply dropped.
				if (_spawnedGOs.Count >= _maxSpawnedGOs) {
					if (_spawnedGOs[0] != null) {
						StartCoroutine(ShowGORoutine(_spawnedGOs[0], false));
					}
					_spawnedGOs.RemoveAt(0);
				}
				// Turns Update on so the cooldown meter runs.
				this.enabled = true;
				_lastSpawnTime = Time.time;
				Vector3 spawnPos = hit.position;
				if (_airSpawnables.Contains(prefab)) {
					// Air spawnables start one unit above the NavMesh point.
					spawnPos += Vector3.up;
				}
				GameObject go = GameObject.Instantiate(prefab, spawnPos, Quaternion.identity) as GameObject;
				_spawnedGOs.Add(go);
				StartCoroutine(ShowGORoutine(go, true));
				ShowNotification(string.Format("Spawned {0}", prefab.name));
			}
		}
	}

	private IEnumerator ShowGORoutine(GameObject go, bool show, float scale = 1f) {
		// Tweens a uniform scale between zero and the object's current x scale over
		// _spawnTweenTime. Showing scales the object up; hiding scales it down, then removes it
		// from the list and destroys it.
		float bigScale = go.transform.localScale.x;
		Transform t = go.transform;
		float timer = 0f;
		while (timer < _spawnTweenTime) {
			timer += Time.deltaTime;
			float alpha = timer / _spawnTweenTime;
			if (!show) {
				alpha = 1f - alpha;
			}
			t.localScale = Vector3.one * Mathf.Lerp(0f, bigScale, alpha);
			yield return null;
		}
		if (!show) {
			_spawnedGOs.Remove(go);
			GameObject.Destroy(go);
		}
	}

	public void RandomHat() {
		List<Player> allPlayers = PlayerManager.GetSpawnedPlayers();
		if (allPlayers.Count > 0) {
			Player player = allPlayers.Random();
			if (player) {
				player.SetHat(HatUtils.GetRandomHatType());
				ShowNotification(string.Format("Changed {0}'s Hat", player.GetInfo().GetShortName()));
			}
		}
	}

	public void RandomHat(string name) {
		SetHat(name, HatUtils.GetRandomHatType());
	}

	public void ChangeHat(string name, HatType hatType) {
		SetHat(name, hatType);
	}

	/// <summary>
	/// Matches players by short name first, then by character name, both ignoring case. The first
	/// match gets the hat, and false means no player matched.
	/// </summary>
	private bool SetHat(string name, HatType hatType) {
		List<Player> allPlayers = PlayerManager.GetSpawnedPlayers();
		for (int i = 0; i < allPlayers.Count; i++) {
			if (allPlayers[i].GetInfo().GetShortName().ToUpper() == name.ToUpper()) {
				allPlayers[i].SetHat(hatType);
				ShowNotification(string.Format("Changed {0}'s Hat", allPlayers[i].GetInfo().GetShortName()));
				return true;
			}
		}
		for (int i = 0; i < allPlayers.Count; i++) {
			if (allPlayers[i].GetInfo().character.ToString().ToUpper() == name.ToUpper()) {
				allPlayers[i].SetHat(hatType);
				ShowNotification(string.Format("Changed {0}'s Hat", allPlayers[i].GetInfo().GetShortName()));
				return true;
			}
		}
		return false; 
	}

	public void NextGame(GameStateType gameState) {
		NextSport(gameState);
	}

	public void NextMode(GameStateType gameState) {
		NextSport(gameState);
	}

	public void NextSport(GameStateType gameState) {
		// Honored only in adventure mode, and only for states from PaintBall to Soccer in enum
		// order.
		if (SausageSoccerPrefs.adventureMode && gameState >= GameStateType.PaintBall && gameState <= GameStateType.Soccer) {
			// Asking again for a mode already queued clears the queue, leaving that mode as the
			// only candidate. For example, [Soccer, PaintBall] plus a new Soccer request becomes
			// [Soccer].
			if (_modeRequests.Contains(gameState)) {
				_modeRequests.Clear();
			}
			_modeRequests.Add(gameState);
			ShowNotification(string.Format("Requested {0}", gameState.ToString()));
		}
	}

	public void NextMap(GameScenes map) {
		NextArena(map);
	}

	public void NextLevel(GameScenes level) {
		NextArena(level);
	}

	public void NextArena(GameScenes arena) {
		// Follows the same rules as NextSport, for arenas from AQUARIUM to TINY_TOKYO in enum
		// order.
		if (SausageSoccerPrefs.adventureMode && arena >= GameScenes.AQUARIUM && arena <= GameScenes.TINY_TOKYO) {
			if (_arenaRequests.Contains(arena)) {
				_arenaRequests.Clear();
			}
			_arenaRequests.Add(arena);
			ShowNotification(string.Format("Requested {0}", arena.ToString()));
		}
	}

	public void AddTime() {
		GameStateGameMode gsGameMode = GameManager.GSM.GetStackedState<GameStateGameMode>();
		// Each chatter can add time once per match, up to _maxTimeAdded additions across all
		// chatters. The first addition subscribes OnMatchFinished to the mode's exit, which resets
		// both counters and unsubscribes.
		if (gsGameMode && _timeAdded < _maxTimeAdded && !_chatterTimeAdders.Contains(_lastChatterName)) {
			if (_chatterTimeAdders.Count == 0) {
				gsGameMode.OnExitCallback += OnMatchFinished;
			}
			_timeAdded++;
			_chatterTimeAdders.Add(_lastChatterName);
			// Each accepted call adds 1f through AddTimeRemaining.
			gsGameMode.AddTimeRemaining(1f);
			ShowNotification("Added Time");
		}
	}

	private void OnMatchFinished(GameStateBase gameMode) {
		_timeAdded = 0;
		_chatterTimeAdders.Clear();
		gameMode.OnExitCallback -= OnMatchFinished;
	}

	public void NormalGravity() {
		SetGravity(true);
	}

	public void DefaultGravity() {
		SetGravity(true);
	}

	public void LowGravity() {
		SetGravity(false);
	}

	public void NoGravity() {
		SetGravity(false);
	}

	private void SetGravity(bool setGravity) {
		// True restores the gravity captured in Start. False sets gravity to zero, which both
		// LowGravity and NoGravity use.
		Physics.gravity = setGravity ? _initGravity : Vector3.zero;
		ShowNotification(setGravity ? "Reset Gravity" : "Lowered Gravity");
	}
}
