// Stand-in for UnityEngine.Events (UnityAction, UnityEvent, UnityEvent<T0>): runtime listeners that
// Invoke calls in the order they were added. Scene-serialized (persistent) listeners don't exist here.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>Listener list shared by the UnityEvent shapes. The list is runtime state: a copied
	/// (instantiated) event starts without the original's listeners, as in Unity.</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] private List<Delegate> _calls;

		private List<Delegate> Calls { get { return _calls ?? (_calls = new List<Delegate>()); } }

		protected void AddCall(Delegate call) { if (call != null) Calls.Add(call); }

		public void RemoveAllListeners() { Calls.Clear(); }

		/// <summary>A copy, so listeners may add or remove listeners while being called.</summary>
		protected Delegate[] Snapshot() { return Calls.ToArray(); }
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }

		public void Invoke()
		{
			foreach (Delegate call in Snapshot())
				((UnityAction)call)();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }

		public void Invoke(T0 arg0)
		{
			foreach (Delegate call in Snapshot())
				((UnityAction<T0>)call)(arg0);
		}
	}
}
