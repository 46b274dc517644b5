/*
 * Scripts a story quest where BonBon follows the lead player to find Peck, then explains, and the
 * match is set with the players and Peck on Red against BonBon on Blue. After the match, NPC
 * inputs are reset and win or lose dialogue plays. BonBon then goes offscreen on a player win, or
 * Peck on a loss, before the players are unlocked.
 */
using System.Collections;
using UnityEngine;

public class SadShopperQuest : SimpleStoryQuest {
    protected override IEnumerator IntroRoutine() {
        yield return PlayDialogue(_introDialogue);

        PlayerNPCInput bonbon = GetNPC(CharacterType.BonBon);
        PlayerNPCInput peck = GetNPC(CharacterType.Peck);
        bonbon.SetFollowedActor(GetLeadPlayer());

        QuestTask findPeckTask = new QuestTask(this, LocUtils.Translate("Find Peck!"), SkinType.Peck);
        yield return WaitTillNearNPC(peck, true);
        findPeckTask.MarkComplete();

        MovePlayersToListenPose(peck);
        // Waiting for BonBon to reach Peck keeps the explaining dialogue from starting while
        // BonBon is still walking over.
        yield return bonbon.GoToLocation(peck.location, QuestSubLocation.Random);

        yield return PlayDialogue(_bonbonExplainDialogue);
        _playerTeamID = TeamID.Red;

        RegisterNPCAI(CharacterType.Peck, TeamID.Red);
        RegisterNPCAI(CharacterType.BonBon, TeamID.Blue);
    }

    protected override IEnumerator PostMatchRoutine() {
        foreach (PlayerNPCInput npc in PlayerManager.GetNPCs())
            npc.ResetInputs();

        bool playersWin = _matchResults.GetWinner().teamID == _playerTeamID;
        yield return PlayDialogue(playersWin ? _winDialogue : _loseDialogue, true);

        if(playersWin) {
            PlayerNPCInput bonbon = GetNPC(CharacterType.BonBon);
            SendNPCOffscreen(bonbon, LocationSortType.Random);
            yield return new WaitForSeconds(1.7f);
        } else {
            PlayerNPCInput peck = GetNPC(CharacterType.Peck);
            SendNPCOffscreen(peck, LocationSortType.Random);
            yield return new WaitForSeconds(1.7f);
        }
        SetPlayersLocked(false);
    }

    [SerializeField] private DialogueChunk[] _bonbonExplainDialogue;
}
