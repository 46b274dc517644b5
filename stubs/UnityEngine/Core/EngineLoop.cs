// Stand-in for Unity's player loop (this stand-in's own API, not Unity's): RunFrame advances one frame and sends the
// script messages in Unity's order; Reset clears every piece of engine state between tests. Also holds the object
// registry and the Awake/OnEnable/OnDisable/OnDestroy bookkeeping the other core types use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		/// <summary>Raised at the start of each frame, after Time and Input are set and before any script message.</summary>
		public static event Action BeforeUpdate;

		internal static bool s_InFrame, s_InFixed, s_InEndOfFrame;
		internal static long s_FixedStep;

		static readonly List<GameObject> s_GameObjects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_Deferred = new List<MonoBehaviour>();
		static int s_DeferDepth;

		struct PendingDestroy { public Object Target; public double Due; }
		static readonly List<PendingDestroy> s_PendingDestroys = new List<PendingDestroy>();

		// ---------------------------------------------------------------- the loop

		/// <summary>
		/// Advances one frame by deltaTime seconds: Time and Input, BeforeUpdate, Start for new scripts, fixed steps
		/// (FixedUpdate, then WaitForFixedUpdate coroutines), Update, coroutines (yield null,
		/// WaitForSeconds, AsyncOperation), LateUpdate, pending Destroy, end-of-frame coroutines, then scene loads.
		/// </summary>
		public static void RunFrame(float deltaTime)
		{
			if (s_InFrame) throw new InvalidOperationException("EngineLoop.RunFrame cannot be called from inside a frame.");
			s_InFrame = true;
			try
			{
				Time.BeginFrame(deltaTime < 0f ? 0f : deltaTime);
				Input.BeginFrame();
				try { BeforeUpdate?.Invoke(); }
				catch (Exception e) { Debug.LogException(e); }
				RunStarts();

				float fixedStep = Time.fixedDeltaTime;
				if (fixedStep > 0f)
				{
					while (Time.s_FixedTime + fixedStep <= Time.s_Time + 1e-7)
					{
						Time.s_FixedTime += fixedStep;
						s_FixedStep++;
						s_InFixed = true;
						try
						{
							RunStarts();
							RunPhase(Message.FixedUpdate);
							Coroutines.ResumeAfterFixedStep();
						}
						finally { s_InFixed = false; }
					}
				}

				RunStarts();
				RunPhase(Message.Update);
				Coroutines.ResumeAfterUpdate();
				RunPhase(Message.LateUpdate);
				ProcessDestroys();
				s_InEndOfFrame = true;
				try { Coroutines.ResumeEndOfFrame(); }
				finally { s_InEndOfFrame = false; }
				ProcessDestroys();
				SceneManager.ProcessPending();
				Compact();
			}
			finally
			{
				s_InFrame = false;
				s_InFixed = false;
				s_InEndOfFrame = false;
			}
		}

		/// <summary>
		/// Destroys every object (scene objects, DontDestroyOnLoad objects and prefabs), forgets registered and
		/// loaded scenes, registered Resources, the PlayerPrefs cache (not the file), input keys, and resets Time,
		/// Screen and quality settings. Tests call it between tests.
		/// </summary>
		public static void Reset()
		{
			if (s_InFrame) throw new InvalidOperationException("EngineLoop.Reset cannot be called from inside a frame.");
			s_DeferDepth = 0;
			s_Deferred.Clear();
			for (int pass = 0; pass < 10; pass++)
			{
				GameObject[] all = s_GameObjects.ToArray();
				bool any = false;
				foreach (GameObject go in all)
				{
					if (go.m_Destroyed || (object)go.m_Transform.m_Parent != null) continue;
					any = true;
					DestroyNow(go);
				}
				if (!any) break;
			}
			foreach (GameObject go in s_GameObjects)
			{
				// Objects made by OnDestroy handlers during the passes above are dropped without messages.
				foreach (Component c in go.m_Components) c.m_Destroyed = true;
				go.m_Destroyed = true;
			}
			s_GameObjects.Clear();
			s_Behaviours.Clear();
			s_PendingStart.Clear();
			s_Deferred.Clear();
			s_DeferDepth = 0;
			s_PendingDestroys.Clear();
			s_FixedStep = 0;
			Coroutines.Clear();
			SceneManager.ResetInternal();
			Resources.ResetInternal();
			PlayerPrefs.ResetCache();
			Input.ResetInternal();
			Time.ResetInternal();
			Screen.ResetInternal();
			QualitySettings.ResetInternal();
			Cursor.ResetInternal();
			Application.ResetInternal();
			Physics.ResetInternal();
			Shader.ResetInternal();
			Gizmos.ResetInternal();
			RenderTexture.ResetInternal();
		}

		static void RunStarts()
		{
			for (int guard = 0; guard < 100 && s_PendingStart.Count > 0; guard++)
			{
				MonoBehaviour[] batch = s_PendingStart.ToArray();
				s_PendingStart.Clear();
				foreach (MonoBehaviour mb in batch)
				{
					mb.m_StartQueued = false;
					if (mb.m_Destroyed || mb.m_Started || !mb.m_EnableState) continue;
					mb.m_Started = true;
					Send(mb, Message.Start);
				}
			}
		}

		static void RunPhase(Message message)
		{
			MonoBehaviour[] all = s_Behaviours.ToArray();
			foreach (MonoBehaviour mb in all)
			{
				if (!mb.m_Destroyed && mb.m_Started && mb.m_EnableState && mb.m_Messages.Has(message))
					Send(mb, message);
			}
		}

		static void Compact()
		{
			s_GameObjects.RemoveAll(g => g.m_Destroyed);
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
		}

		// ---------------------------------------------------------------- messages

		internal enum Message { Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit, Count }

		/// <summary>The message methods one script type declares (any visibility, inherited, overrides), found once per type.</summary>
		internal sealed class MessageSet
		{
			static readonly Dictionary<Type, MessageSet> s_Cache = new Dictionary<Type, MessageSet>();
			internal readonly MethodInfo[] Methods = new MethodInfo[(int)Message.Count];

			public bool Has(Message m) { return Methods[(int)m] != null; }

			public static MessageSet For(Type type)
			{
				lock (s_Cache)
				{
					if (s_Cache.TryGetValue(type, out MessageSet set)) return set;
					set = new MessageSet();
					for (int i = 0; i < (int)Message.Count; i++)
						set.Methods[i] = FindMethod(type, ((Message)i).ToString(), 0);
					s_Cache[type] = set;
					return set;
				}
			}
		}

		/// <summary>The most derived instance method of that name with the given number of parameters, below the engine base classes.</summary>
		internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && !m.IsAbstract && !m.ContainsGenericParameters && m.GetParameters().Length == parameterCount)
						return m;
				}
			}
			return null;
		}

		internal static void Send(MonoBehaviour mb, Message message)
		{
			MethodInfo method = mb.m_Messages.Methods[(int)message];
			if (method == null) return;
			if (mb.m_MessageDelegates == null) mb.m_MessageDelegates = new Action[(int)Message.Count];
			Action call = mb.m_MessageDelegates[(int)message];
			if (call == null) call = mb.m_MessageDelegates[(int)message] = MakeCall(mb, method, message == Message.Start);
			try { call(); }
			catch (Exception e) { Debug.LogException(e, mb); }
		}

		static Action MakeCall(MonoBehaviour mb, MethodInfo method, bool isStart)
		{
			if (method.ReturnType == typeof(void))
				return (Action)Delegate.CreateDelegate(typeof(Action), mb, method);
			return () =>
			{
				object result = InvokeUnwrapped(method, mb, null);
				if (isStart && result is IEnumerator routine) mb.StartCoroutine(routine);
			};
		}

		internal static object InvokeUnwrapped(MethodInfo method, object target, object[] args)
		{
			try { return method.Invoke(target, args); }
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		/// <summary>Sends a parameterless message (by name) to a plain Object such as a ScriptableObject.</summary>
		internal static void SendSimple(Object target, string message)
		{
			MethodInfo method = FindMethod(target.GetType(), message, 0);
			if (method == null) return;
			try { InvokeUnwrapped(method, target, null); }
			catch (Exception e) { Debug.LogException(e, target); }
		}

		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> s_SendCache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		/// <summary>SendMessage to one object's scripts; true when at least one had the method.</summary>
		internal static bool SendMessageTo(GameObject go, string methodName, object value)
		{
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
				MethodInfo method;
				var key = new KeyValuePair<Type, string>(mb.GetType(), methodName);
				lock (s_SendCache)
				{
					if (!s_SendCache.TryGetValue(key, out method))
						s_SendCache[key] = method = FindMethod(key.Key, methodName, 1) ?? FindMethod(key.Key, methodName, 0);
				}
				if (method == null) continue;
				received = true;
				object[] args = null;
				if (method.GetParameters().Length == 1)
				{
					Type p = method.GetParameters()[0].ParameterType;
					args = new[] { value ?? (p.IsValueType ? Activator.CreateInstance(p) : null) };
				}
				try
				{
					object result = InvokeUnwrapped(method, mb, args);
					if (result is IEnumerator routine && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
				}
				catch (Exception e) { Debug.LogException(e, mb); }
			}
			return received;
		}

		/// <summary>OnApplicationQuit to every live script.</summary>
		internal static void SendApplicationQuit()
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				if (!mb.m_Destroyed && mb.m_Awoken) Send(mb, Message.OnApplicationQuit);
		}

		// ---------------------------------------------------------------- activation

		internal static void BeginDeferAwake() { s_DeferDepth++; }

		internal static void EndDeferAwake()
		{
			if (--s_DeferDepth > 0) return;
			s_DeferDepth = 0;
			while (s_Deferred.Count > 0)
			{
				MonoBehaviour[] batch = s_Deferred.ToArray();
				s_Deferred.Clear();
				foreach (MonoBehaviour mb in batch) ActivateBehaviour(mb);
			}
		}

		/// <summary>Awake (once) then OnEnable (if enabled) for a script whose object is active.</summary>
		static void ActivateBehaviour(MonoBehaviour mb)
		{
			if (mb.m_Destroyed || (object)mb.m_GameObject == null) return;
			if (s_DeferDepth > 0)
			{
				s_Deferred.Add(mb);
				return;
			}
			if (!mb.m_GameObject.activeInHierarchy) return;
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Send(mb, Message.Awake);
				if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) return;
			}
			if (mb.m_Enabled && !mb.m_EnableState)
			{
				mb.m_EnableState = true;
				Send(mb, Message.OnEnable);
				if (!mb.m_Started && !mb.m_StartQueued)
				{
					mb.m_StartQueued = true;
					s_PendingStart.Add(mb);
				}
			}
		}

		static void DisableBehaviour(MonoBehaviour mb)
		{
			if (!mb.m_EnableState) return;
			mb.m_EnableState = false;
			Send(mb, Message.OnDisable);
		}

		/// <summary>An object became active in the hierarchy: wake and enable the scripts below it.</summary>
		internal static void ActivateTree(GameObject root)
		{
			foreach (GameObject go in Subtree(root, false))
				foreach (Component c in go.m_Components.ToArray())
					if (c is MonoBehaviour mb) ActivateBehaviour(mb);
		}

		/// <summary>An object became inactive: OnDisable for the enabled scripts below it, and their coroutines stop.</summary>
		internal static void DeactivateTree(GameObject root)
		{
			foreach (GameObject go in Subtree(root, true))
			{
				foreach (Component c in go.m_Components.ToArray())
				{
					if (!(c is MonoBehaviour mb) || go.activeInHierarchy) continue;
					DisableBehaviour(mb);
					Coroutines.StopAll(mb);
				}
			}
		}

		internal static void OnEnabledChanged(Behaviour b)
		{
			if (!(b is MonoBehaviour mb) || mb.m_Destroyed || (object)mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy) return;
			if (mb.m_Enabled) ActivateBehaviour(mb);
			else DisableBehaviour(mb);
		}

		// ---------------------------------------------------------------- components

		internal static Component AddComponentInternal(GameObject go, Type type, bool addRequired)
		{
			if (type == null) throw new ArgumentNullException(nameof(type));
			if (!typeof(Component).IsAssignableFrom(type))
			{
				Debug.LogError("AddComponent asking for invalid type " + type.FullName);
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform) && !(go.m_Transform is RectTransform)) return ReplaceTransform(go);
				if (type.IsInstanceOfType(go.m_Transform)) return go.m_Transform;
				Debug.LogError("Can't add component '" + type.Name + "' to " + go.name + " because it already has a Transform.");
				return null;
			}
			if (type.IsAbstract || type.ContainsGenericParameters)
			{
				Debug.LogError("Can't add component of abstract or open generic type " + type.FullName);
				return null;
			}
			if (addRequired)
			{
				foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				{
					foreach (Type required in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					{
						if (required != null && !required.IsAbstract && (object)go.GetComponent(required) == null)
							AddComponentInternal(go, required, true);
					}
				}
			}
			var component = (Component)ObjectCloner.CreateInstance(type);
			if (component.m_InstanceID == 0) component.AssignNewInstanceID();
			component.m_GameObject = go;
			go.m_Components.Add(component);
			if (component is MonoBehaviour mb)
			{
				mb.m_Messages = MessageSet.For(type);
				s_Behaviours.Add(mb);
				if (go.activeInHierarchy) ActivateBehaviour(mb);
			}
			return component;
		}

		/// <summary>UI objects use a RectTransform: it takes the Transform's place in the hierarchy.</summary>
		static RectTransform ReplaceTransform(GameObject go)
		{
			Transform old = go.m_Transform;
			var rt = (RectTransform)Activator.CreateInstance(typeof(RectTransform), true);
			rt.m_GameObject = go;
			Vector3 localPosition = old.GetLocalPosition();
			rt.m_LocalRotation = old.m_LocalRotation;
			rt.m_LocalScale = old.m_LocalScale;
			rt.m_Parent = old.m_Parent;
			if ((object)old.m_Parent != null)
			{
				List<Transform> siblings = old.m_Parent.m_Children;
				siblings[siblings.IndexOf(old)] = rt;
			}
			foreach (Transform child in old.m_Children) child.m_Parent = rt;
			rt.m_Children.AddRange(old.m_Children);
			old.m_Children.Clear();
			old.m_Parent = null;
			rt.SetLocalPosition(localPosition);
			go.m_Components[go.m_Components.IndexOf(old)] = rt;
			go.m_Transform = rt;
			old.m_Destroyed = true;
			return rt;
		}

		// ---------------------------------------------------------------- destruction

		internal static void QueueDestroy(Object obj, float delay)
		{
			s_PendingDestroys.Add(new PendingDestroy { Target = obj, Due = Time.s_Time + Math.Max(0f, delay) });
		}

		static void ProcessDestroys()
		{
			for (int guard = 0; guard < 100; guard++)
			{
				var due = new List<Object>();
				s_PendingDestroys.RemoveAll(p =>
				{
					if (!Object.IsAlive(p.Target)) return true;
					if (p.Due > Time.s_Time + 1e-7) return false;
					due.Add(p.Target);
					return true;
				});
				if (due.Count == 0) return;
				foreach (Object o in due) DestroyNow(o);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (!Object.IsAlive(obj)) return;
			switch (obj)
			{
				case GameObject go:
					DestroyGameObject(go);
					break;
				case Transform t:
					Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
					break;
				case Component c:
					DestroyComponent(c);
					break;
				case ScriptableObject so:
					SendSimple(so, "OnDisable");
					SendSimple(so, "OnDestroy");
					so.m_Destroyed = true;
					break;
				default:
					obj.m_Destroyed = true;
					break;
			}
		}

		static readonly HashSet<GameObject> s_Dying = new HashSet<GameObject>();

		static void DestroyGameObject(GameObject go)
		{
			if (!s_Dying.Add(go)) return;
			try
			{
				if (go.activeInHierarchy)
				{
					bool active = go.m_ActiveSelf;
					go.m_ActiveSelf = false;
					DeactivateTree(go);
					go.m_ActiveSelf = active;
				}
				foreach (GameObject g in Subtree(go, true))
				{
					foreach (Component c in g.m_Components.ToArray())
					{
						if (c is MonoBehaviour mb && mb.m_Awoken && !mb.m_Destroyed)
						{
							Coroutines.StopAll(mb);
							Send(mb, Message.OnDestroy);
						}
					}
				}
				List<GameObject> tree = Subtree(go, true);
				go.m_Transform.AttachTo(null);
				foreach (GameObject g in tree)
				{
					foreach (Component c in g.m_Components)
					{
						c.m_Destroyed = true;
						if (c is MonoBehaviour mb)
						{
							Coroutines.StopAll(mb);
						}
					}
					g.m_Destroyed = true;
				}
			}
			finally { s_Dying.Remove(go); }
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb)
			{
				DisableBehaviour(mb);
				Coroutines.StopAll(mb);
				if (mb.m_Awoken) Send(mb, Message.OnDestroy);
			}
			c.m_GameObject.m_Components.Remove(c);
			c.m_Destroyed = true;
		}

		// ---------------------------------------------------------------- registry and queries

		internal static void RegisterGameObject(GameObject go)
		{
			go.m_SceneHandle = SceneManager.CreationHandle;
			s_GameObjects.Add(go);
		}

		internal static IEnumerable<GameObject> LiveGameObjects()
		{
			foreach (GameObject go in s_GameObjects.ToArray())
				if (!go.m_Destroyed) yield return go;
		}

		/// <summary>The object and its descendants, depth first; without includeInactive, inactive branches are skipped.</summary>
		internal static List<GameObject> Subtree(GameObject root, bool includeInactive)
		{
			var result = new List<GameObject>();
			if (includeInactive || root.activeInHierarchy || root.activeInPrefab) AddSubtree(root.m_Transform, includeInactive, result);
			return result;
		}

		static void AddSubtree(Transform t, bool includeInactive, List<GameObject> result)
		{
			result.Add(t.m_GameObject);
			foreach (Transform child in t.m_Children)
				if (includeInactive || child.m_GameObject.m_ActiveSelf) AddSubtree(child, includeInactive, result);
		}

		/// <summary>Live, active scene objects (or their components) of a type, oldest first.</summary>
		internal static List<Object> FindLiveObjects(Type type, bool firstOnly)
		{
			var result = new List<Object>();
			// Unity does not promise any order for found objects, so code that relies on creation
			// order here passes only against this stub.
			foreach (GameObject go in s_GameObjects)
			{
				if (go.m_Destroyed || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) result.Add(go);
				foreach (Component c in go.m_Components)
					if (!c.m_Destroyed && type.IsInstanceOfType(c)) result.Add(c);
				if (firstOnly && result.Count > 0) break;
			}
			return result;
		}

		internal static GameObject[] RootsOf(int sceneHandle)
		{
			var result = new List<GameObject>();
			foreach (GameObject go in s_GameObjects)
				if (!go.m_Destroyed && !go.m_IsPrefab && (object)go.m_Transform.m_Parent == null && go.m_SceneHandle == sceneHandle) result.Add(go);
			return result.ToArray();
		}

		internal static int RootIndex(GameObject go)
		{
			return Array.IndexOf(RootsOf(go.m_SceneHandle), go);
		}
	}
}
