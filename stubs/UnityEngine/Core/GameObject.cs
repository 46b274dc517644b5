// Stand-in for UnityEngine.GameObject: a named holder of components with a Transform, active state that runs
// Awake/OnEnable/OnDisable down the hierarchy, tags, layers, component queries and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal string m_Tag = "Untagged";
		internal int m_SceneHandle;
		internal bool m_IsPrefab;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, typeof(Transform)) { }

		public GameObject(string name, params Type[] components) : this(name, typeof(Transform))
		{
			if (components == null) return;
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, Type transformType)
		{
			m_Name = name ?? string.Empty;
			var t = (Transform)Activator.CreateInstance(transformType, true);
			t.m_GameObject = this;
			m_Transform = t;
			m_Components.Add(t);
			EngineLoop.RegisterGameObject(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and logs an
		/// error for any other value.
		/// </summary>
		public int layer { get; set; }
		public bool isStatic { get; set; }

		/// <summary>
		/// Any string is stored here, and null becomes "Untagged". Unity instead throws for a tag
		/// that is not defined in the project's tag manager.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }

		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (m_Destroyed) return false;
				for (Transform t = m_Transform; ; t = t.m_Parent)
				{
					GameObject go = t.m_GameObject;
					if (!go.m_ActiveSelf) return false;
					if ((object)t.m_Parent == null) return !go.m_IsPrefab;
				}
			}
		}

		/// <summary>Active in a prefab asset: it and its parents are active up to a prefab root (lookups treat it as active).</summary>
		internal bool activeInPrefab
		{
			get
			{
				if (m_Destroyed) return false;
				for (Transform t = m_Transform; ; t = t.m_Parent)
				{
					if (!t.m_GameObject.m_ActiveSelf) return false;
					if ((object)t.m_Parent == null) return t.m_GameObject.m_IsPrefab;
				}
			}
		}

		public void SetActive(bool value)
		{
			if (m_Destroyed || m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			bool now = activeInHierarchy;
			if (was == now) return;
			if (now) EngineLoop.ActivateTree(this);
			else EngineLoop.DeactivateTree(this);
		}

		/// <summary>The root of this object's hierarchy.</summary>
		internal GameObject RootObject
		{
			get
			{
				Transform t = m_Transform;
				while ((object)t.m_Parent != null) t = t.m_Parent;
				return t.m_GameObject;
			}
		}

		/// <summary>Host/test API (not Unity's): creates an empty prefab asset root.</summary>
		public static GameObject CreatePrefab(string name)
		{
			var go = new GameObject(name);
			go.m_IsPrefab = true;
			go.m_SceneHandle = 0;
			return go;
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			if (m_Destroyed) throw new InvalidOperationException("Cannot add a component to a destroyed GameObject.");
			return EngineLoop.AddComponentInternal(this, componentType, true);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in m_Components)
				if (c is T found) return found;
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		/// <summary>The first component whose class is named type (short or full name).</summary>
		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
				if (c.GetType().Name == type || c.GetType().FullName == type) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			var result = new List<T>();
			foreach (Component c in m_Components)
				if (c is T found) result.Add(found);
			return result.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			foreach (GameObject go in EngineLoop.Subtree(this, includeInactive))
				foreach (Component c in go.m_Components)
					if (c is T found) return found;
			return default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var result = new List<T>();
			foreach (GameObject go in EngineLoop.Subtree(this, includeInactive))
				foreach (Component c in go.m_Components)
					if (c is T found) result.Add(found);
			return result.ToArray();
		}

		public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

		public T GetComponentInParent<T>(bool includeInactive)
		{
			for (Transform t = m_Transform; (object)t != null; t = t.m_Parent)
			{
				if (!includeInactive && !t.m_GameObject.activeInHierarchy && !t.m_GameObject.activeInPrefab) continue;
				foreach (Component c in t.m_GameObject.m_Components)
					if (c is T found) return found;
			}
			return default(T);
		}
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		/// <summary>Calls the named method on every script of this object (disabled ones too; not when inactive).</summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = activeInHierarchy && EngineLoop.SendMessageTo(this, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// ---- finding ----

		/// <summary>Finds an active GameObject by name, or by a path such as "Root/Child".</summary>
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			foreach (GameObject go in EngineLoop.LiveGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (slash < 0)
				{
					if (go.m_Name == name) return go;
				}
				else if ((object)go.m_Transform.m_Parent == null && go.m_Name == path.Substring(0, slash))
				{
					Transform found = go.m_Transform.Find(path.Substring(slash + 1));
					if ((object)found != null && found.gameObject.activeInHierarchy) return found.gameObject;
				}
			}
			return null;
		}
	}
}
