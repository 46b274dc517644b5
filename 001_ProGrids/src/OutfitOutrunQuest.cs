/*
 * Runs an intro in which a saved flag chooses sides in a clash between BonBon and Young. Helping
 * BonBon puts the players on Blue, with BonBon following them to Young; warning Young puts them on
 * Red and sends BonBon ahead to Young. Either way the conflict dialogue plays, and Young is set on
 * Red and BonBon on Blue. After the match, the losing NPC is sent offscreen and the players are
 * unlocked.
 */
using System.Collections;
using UnityEngine;

public class OutfitOutrunQuest : SimpleStoryQuest
{
    [SerializeField]
    private DialogueChunk[] _helpBonBonDialogue;
    [SerializeField]
    private DialogueChunk[] _helpYoungDialogue;
    [SerializeField]
    private DialogueChunk[] _conflictDialogue;

    protected override IEnumerator IntroRoutine()
    {
        yield return PlayDialogue(_introDialogue, false);

        PlayerNPCInput bonBon = GetNPC(CharacterType.BonBon);
        PlayerNPCInput young = GetNPC(CharacterType.Young);

        if (AdventureManager.Progress.GetBool("OutfitOutrun.HelpBonBon"))
        {            
            yield return PlayDialogue(_helpBonBonDialogue, false);

            QuestTask findYoungTask = new QuestTask(this, "Get Young's attention!".Translate());

            bonBon.SetFollowedActor(GetLeadPlayer());
            yield return WaitTillNearNPC(young, true);

            findYoungTask.MarkComplete();

            MovePlayersToListenPose(young);
            yield return bonBon.GoToLocation(young.location, QuestSubLocation.Random);

            _playerTeamID = TeamID.Blue;
        }
        else
        {
            yield return PlayDialogue(_helpYoungDialogue, false);

            QuestTask findYoungTask = new QuestTask(this, "Warn Young!".Translate(), SkinType.Young);

            // Not awaited, so BonBon heads for Young while the players search; the later
            // GoToLocation moves BonBon to the sub-location its own tag gives.
            bonBon.GoToLocation(young.location, QuestSubLocation.Random);
            yield return WaitTillNearNPC(young, true);

            findYoungTask.MarkComplete();

            MovePlayersToListenPose(young);
            yield return bonBon.GoToLocation(young.location, bonBon.GetSubLocationTag().GetSubLocation());

            _playerTeamID = TeamID.Red;
        }

        yield return PlayDialogue(_conflictDialogue, false);

        RegisterNPCAI(CharacterType.Young, TeamID.Red);
        RegisterNPCAI(CharacterType.BonBon, TeamID.Blue);
    }

    protected override IEnumerator PostMatchRoutine()
    {
        // Blue is BonBon's team in both branches, so this picks the winner by character, not by
        // whether the players won.
        if (_matchResults.GetWinner().teamID == TeamID.Blue)
        {
            // it's bonbon who wins
            yield return PlayDialogue(_winDialogue, true);

            PlayerNPCInput young = GetNPC(CharacterType.Young);
            SendNPCOffscreen(young, LocationSortType.Random);
        }
        else
        {
            // young wins
            yield return PlayDialogue(_loseDialogue, true);

            PlayerNPCInput bonBon = GetNPC(CharacterType.BonBon);
            SendNPCOffscreen(bonBon, LocationSortType.Random);
        }

        // The wait gives the losing NPC time to walk off before the players can move again.
        yield return new WaitForSeconds(1.7f);

        SetPlayersLocked(false);
    }
}
