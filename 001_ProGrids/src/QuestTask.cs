/*
 * An on-screen quest task that coroutines can yield on. Construction spawns its widget and
 * registers it with TaskManager. With a progress condition, it also listens on that condition's
 * save key, updating the widget text and completing itself once the condition is met. Completing
 * or hiding plays a delayed exit on TaskManager that destroys the widget and deregisters; Clear
 * does both at once.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class QuestTask : CustomYieldInstruction {
	ProgressCondition _condition;
	WidgetQuestTask _taskWidget;
	string _text = string.Empty;
	object _context;

	Coroutine _finishRoutine;
	
	bool _finished;

	public QuestTask(
		object context,
		string text,
		SkinType skinType = SkinType.None,
		ProgressCondition condition = null
	) {
		_context = context;
		_text = text;
		_condition = condition;
		
		PanelQuest questPanel = UIManager.GetPanel<PanelQuest>();
		_taskWidget = questPanel.SpawnTaskWidget();
		_taskWidget.SetShown(true);
		_taskWidget.SetText(_text);
		_taskWidget.SetCharacterShown(skinType == SkinType.None ? null : PlayerManager.GetSkinData(skinType).GetSprite());

		if (_condition != null) {
			// Listen for updates
			AdventureManager.Progress.AddListener(_condition.GetSaveKey(), OnConditionDataChanged);
			AdventureManager.Progress.SetConditionDefault(_condition);
		}
		
		TaskManager.RegisterTask(this);
	}

	/// <summary>
	/// &amp;&amp; binds tighter than ||, so this waits while a condition exists and is unmet, or
	/// while the exit routine runs.
	/// </summary>
	public override bool keepWaiting {
		get { return _condition != null && !AdventureManager.Progress.IsMet(_condition) || _finishRoutine != null; }
	}

	public object GetContext() {
		return _context;
	}

	public bool IsFinished() {
		return _finished;
	}

	public Coroutine MarkComplete() {
		_taskWidget.SetChecked(true);
		return Hide();
	}
	
	public Coroutine Hide() {
		_finished = true;
		if (_condition != null) {
			AdventureManager.Progress.RemoveListener(_condition.GetSaveKey(), OnConditionDataChanged);
		}
		
		// Restarting replaces any running exit, so only the latest run destroys the widget and
		// deregisters.
		if (_finishRoutine != null) TaskManager.instance.StopCoroutine(_finishRoutine);
		_finishRoutine = TaskManager.instance.StartCoroutine(FinishRoutine());
		return _finishRoutine;
	}

	public void Clear() {
		if (_condition != null) {
			AdventureManager.Progress.RemoveListener(_condition.GetSaveKey(), OnConditionDataChanged);
		}

		if (_taskWidget) {
			PanelQuest questPanel = UIManager.GetPanel<PanelQuest>();
			questPanel.DestroyTaskWidget(_taskWidget);
		}
		
		TaskManager.DeregisterTask(this);
	}

	/// <summary>
	/// Leaves 0.7 s before the hide animation, then destroys the widget and deregisters.
	/// </summary>
	IEnumerator FinishRoutine() {
		yield return new WaitForSeconds(0.7f);

		yield return _taskWidget.SetShown(false);
		PanelQuest questPanel = UIManager.GetPanel<PanelQuest>();
		questPanel.DestroyTaskWidget(_taskWidget);
		
		TaskManager.DeregisterTask(this);
		_finishRoutine = null;
	}

	void OnConditionDataChanged() {
		object formatArg = null;
		switch (_condition.GetDataType()) {
			case CompareDataType.Int:
				formatArg = AdventureManager.Progress.GetInt(_condition.GetSaveKey());
				break;
			case CompareDataType.Float:
				formatArg = AdventureManager.Progress.GetFloat(_condition.GetSaveKey());
				break;
			case CompareDataType.Bool:
				formatArg = AdventureManager.Progress.GetBool(_condition.GetSaveKey());
				break;
		}
		
		// {0} in the task text receives the current saved value and {1} the condition's compare
		// value. Completion fires only while no exit routine is running.
		_taskWidget.SetText(string.Format(_text, formatArg, _condition.GetCompareValue()));

		if (AdventureManager.Progress.IsMet(_condition) && _finishRoutine == null) {
			MarkComplete();
		}
	}
}
