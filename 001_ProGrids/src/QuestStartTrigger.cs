/*
 * An interaction trigger on a quest's NPC that starts the parent Quest. Its availability is
 * recomputed whenever AdventureManager reports a change of quest in progress. When it is usable,
 * the NPC's chat trigger is suppressed and a "?" world widget is shown, and the widget's distance
 * scaling turns on once its show routine ends. The widget is spawned on enable and recycled on
 * disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelroRen;
using InControl;
using LinqTools;
using PathologicalGames;
using TMPro;
using Tilde;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Placed on Quest Prefabs. Allows the user to start a quest upon interacting
/// </summary>
public class QuestStartTrigger : InteractTrigger
{
	/// <summary>
	/// Whether the parent is a Quest or not
	/// </summary>
	private bool _hasQuest;

	/// <summary>
	/// The Quest assigned to this Trigger
	/// </summary>
	private Quest _quest;

	/// <summary>
	/// NPC the player interacts with to start the Quest.
	/// </summary>
	private PlayerNPCInput _npc;

	[SerializeField]
	private ProgressCondition[] _startRequirements;

	protected WidgetTextFollowTarget _questNPCWidget;
	protected CameraDistanceScale _npcWidgetDistanceScale;

	private Coroutine _enableDistanceScaleRoutine;

	/// <summary>
	/// _npc is used by OnEnable, through OnChangeQuestInProgress, and by Start, so it must be set
	/// before the component is enabled.
	/// </summary>
	public void SetNPC(PlayerNPCInput npc)
	{
		_npc = npc;
	}

	public override string GetInteractionName()
	{
		return "Start " + _quest.GetQuestName();
	}

	public override bool CanBeUsed(PlayerManualInput input)
	{
		// Checks run in order: every start requirement is met, no quest is already in progress,
		// and the quest's type isn't completed today. Only then does the base class decide.
		for (int i = 0; i < _startRequirements.Length; i++)
		{
			if (!AdventureManager.Progress.IsMet(_startRequirements[i]))
			{
				return false;
			}
		}

		if (AdventureManager.HasQuestInProgress())
		{
			return false;
		}

		if (!_hasQuest)
		{
			_quest = GetComponentInParent<Quest>();
			// Uses Unity's object-to-bool conversion, so a missing Quest leaves _hasQuest false
			// and the lookup is retried on the next call.
			_hasQuest = _quest;
		}

		if (AdventureManager.GetQuestTypesCompleteToday().Contains(_quest.GetQuestType()))
		{
			return false;
		}
		
		return base.CanBeUsed(input);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		
		if (!_questNPCWidget)
		{
			_questNPCWidget = Tweakables.UI.questNPCPrefab.Spawn(UIManager.GetWorldUICanvas().transform);
			_questNPCWidget.SetText("?");
			_questNPCWidget.gameObject.SetActive(false);
			_npcWidgetDistanceScale = _questNPCWidget.GetComponent<CameraDistanceScale>(true);
		}

		if (_quest)
		{
			// Targets the head bone of the quest's first NPC; Start later retargets it to _npc's
			// head.
			_questNPCWidget.SetTarget(_quest.GetNPCs()[0].transform.GetBoneTagInChildren(BoneLocation.Head).transform);
		}

		AdventureManager.ChangeQuestInProgressCallback += OnChangeQuestInProgress;
		OnChangeQuestInProgress();
	}

	protected override void Start()
	{
		for (int i = 0; i < _startRequirements.Length; i++)
		{
			AdventureManager.Progress.SetConditionDefault(_startRequirements[i]);
		}

		if (!_hasQuest)
		{
			_quest = GetComponentInParent<Quest>();
			_hasQuest = _quest;
		}

		_questNPCWidget.SetTarget(_npc.transform.GetBoneTagInChildren(BoneLocation.Head).transform);

		base.Start();
	}

	public void OnChangeQuestInProgress()
	{
		// Clears this trigger's earlier request first, so repeated calls leave at most one false
		// request on the chat trigger.
		_npc.GetPayload().GetChatTrigger().enabledLens.RemoveRequestsWithContext(this);

		if (CanBeUsed(null))
		{
			_npc.GetPayload().GetChatTrigger().enabledLens.AddRequest(new LensHandle<bool>(this, false));
			_questNPCWidget.gameObject.SetActive(true);

			_enableDistanceScaleRoutine = StartCoroutine(WaitAndEnableDistanceScale());
		}
		else
		{
			if (_enableDistanceScaleRoutine != null)
			{
				StopCoroutine(_enableDistanceScaleRoutine);
				_enableDistanceScaleRoutine = null;
			}

			_npcWidgetDistanceScale.enabled = false;
			
			_questNPCWidget.Hide();
		}
	}

	private IEnumerator WaitAndEnableDistanceScale()
	{
		// Polls each frame until the widget's show routine has finished, then turns distance
		// scaling on.
		while (_questNPCWidget.GetShowRoutine() != null)
		{
			yield return null;
		}

		_npcWidgetDistanceScale.enabled = true;
		_enableDistanceScaleRoutine = null;
	}
	
	public override Coroutine Interact(PlayerManualInput input)
	{
		_quest.BeginQuest();

		return base.Interact(input);
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		if (_questNPCWidget)
		{
			_questNPCWidget.Recycle();
			// Nulled after recycling so the next OnEnable spawns a fresh widget.
			_questNPCWidget = null;
		}

		AdventureManager.ChangeQuestInProgressCallback -= OnChangeQuestInProgress;
	}
}
