/*
 * Runs a hide-and-seek intro in which the players, with Scout following the lead player, find
 * Remmy three times. After each of the first two finds, Remmy is sent to a random offscreen spot
 * and a fresh find task begins. After the third find, Scout joins the players on Red against Remmy
 * on Blue. Post-match, the base routine runs first, then both NPCs leave for one shared offscreen
 * location.
 */
using System.Collections;
using UnityEngine;

public class HideAndScoutQuest : SimpleStoryQuest
{
    [SerializeField]
    private DialogueChunk[] _found1Dialogue;
    [SerializeField]
    private DialogueChunk[] _found2Dialogue;
    [SerializeField]
    private DialogueChunk[] _found3Dialogue;
    [SerializeField]
    private DialogueChunk[] _finishDialogue;

    protected override IEnumerator IntroRoutine()
    {
        yield return PlayDialogue(_introDialogue, false);

        PlayerNPCInput scout = GetNPC(CharacterType.Scout);
        scout.SetFollowedActor(GetLeadPlayer());

        QuestTask findRemmyTask = new QuestTask(this, "Find Remmy!".Translate(), SkinType.Remmy);

        PlayerNPCInput remmy = GetNPC(CharacterType.Remmy);
        yield return WaitTillNearNPC(remmy);

        findRemmyTask.MarkComplete();
        
        MovePlayersToListenPose(remmy);
        yield return scout.GoToLocation(remmy.location, QuestSubLocation.Random);
        yield return PlayDialogue(_found1Dialogue, true);

        // The send-off is not awaited; the fixed 1.7 second wait gives Remmy time to leave before
        // the players are unlocked and the next search starts.
        SendNPCOffscreen(remmy, LocationSortType.Random);
        yield return new WaitForSeconds(1.7f);

        findRemmyTask = new QuestTask(this, "Find Remmy!".Translate(), SkinType.Remmy);
        SetPlayersLocked(false);
        
        // Scout is pointed back at the lead player after having walked to Remmy.
        scout.SetFollowedActor(GetLeadPlayer());
        yield return WaitTillNearNPC(remmy);

        findRemmyTask.MarkComplete();
        
        MovePlayersToListenPose(remmy);
        yield return scout.GoToLocation(remmy.location, QuestSubLocation.Random);
        yield return PlayDialogue(_found2Dialogue, true);

        SendNPCOffscreen(remmy, LocationSortType.Random);
        yield return new WaitForSeconds(1.7f);

        findRemmyTask = new QuestTask(this, "Find Remmy!".Translate(), SkinType.Remmy);
        SetPlayersLocked(false);

        scout.SetFollowedActor(GetLeadPlayer());
        yield return WaitTillNearNPC(remmy);

        findRemmyTask.MarkComplete();
        
        MovePlayersToListenPose(remmy);
        yield return scout.GoToLocation(remmy.location, QuestSubLocation.Random);
        yield return PlayDialogue(_found3Dialogue, false);

        _playerTeamID = TeamID.Red;
        RegisterNPCAI(CharacterType.Scout, TeamID.Red);
        RegisterNPCAI(CharacterType.Remmy, TeamID.Blue);
    }

    protected override IEnumerator PostMatchRoutine()
    {
        // Running the base post-match routine as a nested quest routine and yielding it waits for
        // all of it to finish before the closing dialogue.
        yield return AdventureManager.StartQuestRoutine(base.PostMatchRoutine());

        yield return PlayDialogue(_finishDialogue, true);

        PlayerNPCInput remmy = GetNPC(CharacterType.Remmy);
        PlayerNPCInput scout = GetNPC(CharacterType.Scout);

        // One offscreen location is picked for both NPCs so they exit to the same place; Scout
        // leaves 0.8 seconds ahead of Remmy.
        QuestLocation location = AdventureManager.GetOffscreenLocationTag(LocationSortType.Random).GetLocation();
        SendNPCOffscreen(scout, location);
        yield return new WaitForSeconds(0.8f);
        SendNPCOffscreen(remmy, location);
        yield return new WaitForSeconds(1.7f);

        SetPlayersLocked(false);
    }
}
