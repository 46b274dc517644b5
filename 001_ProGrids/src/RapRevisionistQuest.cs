/*
 * Scripts a story quest where Flop leaves offscreen, BonBon explains, and a saved progress flag
 * picks whether BonBon agrees or insists before the player leads BonBon to Flop. Both branches run
 * the same find-Flop sequence and differ only in the dialogue before and after it. Teams are set
 * before the search, with the players on Red beside BonBon and Flop on Blue. After the match, NPC
 * inputs are reset, and whether Red won picks the win or lose dialogue.
 */
using System.Collections;
using UnityEngine;

public class RapRevisionistQuest : SimpleStoryQuest {
    protected override IEnumerator IntroRoutine() {
        yield return PlayDialogue(_introDialogue, true);

        PlayerNPCInput flop = GetNPC(CharacterType.Flop);
        SendNPCOffscreen(flop, LocationSortType.Random);
        yield return new WaitForSeconds(1.7f);

        yield return PlayDialogue(_bonbonExplainDialogue, true);
        
        RegisterNPCAI(CharacterType.Flop, TeamID.Blue);
        RegisterNPCAI(CharacterType.BonBon, TeamID.Red);
        _playerTeamID = TeamID.Red;

        PlayerNPCInput bonbon = GetNPC(CharacterType.BonBon);
        QuestTask findFlopTask = new QuestTask(this, LocUtils.Translate("Find Flop!"), SkinType.Flop);

        if (AdventureManager.Progress.GetBool("RapRevisionistQuest.HelpBonBon")) {
            yield return PlayDialogue(_bonbonAgreeDialogue);

            // BonBon follows the lead player during the search; once the player is near Flop, the
            // players are posed to listen, and the coroutine waits for BonBon to reach Flop's
            // location before the dialogue starts.
            bonbon.SetFollowedActor(GetLeadPlayer());
            yield return WaitTillNearNPC(flop, true);
            findFlopTask.MarkComplete();
            MovePlayersToListenPose(flop);
            yield return bonbon.GoToLocation(flop.location, QuestSubLocation.Random);

            yield return PlayDialogue(_flopAngryDialogue);
        } else {
            yield return PlayDialogue(_bonbonInsistDialogue);

            bonbon.SetFollowedActor(GetLeadPlayer());
            yield return WaitTillNearNPC(flop, true);
            findFlopTask.MarkComplete();
            MovePlayersToListenPose(flop);
            yield return bonbon.GoToLocation(flop.location, QuestSubLocation.Random);

            yield return PlayDialogue(_bonbonAngryDialogue);
        }
    }

    protected override IEnumerator PostMatchRoutine() {
        foreach (PlayerNPCInput npc in PlayerManager.GetNPCs())
            npc.ResetInputs();

        // Red is BonBon's team, so this flag is true when BonBon's side wins; the chosen dialogue
        // follows that result.
        bool bonbonWins = _matchResults.GetWinner().teamID == TeamID.Red;
        yield return PlayDialogue(bonbonWins ? _winDialogue : _loseDialogue);
    }

    [SerializeField] private DialogueChunk[] _bonbonExplainDialogue,
                                             _bonbonAgreeDialogue,
                                             _bonbonInsistDialogue,
                                             _flopAngryDialogue,
                                             _bonbonAngryDialogue;
}
