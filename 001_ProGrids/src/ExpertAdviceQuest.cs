/*
 * Branches on the stored "ExpertAdviceQuest.HelpJaws" choice. Helping puts the player on red with
 * Jaws against Piotr, and refusing puts the player on blue opposite Jaws. Post-match resets NPC
 * inputs and picks the win or lose dialogue set for that branch by comparing the winning team with
 * the player's. After a loss, Jaws is sent offscreen.
 */
using System.Collections;

using UnityEngine;

public class ExpertAdviceQuest : SimpleStoryQuest {
	[SerializeField]
	private DialogueChunk[] _jawsExplainDialogue;
	[SerializeField]
	private DialogueChunk[] _helpJawsDialogue;
	[SerializeField]
	private DialogueChunk[] _jawsOffendedDialogue;
	[SerializeField]
	private DialogueChunk[] _offendJawsWinDialogue;
	[SerializeField]
	private DialogueChunk[] _offendJawsLoseDialogue;

	protected override IEnumerator IntroRoutine() {
		yield return PlayDialogue(_introDialogue, false);
		PlayerNPCInput piotr = GetNPC(CharacterType.Piotr);
		SendNPCOffscreen(piotr);
		yield return new WaitForSeconds(1.7f);
		yield return PlayDialogue(_jawsExplainDialogue, false);
		// Jaws is registered on red before the branch, so in the refusal branch the player's blue
		// team faces Jaws.
		RegisterNPCAI(CharacterType.Jaws, TeamID.Red);
		PlayerNPCInput jaws = GetNPC(CharacterType.Jaws);
		bool helpJaws = AdventureManager.Progress.GetBool("ExpertAdviceQuest.HelpJaws");
		AdventureManager.InteractWithNPC(CharacterType.Jaws, helpJaws);
		if (helpJaws) {
			QuestTask findPiotrTask = new QuestTask(this, LocUtils.Translate("Find Piotr!"), SkinType.Piotr);
			jaws.SetFollowedActor(GetLeadPlayer());
			yield return WaitTillNearNPC(piotr);
			findPiotrTask.MarkComplete();

			_playerTeamID = TeamID.Red;
			RegisterNPCAI(CharacterType.Piotr, TeamID.Blue);
			MovePlayersToListenPose(piotr);
			yield return jaws.GoToLocation(piotr.location);
			yield return PlayDialogue(_helpJawsDialogue, false);
		} else {
			_playerTeamID = TeamID.Blue;
			yield return PlayDialogue(_jawsOffendedDialogue, false);
		}
	}

	protected override IEnumerator PostMatchRoutine() {
		// Make NPCs go back to following users.
		for (int i = 0; i < PlayerManager.GetNPCs().Count; i++)
			PlayerManager.GetNPCs()[i].ResetInputs();

		bool helpJaws = AdventureManager.Progress.GetBool("ExpertAdviceQuest.HelpJaws");
		var winDialogue = helpJaws ? _winDialogue : _offendJawsWinDialogue;
		var loseDialogue = helpJaws ? _loseDialogue : _offendJawsLoseDialogue;
		// The result depends on the _playerTeamID set by the intro, so the intro must have run
		// first.
		bool playersWin = _matchResults.GetWinner().teamID == _playerTeamID;
		yield return PlayDialogue(playersWin ? winDialogue : loseDialogue, false);
		if (!playersWin) {
			SetPlayersLocked(true);
			PlayerNPCInput jaws = GetNPC(CharacterType.Jaws);
			SendNPCOffscreen(jaws);
			yield return new WaitForSeconds(1.7f);
			SetPlayersLocked(false);
		}
	}
}
