/*
 * Holds match-wide lists of teams, actors and objective actors, and drives startup and the return
 * to the menu through a stack of game states. Awake sets frame timing, keeps the parent object
 * alive across scene loads, loads the prefs config and starts platform setup. Start waits for that
 * setup, marks startup as finished and calls Restart, which empties the state stack and pushes
 * either the configured first state or the main menu. Most static members reach their data through
 * the singleton instance, so that instance must exist. Console commands can force game states or
 * set a mode's timer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LinqTools;
using DG.Tweening;
using InControl;

using UnityEngine;
using UnityEngine.SceneManagement;

using Tilde;

public class GameManager : Singleton<GameManager>
{
	#region Public Properties
	public static SSCStateManager GSM
	{
		get
		{
			// The component on this object is cached on first access and fetched again whenever
			// the cached reference tests false.
			if (!Singleton<GameManager>.instance._gameStateManager)
			{
				Singleton<GameManager>.instance._gameStateManager = Singleton<GameManager>.instance.GetComponent<SSCStateManager>();
			}
			return Singleton<GameManager>.instance._gameStateManager;
		}
	}

	/// <summary>
	/// This becomes true only after Start has waited for platform setup, and stays true afterwards.
	/// </summary>
	public static bool finishedStartUp
	{
		get
		{
			return Singleton<GameManager>.instance._finishedStartUp;
		}
	}

	public static List<GameStateType> allowedGameModes
	{
		get
		{
			return Singleton<GameManager>.instance._allowedGameModes;
		}
	}

	public static List<GameScenes> allowedArenas
	{
		get
		{
			return Singleton<GameManager>.instance._allowedArenas;
		}
	}
	#endregion // Public Properties

	private List<Team>			_teamList			= new List<Team>();
	private List<Actor>			_actors				= new List<Actor>();
	private List<Actor>			_objectiveActors	= new List<Actor>();
	private List<InputDevice>	_inputDevices		= new List<InputDevice>();

	private List<GameStateType> _allowedGameModes = new List<GameStateType>()
	{
		GameStateType.Soccer,
		GameStateType.CaptureTheFlag, 
		GameStateType.Sumo,
		GameStateType.PaintBall,
		GameStateType.Coinz
	};

	private List<GameScenes> _allowedArenas = new List<GameScenes>()
	{
		GameScenes.AQUARIUM,
		GameScenes.BUG_MUSEUM,
		GameScenes.JUNKYARD,
		GameScenes.TINY_TOKYO
	};

	private SSCStateManager _gameStateManager;
	private bool _finishedStartUp;
	private Coroutine _returnToMenuRoutine;

	[SerializeField]
	private Tweakables _tweakables;
	[SerializeField]
	private SausageSoccerPrefs _sausageSoccerPrefs;

	private Coroutine _initializePlatformRoutine;

	#region Team Functions
	public static List<Team> GetTeamList()
	{
		return Singleton<GameManager>.instance._teamList;
	}

	public static Team RegisterTeam(Team addTeam)
	{
		Singleton<GameManager>.instance._teamList.Add(addTeam);
		return addTeam;
	}

	public static void DeregisterTeam(Team removeTeam)
	{
		Singleton<GameManager>.instance._teamList.Remove(removeTeam);
	}

	public static void ClearTeams()
	{
		Singleton<GameManager>.instance._teamList.Clear();
	}
	
	/// <summary>
	/// Each team is ranked by how many player infos carry its teamID, and ties go to the lower
	/// teamID. For example, two teams with two players each give team 0. With no teams the result
	/// is null.
	/// </summary>
	public static Team GetLeastPopulatedTeam()
	{
		return Singleton<GameManager>.instance._teamList
		                        .ToList()
		                        .OrderBy(team => PlayerManager.GetPlayerInfos().Count(info => info.teamID == team.teamID))
		                        .ThenBy(team => team.teamID)
		                        .FirstOrDefault();
	}
	#endregion // Team Functions

	#region Actor Functions
	public static List<Actor> GetActors()
	{
		return Singleton<GameManager>.instance._actors;
	}

	public static void RegisterActor(Actor inActor)
	{
		Singleton<GameManager>.instance._actors.Add(inActor);
	}

	public static bool DeregisterActor(Actor inActor)
	{
		return Singleton<GameManager>.instance._actors.Remove(inActor);
	}
	#endregion // Actor Functions

	#region Objective Actor Functions
	public static List<Actor> GetActiveObjectivesList()
	{
		return Singleton<GameManager>.instance._objectiveActors;
	}

	public static void RegisterObjectiveActor(Actor inActor)
	{
		Singleton<GameManager>.instance._objectiveActors.Add(inActor);
	}

	public static bool DeregisterObjectiveActor(Actor inActor)
	{
		return Singleton<GameManager>.instance._objectiveActors.Remove(inActor);
	}

	public static void ClearObjectives()
	{
		Singleton<GameManager>.instance._objectiveActors.Clear();
	}
	#endregion // Objective Actor Functions

	#region Input Device Functions
	public List<InputDevice> GetInputDevices()
	{
		return _inputDevices;
	}
	#endregion // Input Device Functions

	private void Awake()
	{
		// The timescale returns to normal speed, and a single frame's delta is capped at about a
		// third of a second, so a long hitch cannot advance the simulation by a huge step.
		Time.timeScale = 1f;
		Time.maximumDeltaTime = 0.3333f;

		// The whole parent object survives scene loads, so this object must have a parent.
		DontDestroyOnLoad(transform.parent.gameObject);

		ScriptableObjectSingleton<SausageSoccerPrefs>.instance.LoadConfig();

		// When the clearPrefs setting is on, every stored PlayerPrefs key is erased at launch.
		if (SausageSoccerPrefs.clearPrefs)
		{
			PlayerPrefs.DeleteAll();
		}
		
		// The stored routine may be null, and Start checks for that before waiting on it.
		_initializePlatformRoutine = PlatformServices.instance.Initialize();
	}

	/// <summary>
	/// Unity runs this Start as a coroutine, so startup pauses here until platform setup completes.
	/// </summary>
	private IEnumerator Start()
	{
		if (_initializePlatformRoutine != null)
		{
			yield return _initializePlatformRoutine;
		}

		// Start up game
		_finishedStartUp = true;
		Restart();
	}

	#region GameStateManager Functions
	/// <summary>
	/// The DoesExist guard makes this a no-op when no manager instance exists.
	/// </summary>
	public static void Restart()
	{
		if (Singleton<GameManager>.DoesExist())
		{
			GSM.ClearGameStates();

			// The enum value is cast straight to a build index, so GameScenes.Main must match its
			// build order. The scene load only takes effect later, while the state push below
			// happens at once.
			if (SceneManager.GetActiveScene().buildIndex != 0)
			{
				SceneManager.LoadScene((int)GameScenes.Main);
			}

			if (SausageSoccerPrefs.skipMenu)
			{
				GSM.PushGameState(SausageSoccerPrefs.initGameState);
			}
			else
			{
				GSM.PushGameState<GameStateMainMenu>();
			}
		}
	}

	[ConsoleCommand("reset", "Force reset game.")]
	public static void ReturnToMenu()
	{
		// Only one return routine runs at a time; a repeated call is ignored until the routine
		// clears the field at its end.
		if (Singleton<GameManager>.instance._returnToMenuRoutine == null)
		{
			Singleton<GameManager>.instance._returnToMenuRoutine = Singleton<GameManager>.instance.StartCoroutine(Singleton<GameManager>.instance.ReturnToMenuRoutine());
		}
	}

	private IEnumerator ReturnToMenuRoutine()
	{
		PanelLoadSave loadSavePanel = UIManager.GetPanel<PanelLoadSave>();
		yield return loadSavePanel.Open(PanelLoadSave.OpenMode.Save);

		PlatformServices.SaveToDisk();

		// Realtime waiting is not affected by the timescale, so the delay still passes if the game
		// is paused.
		yield return new WaitForSecondsRealtime(0.7f);

		// Tasks, quests, pooled objects and unused assets are released before the state stack is
		// reset to the main menu.
		if (Singleton<GameManager>.DoesExist() && finishedStartUp)
		{
			TaskManager.ClearAll();

			AdventureManager.ClearQuests();
			ObjectPool.RecycleAll();
			Resources.UnloadUnusedAssets();
			GameManager.GSM.ClearGameStates();
			GameManager.GSM.PushGameState<GameStateMainMenu>();
		}

		SceneManager.LoadScene(GameScenes.Main.ToString(), LoadSceneMode.Single);

		AsyncOperation loadManagers = null;
		// Without a manager, the Managers scene is preloaded additively with activation held back.
		// Unity holds that progress at 0.9 until activation is allowed, which is why the loop
		// stops there.
		if (!Singleton<GameManager>.DoesExist())
		{
			loadManagers = SceneManager.LoadSceneAsync(GameScenes.Managers.ToString(), LoadSceneMode.Additive);
			loadManagers.allowSceneActivation = false;

			while (loadManagers.progress < 0.9f)
			{
				yield return null;
			}
		}

		// The Managers scene is activated between PreHide and Hide, so the save panel covers the
		// switch.
		yield return loadSavePanel.PreHide();

		if (loadManagers != null)
		{
			loadManagers.allowSceneActivation = true;
			yield return loadManagers;
		}

		yield return loadSavePanel.Hide();

		_returnToMenuRoutine = null;
	}
	#endregion // GameStateManager Functions

	#region ScriptableObjectSingleton Functions
	/// <summary>
	/// Only the two serialized assets are served, matched by exact type. Any other type returns
	/// null.
	/// </summary>
	public static T GetScriptableObjectSingleton<T>() where T : ScriptableObjectSingleton<T>
	{
		if (typeof(T) == typeof(Tweakables))
		{
			return Singleton<GameManager>.instance._tweakables as T;
		}

		if (typeof(T) == typeof(SausageSoccerPrefs))
		{
			return Singleton<GameManager>.instance._sausageSoccerPrefs as T;
		}

		return null;
	}
	#endregion // ScriptableObjectSingleton Functions

	#region Utility Functions
	/// <summary>
	/// This is a linear scan that returns the first team with the ID, or null if none matches.
	/// </summary>
	public static Team GetTeam(TeamID teamID)
	{
		for (int index = 0; index < Singleton<GameManager>.instance._teamList.Count; index++)
		{
			if (Singleton<GameManager>.instance._teamList[index].teamID == teamID)
			{
				return Singleton<GameManager>.instance._teamList[index];
			}
		}

		return null;
	}

	public static Color GetRandomTeamColor()
	{
		// The integer Range excludes its upper bound, so the index covers team IDs 0 through 7.
		int index = UnityEngine.Random.Range(0, 8);
		return Tweakables.Common.GetTeamColor((TeamID)index);
	}

	public static bool AreAnyTeamsTied()
	{
		// Every unordered pair is checked, because a pair with index 0 as dest is covered by
		// source 0. Scores 3, 5, 3 match at source 0, dest 2 and return true. With fewer than two
		// teams the result is false.
		for (int source = 0; source < Singleton<GameManager>.instance._teamList.Count; source++)
		{
			for (int dest = 1; dest < Singleton<GameManager>.instance._teamList.Count; dest++)
			{
				if (source != dest && Singleton<GameManager>.instance._teamList[source].currentScore == Singleton<GameManager>.instance._teamList[dest].currentScore)
				{
					return true;
				}
			}
		}

		return false;
	}

	public static bool IsFirstPlaceTied()
	{
		// The descending sort keeps list order among equal scores, so with scores 4, 7, 7 the
		// first 7 is the leader and the second 7 makes the result true. With no teams the loop
		// never reads the null leader, and the result is false.
		Team firstPlace = Singleton<GameManager>.instance._teamList
		                                        .ToList()
		                                        .OrderByDescending(team => team.currentScore)
		                                        .FirstOrDefault();

		for (int index = 0; index < Singleton<GameManager>.instance._teamList.Count; index++)
		{
			if (Singleton<GameManager>.instance._teamList[index] != firstPlace 
			    && Singleton<GameManager>.instance._teamList[index].currentScore == firstPlace.currentScore)
			{
				return true;
			}
		}

		return false;
	}

	public static void ResetMatchData()
	{
		foreach (Team team in Singleton<GameManager>.instance._teamList)
		{
			team.ResetScore();
		}
	}
	#endregion // Utility Functions

	#region Singleton Implementation
	protected override void OnApplicationQuit()
	{
		isExiting = true;
	}
	#endregion // Singleton Implementation

	#region Console Debug Functions
	[ConsoleCommand("loadmode", "Force enter a specified game mode.")]
	public static void LoadGameMode(string[] arguments)
	{
		if (arguments.Length > 0)
		{
			// The argument is lowercased and the aliases are mapped, then compared with lowercased
			// GameStateType names. An unknown name or an empty argument list changes nothing.
			string gameStateName = arguments[0].ToLower();
			switch (gameStateName)
			{
				case "menu":
					gameStateName = "mainmenu";
					break;
				case "ctf":
					gameStateName = "capturetheflag";
					break;
			}

			foreach (GameStateType gameState in Enum.GetValues(typeof(GameStateType)))
			{
				if (gameState.ToString().ToLower() == gameStateName)
				{
					// The stack is emptied first, so the chosen mode replaces every state.
					GameManager.GSM.ClearGameStates();
					GameManager.GSM.PushGameState(gameState);
					return;
				}
			}
		}
	}

	[ConsoleCommand("addmode", "Force add a specified game mode.")]
	public static void AddGameMode(string[] arguments)
	{
		if (arguments.Length > 0)
		{
			string gameStateName = arguments[0].ToLower();
			switch (gameStateName)
			{
				case "menu":
					gameStateName = "mainmenu";
					break;
				case "ctf":
					gameStateName = "capturetheflag";
					break;
			}

			foreach (GameStateType gameState in Enum.GetValues(typeof(GameStateType)))
			{
				if (gameState.ToString().ToLower() == gameStateName)
				{
					// Unlike loadmode, this pushes on top of the existing stack without clearing
					// it.
					GameManager.GSM.PushGameState(gameState);
					return;
				}
			}
		}
	}

	[ConsoleCommand("settimer", "Set current mode's timer.")]
	public static void SetModeTimer(string[] arguments)
	{
		// With no argument the timer is set to zero. float.Parse throws on non-numeric text and
		// uses the current culture.
		float time = 0f;
		if (arguments.Length > 0)
		{
			time = float.Parse(arguments[0]);
		}

		GSM.GetStackedState<GameStateGameMode>().SetTimeRemaining(time);
	}
	#endregion // Console Debug Functions

	/// <summary>
	/// This is set once quitting begins, through OnApplicationQuit.
	/// </summary>
	public static bool isExiting = false;
}
