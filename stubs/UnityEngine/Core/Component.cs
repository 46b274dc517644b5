// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: components belong to a GameObject; Behaviour adds
// enabled (OnEnable/OnDisable); MonoBehaviour scripts get their messages from EngineLoop and run coroutines.
using System;
using System.Collections;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return (object)m_GameObject != null ? m_GameObject.m_Transform : null; } }

		internal override string GetNameInternal() { return (object)m_GameObject != null ? m_GameObject.name : m_Name; }
		internal override void SetNameInternal(string value) { if ((object)m_GameObject != null) m_GameObject.name = value; else m_Name = value; }

		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;

		/// <summary>Turning a script on or off on an active object sends OnEnable/OnDisable.</summary>
		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				EngineLoop.OnEnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled { get { return m_Enabled && !m_Destroyed && (object)m_GameObject != null && m_GameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		// Message state, kept by EngineLoop.
		internal bool m_Awoken;       // Awake has been sent
		internal bool m_EnableState;  // OnEnable sent and not followed by OnDisable
		internal bool m_Started;      // Start has been sent
		internal bool m_StartQueued;
		internal EngineLoop.MessageSet m_Messages;
		internal Action[] m_MessageDelegates;

		/// <summary>Runs the routine now up to its first yield, then each frame as its yields say.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: routine is null");
				return null;
			}
			if (m_Destroyed || (object)m_GameObject == null || !m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return Coroutines.Start(this, routine);
		}

		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_Owner == this) Coroutines.Stop(routine); }
		public void StopAllCoroutines() { Coroutines.StopAll(this); }
	}
}
