// Stand-in for UnityEngine.SceneManagement: scenes are registered by the host/tests with code that creates their
// objects (RegisterScene, our API). Loads take effect at the end of the frame; async loads stall at 0.9 while
// allowSceneActivation is false; Single loads destroy everything not DontDestroyOnLoad. Unregistered scenes load empty.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene : IEquatable<Scene>
	{
		readonly int m_Handle;

		internal Scene(int handle) { m_Handle = handle; }

		public int handle { get { return m_Handle; } }
		public string name { get { return SceneManager.Record(m_Handle)?.Name; } }
		public int buildIndex { get { return SceneManager.Record(m_Handle)?.BuildIndex ?? -1; } }
		public bool isLoaded { get { return SceneManager.Record(m_Handle)?.IsLoaded ?? false; } }
		public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
		public override bool Equals(object other) { return other is Scene s && s.m_Handle == m_Handle; }
		public override int GetHashCode() { return m_Handle; }
	}

	public static class SceneManager
	{
		internal sealed class SceneRecord
		{
			public int Handle;
			public string Name;
			public int BuildIndex;
			public bool IsLoaded;
		}

		sealed class Registration
		{
			public string Name;
			public int BuildIndex;
			public Action Build;
		}

		sealed class PendingOperation
		{
			public Registration Scene;
			public LoadSceneMode Mode;
			public AsyncOperation Operation;
			public SceneRecord Unload;
		}

		static readonly Dictionary<int, SceneRecord> s_Records = new Dictionary<int, SceneRecord>();
		static readonly List<SceneRecord> s_Loaded = new List<SceneRecord>();
		static readonly List<Registration> s_Registered = new List<Registration>();
		static readonly List<PendingOperation> s_Pending = new List<PendingOperation>();
		static SceneRecord s_Active;
		static SceneRecord s_DontDestroyOnLoad;
		static int s_NextHandle;
		static int s_CreationHandle;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		static SceneManager() { ResetInternal(); }

		/// <summary>
		/// Host/test API (not Unity's): registers a scene by name and build index. When it loads, build runs and
		/// the objects it creates belong to that scene; their Awake/OnEnable come after build returns. build may be null.
		/// </summary>
		public static void RegisterScene(string name, int buildIndex, Action build)
		{
			s_Registered.RemoveAll(r => r.Name == name || r.BuildIndex == buildIndex);
			s_Registered.Add(new Registration { Name = name, BuildIndex = buildIndex, Build = build });
		}

		internal static SceneRecord Record(int handle)
		{
			return s_Records.TryGetValue(handle, out SceneRecord r) ? r : null;
		}

		/// <summary>The scene that new GameObjects go to: the one being built during a load, else the active one.</summary>
		internal static int CreationHandle { get { return s_CreationHandle != 0 ? s_CreationHandle : s_Active.Handle; } }

		internal static int DontDestroyOnLoadHandle
		{
			get
			{
				if (s_DontDestroyOnLoad == null)
				{
					s_DontDestroyOnLoad = NewRecord("DontDestroyOnLoad", -1);
					s_DontDestroyOnLoad.IsLoaded = true;
				}
				return s_DontDestroyOnLoad.Handle;
			}
		}

		static SceneRecord NewRecord(string name, int buildIndex)
		{
			var r = new SceneRecord { Handle = ++s_NextHandle, Name = name, BuildIndex = buildIndex };
			s_Records[r.Handle] = r;
			return r;
		}
		public static Scene GetActiveScene() { return new Scene(s_Active.Handle); }

		public static bool SetActiveScene(Scene scene)
		{
			SceneRecord r = Record(scene.handle);
			if (r == null || !r.IsLoaded || r == s_DontDestroyOnLoad)
			{
				Debug.LogError("SceneManager.SetActiveScene failed; the scene is invalid or not loaded.");
				return false;
			}
			SetActive(r);
			return true;
		}

		static void SetActive(SceneRecord r)
		{
			if (r == s_Active) return;
			Scene previous = new Scene(s_Active != null ? s_Active.Handle : 0);
			s_Active = r;
			try { activeSceneChanged?.Invoke(previous, new Scene(r.Handle)); }
			catch (Exception e) { Debug.LogException(e); }
		}

		public static Scene GetSceneByName(string name)
		{
			foreach (SceneRecord r in s_Loaded)
				if (r.Name == name) return new Scene(r.Handle);
			return new Scene(0);
		}

		/// <summary>A loaded scene with that build index (invalid when none is loaded, as in Unity).</summary>
		public static Scene GetSceneByBuildIndex(int buildIndex)
		{
			foreach (SceneRecord r in s_Loaded)
				if (r.BuildIndex == buildIndex) return new Scene(r.Handle);
			return new Scene(0);
		}

		static Registration Find(string name)
		{
			foreach (Registration r in s_Registered)
				if (r.Name == name) return r;
			// A name that was never registered gives an empty scene with build index -1, while
			// Unity logs an error and loads nothing for a scene that is not in the build settings.
			return new Registration { Name = name, BuildIndex = -1 };
		}

		static Registration Find(int buildIndex)
		{
			foreach (Registration r in s_Registered)
				if (r.BuildIndex == buildIndex) return r;
			return new Registration { Name = "Scene" + buildIndex, BuildIndex = buildIndex };
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) { Enqueue(Find(sceneName), mode, null); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { Enqueue(Find(sceneBuildIndex), mode, null); }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			var op = new AsyncOperation();
			Enqueue(Find(sceneName), mode, op);
			return op;
		}

		static void Enqueue(Registration scene, LoadSceneMode mode, AsyncOperation op)
		{
			s_Pending.Add(new PendingOperation { Scene = scene, Mode = mode, Operation = op });
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName) { return Unload(GetSceneByName(sceneName)); }

		static AsyncOperation Unload(Scene scene)
		{
			SceneRecord r = Record(scene.handle);
			// Unloading the only loaded scene is allowed here, unlike Unity, which refuses to
			// unload the last loaded scene.
			if (r == null || !r.IsLoaded || r == s_DontDestroyOnLoad) return null;
			var op = new AsyncOperation();
			s_Pending.Add(new PendingOperation { Unload = r, Operation = op });
			return op;
		}

		/// <summary>End of frame: carry out the loads and unloads asked for before it.</summary>
		internal static void ProcessPending()
		{
			bool asyncHeld = false;
			foreach (PendingOperation p in s_Pending.ToArray())
			{
				if (p.Operation != null && p.Unload == null)
				{
					if (asyncHeld) continue;
					// Progress jumps straight to 0.9 at the first end of frame, while Unity raises
					// it gradually as the scene loads in the background over several frames.
					if (p.Operation.m_Progress < 0.9f) p.Operation.m_Progress = 0.9f;
					if (!p.Operation.allowSceneActivation)
					{
						asyncHeld = true;
						continue;
					}
				}
				s_Pending.Remove(p);
				if (p.Unload != null)
				{
					if (p.Unload.IsLoaded) UnloadRecord(p.Unload);
					p.Operation.Complete();
				}
				else
				{
					Load(p);
				}
			}
		}

		static void Load(PendingOperation p)
		{
			if (p.Mode == LoadSceneMode.Single)
				foreach (SceneRecord old in s_Loaded.ToArray()) UnloadRecord(old);

			SceneRecord r = NewRecord(p.Scene.Name, p.Scene.BuildIndex);
			r.IsLoaded = true;
			s_Loaded.Add(r);
			if (p.Mode == LoadSceneMode.Single || s_Active == null || !s_Active.IsLoaded) SetActive(r);

			int previousCreation = s_CreationHandle;
			EngineLoop.BeginDeferAwake();
			try
			{
				s_CreationHandle = r.Handle;
				p.Scene.Build?.Invoke();
			}
			catch (Exception e) { Debug.LogException(e); }
			finally
			{
				s_CreationHandle = previousCreation;
				EngineLoop.EndDeferAwake();
			}

			try { sceneLoaded?.Invoke(new Scene(r.Handle), p.Mode); }
			catch (Exception e) { Debug.LogException(e); }
			p.Operation?.Complete();
		}

		static void UnloadRecord(SceneRecord r)
		{
			foreach (GameObject root in EngineLoop.RootsOf(r.Handle)) EngineLoop.DestroyNow(root);
			r.IsLoaded = false;
			s_Loaded.Remove(r);
			if (r == s_Active && s_Loaded.Count > 0) SetActive(s_Loaded[0]);
			try { sceneUnloaded?.Invoke(new Scene(r.Handle)); }
			catch (Exception e) { Debug.LogException(e); }
		}

		/// <summary>Forgets every scene and registration and starts over with one empty active scene.</summary>
		internal static void ResetInternal()
		{
			s_Records.Clear();
			s_Loaded.Clear();
			s_Registered.Clear();
			s_Pending.Clear();
			s_DontDestroyOnLoad = null;
			s_CreationHandle = 0;
			sceneLoaded = null;
			sceneUnloaded = null;
			activeSceneChanged = null;
			s_Active = NewRecord("Untitled", -1);
			s_Active.IsLoaded = true;
			s_Loaded.Add(s_Active);
		}
	}
}
