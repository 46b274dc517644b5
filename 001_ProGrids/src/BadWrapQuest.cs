/*
 * Scripts a quest in which the player is told to talk to Flop while Sniff walks over as well.
 * After a suspicious exchange, Sniff joins the player on red and Flop is on blue. After the match,
 * the base post-match routine runs to its end, then Sniff is sent away while player input is
 * locked.
 */
using System.Collections;

using UnityEngine;

public class BadWrapQuest : SimpleStoryQuest {
	[SerializeField]
	private DialogueChunk[] _flopSuspiciousDialogue;

	protected override IEnumerator IntroRoutine() {
		yield return PlayDialogue(_introDialogue, false);
		QuestTask findFlopTask = new QuestTask(this, LocUtils.Translate("Talk to Flop!") , SkinType.Flop);
		PlayerNPCInput sniff = GetNPC(CharacterType.Sniff);
		PlayerNPCInput flop = GetNPC(CharacterType.Flop);
		sniff.GoToLocation(flop.location);
		yield return WaitTillNearNPC(flop);
		findFlopTask.MarkComplete();
		MovePlayersToListenPose(flop);
		// The earlier walk toward Flop is not awaited. This call adds Sniff's own sub-location and
		// is awaited, so the dialogue starts only once Sniff has arrived.
		yield return sniff.GoToLocation(flop.location, sniff.GetSubLocationTag().GetSubLocation());
		yield return PlayDialogue(_flopSuspiciousDialogue, false);

		RegisterNPCAI(CharacterType.Sniff, TeamID.Red);
		RegisterNPCAI(CharacterType.Flop, TeamID.Blue);
		_playerTeamID = TeamID.Red;
	}

	protected override IEnumerator PostMatchRoutine() {
		yield return AdventureManager.StartQuestRoutine(base.PostMatchRoutine());
		SetPlayersLocked(true);
		PlayerNPCInput sniff = GetNPC(CharacterType.Sniff);
		SendNPCOffscreen(sniff);
		yield return new WaitForSeconds(1.5f);
		SetPlayersLocked(false);
	}
}
