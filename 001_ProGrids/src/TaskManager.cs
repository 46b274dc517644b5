/*
 * Tracks the quest tasks currently registered and lets callers check for, clear or wait on them.
 * Tasks are grouped by a context object, and contexts are compared by reference, so only the same
 * object instance counts as a match.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;

public class TaskManager : Singleton<TaskManager> {
	private List<QuestTask> _activeTasks = new List<QuestTask>();

	public static void RegisterTask(QuestTask task) {
		instance._activeTasks.Add(task);
	}

	public static void DeregisterTask(QuestTask task) {
		instance._activeTasks.Remove(task);
	}

	public static bool AnyTasksWithContext(object context) {
		for (int i = 0; i < instance._activeTasks.Count; i++) {
			if (instance._activeTasks[i].GetContext() == context) {
				return true;
			}
		}
		return false;
	}

	public static void ClearAll() {
		for (int i = 0; i < instance._activeTasks.Count; i++) {
			// Each task's own Clear runs before the list is emptied.
			instance._activeTasks[i].Clear();
		}
		instance._activeTasks.Clear();
	}

	public static Coroutine WaitForTasksWithContext(object context) {
		// The matching tasks are captured here, so tasks registered later with the same context
		// are not waited on. With no match it returns null and starts no coroutine.
		List<QuestTask> tasksWithContext = new List<QuestTask>();
		for (int i = 0; i < instance._activeTasks.Count; i++) {
			if (instance._activeTasks[i].GetContext() == context) {
				tasksWithContext.Add(instance._activeTasks[i]);
			}
		}
		if (tasksWithContext.Count > 0) {
			return instance.StartCoroutine(instance.WaitForTasksWithContextRoutine(tasksWithContext));
		}
		return null;
	}

	/// <summary>
	/// Polls once per frame and finishes as soon as no captured task reports keepWaiting.
	/// </summary>
	private IEnumerator WaitForTasksWithContextRoutine(List<QuestTask> tasksWithContext) {
		while (true) {
			bool anyWaiting = false;
			for (int i = 0; i < tasksWithContext.Count; i++) {
				if (tasksWithContext[i].keepWaiting) {
					anyWaiting = true;
					break;
				}
			}
			if (!anyWaiting) {
				break;
			}
			yield return null;
		}
	}
}
