/*
 * After the player finds Hedgie, the stored "FuryWorryQuest.HelpHedgie" flag picks the path.
 * Helping brings Allie to Hedgie, while refusing sends the player to find Allie, after which
 * Hedgie walks to Allie. On both paths the player and Hedgie are blue against Allie on red.
 * Post-match resets NPC inputs, plays the win or lose lines, and after a loss sends Allie
 * offscreen.
 */
using System.Collections;

using UnityEngine;

public class FuryWorryQuest : SimpleStoryQuest {
	[SerializeField]
	private DialogueChunk[] _hedgieExplainDialogue;
	[SerializeField]
	private DialogueChunk[] _allieRageDialogue;
	[SerializeField]
	private DialogueChunk[] _allieOffendedDialogue;
	[SerializeField]
	private DialogueChunk[] _hedgieStandUpDialogue;

	protected override IEnumerator IntroRoutine() {
		yield return PlayDialogue(_introDialogue, false);
		QuestTask findHedgieTask = new QuestTask(this, LocUtils.Translate("Find Hedgie!"), SkinType.Hedgie);
		PlayerNPCInput hedgie = GetNPC(CharacterType.Hedgie);
		yield return WaitTillNearNPC(hedgie);
		findHedgieTask.MarkComplete();
		yield return PlayDialogue(_hedgieExplainDialogue, true);

		_playerTeamID = TeamID.Blue;
		RegisterNPCAI(CharacterType.Allie, TeamID.Red);
		RegisterNPCAI(CharacterType.Hedgie, TeamID.Blue);

		PlayerNPCInput allie = GetNPC(CharacterType.Allie);
		if (AdventureManager.Progress.GetBool("FuryWorryQuest.HelpHedgie")) {
			AdventureManager.InteractWithNPC(CharacterType.Hedgie, true);
			// An NPC that is not visible is first snapped to the nearest offscreen point, so it
			// walks in from just out of view.
			if (!allie.IsVisible()) {
				allie.SnapToNearestOffscreenPos();
			}
			yield return allie.GoToLocation(hedgie.location);
			yield return PlayDialogue(_allieRageDialogue, false);
		} else {
			AdventureManager.InteractWithNPC(CharacterType.Hedgie, false);
			// Only this branch unlocks player movement before the player goes looking for Allie.
			SetPlayersLocked(false);
			QuestTask findAllieTask = new QuestTask(this, LocUtils.Translate("Find Allie!"), SkinType.Allie);
			yield return WaitTillNearNPC(allie);
			findAllieTask.MarkComplete();
			yield return PlayDialogue(_allieOffendedDialogue, true);
			if (!hedgie.IsVisible()) {
				hedgie.SnapToNearestOffscreenPos();
			}
			yield return hedgie.GoToLocation(allie.location);
			yield return PlayDialogue(_hedgieStandUpDialogue, false);
		}
	}

	protected override IEnumerator PostMatchRoutine() {
		for (int i = 0; i < PlayerManager.GetNPCs().Count; i++)
			PlayerManager.GetNPCs()[i].ResetInputs();
		bool playersWin = _matchResults.GetWinner().teamID == _playerTeamID;
		yield return PlayDialogue(playersWin ? _winDialogue : _loseDialogue, false);
		if (!playersWin) {
			SetPlayersLocked(true);
			PlayerNPCInput allie = GetNPC(CharacterType.Allie);
			SendNPCOffscreen(allie);
			yield return new WaitForSeconds(1.7f);
			SetPlayersLocked(false);
		}
	}
}
