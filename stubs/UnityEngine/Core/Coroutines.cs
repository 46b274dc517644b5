// Stand-in for Unity's coroutines and yield instructions: Coroutine, YieldInstruction, WaitForSeconds (scaled time),
// WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction, WaitUntil and AsyncOperation, run by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	/// <summary>A yield that holds its coroutine while keepWaiting is true (checked once per frame).</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}

	/// <summary>A background operation (scene load/unload, asset unload); yield it to wait until isDone.</summary>
	public class AsyncOperation : YieldInstruction
	{
		internal float m_Progress;
		internal bool m_IsDone;
		/// <summary>
		/// Stays null: Unity's public completed event is absent, so nothing can add a handler and
		/// Complete invokes none.
		/// </summary>
		Action<AsyncOperation> m_Completed;

		/// <summary>
		/// Unity's AsyncOperation also has a priority property, which this one lacks.
		/// </summary>
		public bool isDone { get { return m_IsDone; } }
		public float progress { get { return m_Progress; } }

		/// <summary>While false, a scene load stops at progress 0.9 and does not activate.</summary>
		public bool allowSceneActivation { get; set; } = true;

		internal void Complete()
		{
			m_Progress = 1f;
			m_IsDone = true;
			Action<AsyncOperation> handlers = m_Completed;
			m_Completed = null;
			try { handlers?.Invoke(this); }
			catch (Exception e) { Debug.LogException(e); }
		}
	}

	/// <summary>A running routine; yield it from another coroutine to wait for its end.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { None, NextFrame, Seconds, FixedStep, EndOfFrame, Coroutine, Async }

		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal readonly List<IEnumerator> m_Stack = new List<IEnumerator>();
		internal bool m_Done;
		internal Wait m_Wait;
		internal int m_WaitFrame;
		internal double m_WaitTime;
		internal long m_WaitTarget;
		internal object m_WaitObject;
		internal List<Coroutine> m_Waiters;

		internal Coroutine() { }
	}

	/// <summary>The coroutine scheduler EngineLoop drives.</summary>
	internal static class Coroutines
	{
		static readonly List<Coroutine> s_Running = new List<Coroutine>();
		static readonly Dictionary<MonoBehaviour, List<Coroutine>> s_ByOwner = new Dictionary<MonoBehaviour, List<Coroutine>>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { m_Owner = owner, m_Routine = routine };
			c.m_Stack.Add(routine);
			s_Running.Add(c);
			if (!s_ByOwner.TryGetValue(owner, out List<Coroutine> list)) s_ByOwner[owner] = list = new List<Coroutine>();
			list.Add(c);
			Step(c);
			return c;
		}

		internal static void Stop(Coroutine c) { Finish(c, false); }

		internal static void StopAll(MonoBehaviour owner)
		{
			if (!s_ByOwner.TryGetValue(owner, out List<Coroutine> list)) return;
			foreach (Coroutine c in list.ToArray()) Finish(c, false);
		}

		internal static void Clear()
		{
			s_Running.Clear();
			s_ByOwner.Clear();
		}

		/// <summary>
		/// Ends a coroutine. Routines waiting on it go on at once when it ran to its end, or at the next frame's
		/// coroutine pass when it was stopped.
		/// </summary>
		static void Finish(Coroutine c, bool completed)
		{
			if (c.m_Done) return;
			c.m_Done = true;
			c.m_Stack.Clear();
			c.m_WaitObject = null;
			if (s_ByOwner.TryGetValue(c.m_Owner, out List<Coroutine> list))
			{
				list.Remove(c);
				if (list.Count == 0) s_ByOwner.Remove(c.m_Owner);
			}
			if (c.m_Waiters == null) return;
			foreach (Coroutine waiter in c.m_Waiters.ToArray())
			{
				if (waiter.m_Done || waiter.m_Wait != Coroutine.Wait.Coroutine || !ReferenceEquals(waiter.m_WaitObject, c)) continue;
				if (completed && Object.IsAlive(waiter.m_Owner) && waiter.m_Owner.gameObject.activeInHierarchy)
				{
					waiter.m_Wait = Coroutine.Wait.None;
					Step(waiter);
				}
				else
				{
					waiter.m_Wait = Coroutine.Wait.NextFrame;
					waiter.m_WaitFrame = Time.frameCount;
				}
			}
			c.m_Waiters = null;
		}

		/// <summary>Runs the routine to its next yield; nested IEnumerators (and custom yields) run inside it.</summary>
		static void Step(Coroutine c)
		{
			for (int guard = 0; !c.m_Done; guard++)
			{
				if (guard > 100000)
				{
					Debug.LogError("Coroutine on '" + c.m_Owner.name + "' yielded finished instructions 100000 times in one frame; it waits a frame.");
					SetWait(c, null);
					return;
				}
				IEnumerator top = c.m_Stack[c.m_Stack.Count - 1];
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e)
				{
					Debug.LogException(e, c.m_Owner);
					Finish(c, false);
					return;
				}
				if (c.m_Done) return;
				if (!more)
				{
					c.m_Stack.RemoveAt(c.m_Stack.Count - 1);
					if (c.m_Stack.Count == 0)
					{
						Finish(c, true);
						return;
					}
					continue;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator nested)
				{
					c.m_Stack.Add(nested);
					continue;
				}
				SetWait(c, yielded);
				return;
			}
		}

		static void SetWait(Coroutine c, object yielded)
		{
			c.m_WaitFrame = Time.frameCount;
			c.m_WaitObject = null;
			switch (yielded)
			{
				case WaitForSeconds w:
					c.m_Wait = Coroutine.Wait.Seconds;
					c.m_WaitTime = (EngineLoop.s_InFixed ? Time.s_FixedTime : Time.s_Time) + w.m_Seconds;
					break;
				case WaitForFixedUpdate _:
					c.m_Wait = Coroutine.Wait.FixedStep;
					c.m_WaitTarget = EngineLoop.s_InFixed ? EngineLoop.s_FixedStep : EngineLoop.s_FixedStep + 1;
					break;
				case WaitForEndOfFrame _:
					c.m_Wait = Coroutine.Wait.EndOfFrame;
					c.m_WaitTarget = EngineLoop.s_InEndOfFrame || !EngineLoop.s_InFrame ? Time.frameCount + 1 : Time.frameCount;
					break;
				case Coroutine other when !other.m_Done:
					c.m_Wait = Coroutine.Wait.Coroutine;
					c.m_WaitObject = other;
					if (other.m_Waiters == null) other.m_Waiters = new List<Coroutine>();
					other.m_Waiters.Add(c);
					break;
				case AsyncOperation op:
					c.m_Wait = Coroutine.Wait.Async;
					c.m_WaitObject = op;
					break;
				default:
					c.m_Wait = Coroutine.Wait.NextFrame;
					break;
			}
		}

		static void Resume(Func<Coroutine, bool> ready)
		{
			foreach (Coroutine c in s_Running.ToArray())
			{
				if (c.m_Done) continue;
				if (!Object.IsAlive(c.m_Owner))
				{
					Finish(c, false);
					continue;
				}
				if (ready(c))
				{
					c.m_Wait = Coroutine.Wait.None;
					Step(c);
				}
			}
			s_Running.RemoveAll(c => c.m_Done);
		}

		internal static void ResumeAfterFixedStep()
		{
			Resume(c => c.m_Wait == Coroutine.Wait.FixedStep && EngineLoop.s_FixedStep >= c.m_WaitTarget);
		}

		internal static void ResumeAfterUpdate()
		{
			int frame = Time.frameCount;
			double now = Time.s_Time;
			Resume(c =>
			{
				if (c.m_WaitFrame >= frame) return false;
				switch (c.m_Wait)
				{
					case Coroutine.Wait.NextFrame: return true;
					case Coroutine.Wait.Seconds: return now + 1e-7 >= c.m_WaitTime;
					case Coroutine.Wait.Async: return ((AsyncOperation)c.m_WaitObject).isDone;
					default: return false;
				}
			});
		}

		internal static void ResumeEndOfFrame()
		{
			Resume(c => c.m_Wait == Coroutine.Wait.EndOfFrame && Time.frameCount >= c.m_WaitTarget);
		}
	}
}
