/*
 * Story quest script: the player walks to Spit, Spit explains, and Peck walks over to share. Peck
 * then joins the player's Red team against Spit. After the match, NPC inputs are reset and the win
 * dialogue plays.
 */
using System.Collections;
using UnityEngine;

public class ArtIsSufferingQuest : SimpleStoryQuest {
	[SerializeField] DialogueChunk[] _spitExplainDialogue;
	[SerializeField] DialogueChunk[] _peckShareDialogue;

	protected override IEnumerator IntroRoutine() {
		yield return PlayDialogue(_introDialogue);

		PlayerNPCInput peck = GetNPC(CharacterType.Peck);
		PlayerNPCInput spit = GetNPC(CharacterType.Spit);
		
		// Find Spit
		QuestTask findSpitTask = new QuestTask(this, LocUtils.Translate("Go find Spit!"), SkinType.Spit);
		yield return WaitTillNearNPC(spit);
		findSpitTask.MarkComplete();
		
		// Passing true leaves players locked after Spit's lines, so they stay put while Peck walks
		// over.
		yield return PlayDialogue(_spitExplainDialogue, true);

		// Reset Peck's position
		if (!peck.IsVisible()) {
			peck.SnapToNearestOffscreenPos();
		}

		// Peck walks to spit
		yield return peck.GoToLocation(spit.location);
		yield return PlayDialogue(_peckShareDialogue);

		// Red is also Peck's team below, so Peck fights beside the players with Spit on the other
		// side.
		_playerTeamID = TeamID.Red;
		// Peck's going to beat up on spit
		RegisterNPCAI(CharacterType.Peck, TeamID.Red);
		RegisterNPCAI(CharacterType.Spit, TeamID.Blue);
	}

	protected override IEnumerator PostMatchRoutine() {
		for (int i = 0; i < PlayerManager.GetNPCs().Count; i++) {
			PlayerManager.GetNPCs()[i].ResetInputs();
		}

		yield return PlayDialogue(_winDialogue);
	}
}
