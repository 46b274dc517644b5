/*
 * Runs a linear story quest: it marks the quest started, opens interaction with the first
 * configured character and runs the intro. Unless a subclass cleared _playMatch, it then plays a
 * match and the post-match routine, and finally unlocks the players and marks the quest complete.
 * Intro and post-match are virtual coroutines that subclasses replace; both are started through
 * AdventureManager.StartQuestRoutine and awaited in order.
 */
using System.Collections;
using UnityEngine;

public class SimpleStoryQuest : StoryQuest {
    protected override IEnumerator QuestRoutine() {
        AdventureManager.MarkQuestStarted(this);
        AdventureManager.InteractWithNPC(_characterSetups[0].character, true);

        yield return Intro();
        if(_playMatch) {
            yield return PlayMatch();

            // Disable all chat triggers during post match
            for(int i = 0; i < GetNPCs().Count; i++)
                GetNPCs()[i].GetPayload().GetChatTrigger().enabledLens.AddRequest(new LensHandle<bool>(this, false));

            yield return PostMatch();

            // Removing the requests keyed to this quest from each NPC's chat trigger reverses the
            // disabling above.
            for(int i = 0; i < GetNPCs().Count; i++) {
                PlayerNPCInput npc = GetNPCs()[i];
                npc.GetPayload().GetChatTrigger().enabledLens.RemoveRequestsWithContext(this);
            }
        }

        SetPlayersLocked(false);

        AdventureManager.MarkQuestComplete(this);
        _questRoutine = null;
    }

    private Coroutine Intro() {
        return AdventureManager.StartQuestRoutine(IntroRoutine());
    }

    protected virtual IEnumerator IntroRoutine() {
        yield return PlayDialogue(_introDialogue);
        for(int i = 0; i < _characterSetups.Length; i++)
            RegisterNPCAI(_characterSetups[i].character, TeamID.Blue);

        // By default all configured characters are on Blue and the players on Red, so the players
        // face every NPC.
        _playerTeamID = TeamID.Red;
    }

    private Coroutine PostMatch() {
        return AdventureManager.StartQuestRoutine(PostMatchRoutine());
    }
    protected virtual IEnumerator PostMatchRoutine() {
        foreach (PlayerNPCInput npc in PlayerManager.GetNPCs())
            npc.ResetInputs();

        bool playersWin = _matchResults.GetWinner().teamID == _playerTeamID;
        yield return PlayDialogue(playersWin ? _winDialogue : _loseDialogue);
    }

    [SerializeField] protected DialogueChunk[] _winDialogue, _loseDialogue;
    protected bool _playMatch = true;
}
