/*
 * Prepares a book-digging quest. At start, the child dig triggers are moved onto the ground below
 * them, tilted to its slope and hidden, and Young is hidden one frame later. The intro shows the
 * triggers while Spit follows the lead player, and it waits for a progress counter to reach the
 * trigger count. Young then appears, and the talk with Young puts Spit with the player on red
 * against Young on blue.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class BuriedTreasureQuest : SimpleStoryQuest {
	[SerializeField]
	private DialogueChunk[] _poemNotFoundDialogue;
	[SerializeField]
	private DialogueChunk[] _conflictDialogue;
	private DigTrigger[] _digTriggers;

	protected override void Start() {
		base.Start();
		// The setup runs as a quest routine so it can yield a frame before hiding Young.
		AdventureManager.StartQuestRoutine(StartRoutine());
	}

	private IEnumerator StartRoutine() {
        RaycastHit groundHit = new RaycastHit();
		_digTriggers = GetComponentsInChildren<DigTrigger>();
		for (int i = 0; i < _digTriggers.Length; i++) {
			// Casts from one unit above each trigger straight down onto the common ground layer,
			// ignoring trigger colliders. A trigger with no ground below keeps its pose but is
			// still hidden.
			if (Physics.Raycast(_digTriggers[i].transform.position + Vector3.up, Vector3.down, out groundHit, float.PositiveInfinity, Tweakables.Common.commonGroundLayer, QueryTriggerInteraction.Ignore)) {
				_digTriggers[i].transform.position = groundHit.point;
				// The trigger faces along the hit normal and is then turned 90 degrees about its
				// local X axis, which lines up its up axis with the ground normal.
				_digTriggers[i].transform.LookAt(groundHit.point + groundHit.normal);
				_digTriggers[i].transform.rotation *= Quaternion.Euler(90f, 0f, 0f);
			}
			_digTriggers[i].gameObject.SetActive(false);
		}
		yield return null;
		PlayerNPCInput young = GetNPC(CharacterType.Young);
		young.gameObject.SetActive(false);
	}

	protected override IEnumerator IntroRoutine() {
		yield return PlayDialogue(_introDialogue, false);
		PlayerNPCInput young = GetNPC(CharacterType.Young);
		PlayerNPCInput spit = GetNPC(CharacterType.Spit);
		spit.SetFollowedActor(GetLeadPlayer());
		for (int i = 0; i < _digTriggers.Length; i++) {
			_digTriggers[i].gameObject.SetActive(true);
		}

		// The task completes once the progress key named after this object plus ".DigTriggers" is
		// at least the trigger count. The routine yields on the task itself.
		yield return new QuestTask(this, LocUtils.Translate("Dig up Spit's book!") + " {0}/{1}", SkinType.None, new ProgressCondition(name + ".DigTriggers", CompareType.GEqual, _digTriggers.Length, 0));
		yield return new WaitForSeconds(1f);
		yield return PlayDialogue(_poemNotFoundDialogue, false);
		QuestTask findYoungTask = new QuestTask(this, LocUtils.Translate("Find Young!"), SkinType.Young);
		young.gameObject.SetActive(true);
		yield return WaitTillNearNPC(young);
		findYoungTask.MarkComplete();
		MovePlayersToListenPose(young);
		yield return spit.GoToLocation(young.location);
		yield return PlayDialogue(_conflictDialogue, false);

		_playerTeamID = TeamID.Red;
		RegisterNPCAI(CharacterType.Spit, TeamID.Red);
		RegisterNPCAI(CharacterType.Young, TeamID.Blue);
	}

	protected override IEnumerator PostMatchRoutine() {
		yield return AdventureManager.StartQuestRoutine(base.PostMatchRoutine());
		SetPlayersLocked(true);
		PlayerNPCInput young = GetNPC(CharacterType.Young);
		SendNPCOffscreen(young);
		yield return new WaitForSeconds(1.7f);
		SetPlayersLocked(false);
	}
}
