// The scenes the host registers with the engine stand-in, and the objects each holds. The game's own classes are
// created with the serialized fields that carry meaning set as the scene sets them; art, audio and prefabs the code
// only displays are blank placeholders (SceneFiller).
using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Host
{
	public static class HostScenes
	{
		static Tweakables _tweakables;
		static SausageSoccerPrefs _prefs;

		public static string SaveFilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "ssc_save_0.sausage"); }
		}

		/// <summary>
		/// The tuning and prefs assets. Made once per process: ScriptableObjectSingleton caches the first instance it
		/// is handed, as a project's assets are loaded once.
		/// </summary>
		public static SausageSoccerPrefs Prefs
		{
			get
			{
				if (_prefs == null)
				{
					_prefs = ScriptableObject.CreateInstance<SausageSoccerPrefs>();
					_prefs.name = "SausageSoccerPrefs";
				}
				return _prefs;
			}
		}

		public static Tweakables Tweakables
		{
			get
			{
				if (_tweakables == null)
				{
					_tweakables = ScriptableObject.CreateInstance<Tweakables>();
					_tweakables.name = "Tweakables";
				}
				return _tweakables;
			}
		}

		public static void Register()
		{
			SceneManager.RegisterScene(GameScenes.FirstLoad.ToString(), (int)GameScenes.FirstLoad, BuildFirstLoad);
			SceneManager.RegisterScene(GameScenes.BaseScene.ToString(), (int)GameScenes.BaseScene, BuildBaseScene);
			SceneManager.RegisterScene(GameScenes.Managers.ToString(), (int)GameScenes.Managers, BuildManagers);
			SceneManager.RegisterScene(GameScenes.Main.ToString(), (int)GameScenes.Main, BuildMain);
			SetupHooks.RegisterScenes();
		}

		/// <summary>The state stack from the top down, e.g. "PauseMenu > Overworld".</summary>
		public static string DescribeStates()
		{
			if (!GameManager.DoesExist() || !GameManager.GSM)
			{
				return "(none)";
			}
			var states = (IEnumerable)SceneFiller.Get(GameManager.GSM, "_activeGameStates");
			string text = string.Join(" > ", states.Cast<GameStateBase>().Where(s => s).Select(s => s.GetAssociatedGameStateType().ToString()));
			return text.Length > 0 ? text : "(empty)";
		}

		/// <summary>The names of the active panels under the UIManager.</summary>
		public static string DescribePanels()
		{
			if (!UIManager.DoesExist())
			{
				return "(none)";
			}
			return string.Join(", ", UIManager.instance.GetComponentsInChildren<PanelBase>(false).Select(p => p.GetType().Name));
		}

		static void BuildFirstLoad()
		{
			GameObject root = SceneFiller.Child(null, "FirstLoader", false);
			GameObject panel = SceneFiller.Child(root, "PanelFirstLoad");
			SceneFiller.Add<PanelFirstLoad>(panel);
			SceneFiller.Add<FirstLoader>(root);
			root.SetActive(true);
		}

		/// <summary>The UI root, kept across loads, with every panel (inactive until shown), its canvases and the event system.</summary>
		static void BuildBaseScene()
		{
			GameObject ui = SceneFiller.Child(null, "UIManager", false);
			GameObject screen = SceneFiller.Child(ui, "ScreenUICanvas");
			screen.AddComponent<RectTransform>();
			Canvas screenCanvas = screen.AddComponent<Canvas>();
			GameObject world = SceneFiller.Child(ui, "WorldUICanvas");
			world.AddComponent<RectTransform>();
			Canvas worldCanvas = world.AddComponent<Canvas>();
			SceneFiller.Add<UIManager>(ui, ("_screenUICanvas", screenCanvas), ("_worldUICanvas", worldCanvas));

			Type[] panelTypes = typeof(PanelBase).Assembly.GetTypes()
				.Where(t => typeof(PanelBase).IsAssignableFrom(t) && !t.IsAbstract)
				.OrderBy(t => t.Name)
				.ToArray();
			foreach (Type type in panelTypes)
			{
				GameObject panel = SceneFiller.Child(screen, type.Name, false);
				panel.AddComponent<RectTransform>();
				SceneFiller.Add(panel, type);
			}

			SceneFiller.Add<EventSystem>(SceneFiller.Child(ui, "EventSystem"));

			ui.SetActive(true);
		}

		/// <summary>
		/// The manager root: GameManager's parent, kept across scene loads, holding every manager the game reaches
		/// through its singletons.
		/// </summary>
		static void BuildManagers()
		{
			GameObject root = SceneFiller.Child(null, "Managers", false);
			// Each boot starts from the assets as saved, as a new process loads them; their blank prefabs are made
			// again for this boot.
			SceneFiller.ResetFields(Tweakables);
			SceneFiller.ResetFields(Prefs);
			// The setups give the fields that carry meaning first; the blanks fill only what they leave.
			SetupHooks.SetUp(Tweakables);
			SceneFiller.Fill(Tweakables, null, 0);
			SetupHooks.SetUp(Prefs);

			GameObject audio = SceneFiller.Child(root, "Fabric");
			SceneFiller.Add<Fabric.EventManager>(audio);

			GameObject camera = SceneFiller.Child(root, "CameraManager");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			camera.AddComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().profile = new UnityEngine.PostProcessing.PostProcessingProfile();
			SceneFiller.Add<CameraManager>(camera, ("_postProcessing", camera.GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>()));

			// The pool keeps its own object across loads (AutoSingleton), which only a root can be.
			SceneFiller.Add<ObjectPool>(SceneFiller.Child(null, "ObjectPool"));
			SceneFiller.Add<TimeManager>(SceneFiller.Child(root, "TimeManager"));
			SceneFiller.Add<TildeManager>(SceneFiller.Child(root, "TildeManager"));
			SceneFiller.Add<TaskManager>(SceneFiller.Child(root, "TaskManager"));
			SceneFiller.Add<TagManager>(SceneFiller.Child(root, "TagManager"));
			SceneFiller.Add<GameEvents>(SceneFiller.Child(root, "GameEvents"));
			SceneFiller.Add<ScoreManager>(SceneFiller.Child(root, "ScoreManager"));
			SceneFiller.Add<InteractManager>(SceneFiller.Child(root, "InteractManager"));
			SceneFiller.Add<Vibrator>(SceneFiller.Child(root, "Vibrator"));
			SceneFiller.Add<Trash>(SceneFiller.Child(root, "Trash"));

			GameObject twitch = SceneFiller.Child(root, "TwitchManager");
			var chat = twitch.AddComponent<TwitchChatClient>();
			SceneFiller.Add<TwitchManager>(twitch, ("_chatClient", chat));

			SceneFiller.Add<AdventureManager>(SceneFiller.Child(root, "AdventureManager"));

			GameObject players = SceneFiller.Child(root, "PlayerManager");
			Sprite[] hatSprites = Enum.GetValues(typeof(HatType)).Cast<HatType>()
				.Select(hat => { var sprite = new Sprite(); sprite.name = hat.ToString(); return sprite; })
				.ToArray();
			SceneFiller.Add<PlayerManager>(players, ("_hatSprites", hatSprites));

			SceneFiller.Add<PlatformServices>(SceneFiller.Child(root, "PlatformServices"),
				("_localAchievementData", new AchievementData[0]));

			GameObject game = SceneFiller.Child(root, "GameManager");
			SceneFiller.Add<GameManager>(game, ("_tweakables", Tweakables), ("_sausageSoccerPrefs", Prefs));
			SceneFiller.Add<SSCStateManager>(game);

			GameObject debug = SceneFiller.Child(root, "DebugManager");
			var fps = SceneFiller.Add<WidgetFPS>(SceneFiller.Child(debug, "WidgetFPS"));
			SceneFiller.Add<DebugManager>(debug, ("_widgetFPS", fps));

			root.SetActive(true);
		}

		/// <summary>The menu's backdrop scene: nothing the code reads.</summary>
		static void BuildMain()
		{
		}
	}
}
