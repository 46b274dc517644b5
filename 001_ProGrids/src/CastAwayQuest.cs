/*
 * Scripts a quest in which Remmy leaves, Young explains, casts appear on Remmy's feet, and Young
 * follows the lead player until the player reaches Remmy. Young then becomes the blue opponent,
 * with the player on red. Post-match sends Young away while player input is locked.
 */
using System.Collections;

using UnityEngine;

public class CastAwayQuest : SimpleStoryQuest {
	[SerializeField]
	private DialogueChunk[] _youngExplainDialogue;
	[SerializeField]
	private DialogueChunk[] _conflictDialogue;

	protected override IEnumerator IntroRoutine() {
		yield return PlayDialogue(_introDialogue, true);
		PlayerNPCInput remmy = GetNPC(CharacterType.Remmy);
		PlayerNPCInput young = GetNPC(CharacterType.Young);
		// The fixed 1.7-second wait gives Remmy's exit time to play out before Young speaks.
		SendNPCOffscreen(remmy);
		yield return new WaitForSeconds(1.7f);
		yield return PlayDialogue(_youngExplainDialogue, false);
		// Put casts on Remmy's feet.
		PropUtils.GetPropTagInChildren(remmy.transform, PropType.LeftFootCast, true).gameObject.SetActive(true);
		PropUtils.GetPropTagInChildren(remmy.transform, PropType.RightFootCast, true).gameObject.SetActive(true);
		young.SetFollowedActor(GetLeadPlayer());
		QuestTask findRemmyTask = new QuestTask(this, LocUtils.Translate("Find Remmy!"), SkinType.Remmy);
		yield return WaitTillNearNPC(remmy);
		findRemmyTask.MarkComplete();
		MovePlayersToListenPose(remmy);
		yield return young.GoToLocation(remmy.location);
		yield return PlayDialogue(_conflictDialogue, false);

		_playerTeamID = TeamID.Red;
		RegisterNPCAI(CharacterType.Young, TeamID.Blue);
	}

	protected override IEnumerator PostMatchRoutine() {
		yield return AdventureManager.StartQuestRoutine(base.PostMatchRoutine());
		SetPlayersLocked(true);
		PlayerNPCInput young = GetNPC(CharacterType.Young);
		SendNPCOffscreen(young);
		yield return new WaitForSeconds(1.5f);
		SetPlayersLocked(false);
	}
}
