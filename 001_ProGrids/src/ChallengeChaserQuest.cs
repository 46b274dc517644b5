/*
 * Has the player approach a number of hub NPCs outside the quest's character setups, each marked
 * with a "!" widget, before finding Young. Each approach adds one to a stored progress counter and
 * plays a refusal line from that NPC. Once the required count is met, the remaining widgets are
 * cleared, and finding Young leads to the match.
 */
using LinqTools;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class ChallengeChaserQuest : SimpleStoryQuest {
	[SerializeField]
	private DialogueChunk[] _talkToLines;
	[SerializeField]
	private DialogueChunk[] _youngReactDialogue;
	[SerializeField]
	private int _requiredTalkToCount = 3;
	private List<int> _heardLineIndices = new List<int>();
	private string _challengerProgressKey = "ChallengeChaserQuest.ChallengeAttempts";

	protected override IEnumerator IntroRoutine() {
		yield return PlayDialogue(_introDialogue, false);

		List<PlayerNPCInput> otherNPCs = AdventureManager.GetActiveNPCs().ToList();
		for (int i = 0; i < otherNPCs.Count; i++) {
			if (_characterSetups.Any(cs => cs.character == otherNPCs[i].GetPlayer().GetInfo().character)) {
				otherNPCs.RemoveAt(i--);
			}
		}

		QuestTask talkToTask = new QuestTask(this, LocUtils.Translate("Find a challenger!") + " {0}/{1}", SkinType.None, new ProgressCondition(_challengerProgressKey, CompareType.Equal, 3, 0));
		for (int i = 0; i < otherNPCs.Count; i++) {
			SetNPCWidgetActive(otherNPCs[i], true, "!");
		}
		int numTalkedTo = 0;
		// Polls every frame. Each pass handles at most one NPC within _minNearDist of the lead
		// player, then breaks out of the for loop and yields a frame.
		while (numTalkedTo < _requiredTalkToCount) {
			for (int i = 0; i < otherNPCs.Count; i++) {
				float focusDist = Vector3.Distance(GetLeadPlayer().transform.position, otherNPCs[i].transform.position);
				if (focusDist < _minNearDist) {
					numTalkedTo++;
					AdventureManager.Progress.SetRelative(_challengerProgressKey, 1);
					// A refusal line is picked at random and redrawn until it is one not yet
					// heard, so challengers say different lines until every line has been heard.
					if (_heardLineIndices.Count >= _talkToLines.Length) {
						// Clearing the history once every line is heard keeps the redraw loop
						// finite. For example, with 3 lines, the fourth NPC starts a fresh cycle.
						_heardLineIndices.Clear();
					}
					int refuseLineIndex = Random.Range(0, _talkToLines.Length);
					while (_heardLineIndices.Contains(refuseLineIndex)) {
						refuseLineIndex = Random.Range(0, _talkToLines.Length);
					}
					_heardLineIndices.Add(refuseLineIndex);
					// _heardLineIndices.Last() is the index just added, and the line is spoken as
					// that NPC's character.
					yield return PlayDialogue(new[] { _talkToLines[_heardLineIndices.Last()] }, false, otherNPCs[i].GetPlayer().GetInfo().character);
					SetNPCWidgetActive(otherNPCs[i], false, null);
					otherNPCs.RemoveAt(i--);
					break;
				}
			}
			yield return null;
		}
		for (int i = 0; i < otherNPCs.Count; i++) {
			SetNPCWidgetActive(otherNPCs[i], false, null);
		}

		QuestTask findYoungTask = new QuestTask(this, LocUtils.Translate("Find Young!"), SkinType.Young);
		PlayerNPCInput young = GetNPC(CharacterType.Young);
		yield return WaitTillNearNPC(young);
		findYoungTask.MarkComplete();
		yield return PlayDialogue(_youngReactDialogue, false);

		_playerTeamID = TeamID.Red;
		RegisterNPCAI(CharacterType.Young, TeamID.Blue);
	}
}
