/*
 * Runs an intro in which Spit follows the lead player to BonBon, ending with BonBon offended and
 * the players and Spit on Red against BonBon on Blue. Post-match, NPC inputs are reset and the win
 * dialogue plays.
 */
using System.Collections;
using UnityEngine;

public class ProblematicPoemQuest : SimpleStoryQuest
{
    [SerializeField]
    private DialogueChunk[] _bonbonOffendedDialogue;

    protected override IEnumerator IntroRoutine()
    {
        yield return PlayDialogue(_introDialogue, false);

        PlayerNPCInput spit = GetNPC(CharacterType.Spit);
        spit.SetFollowedActor(GetLeadPlayer());

        QuestTask findBonBonTask = new QuestTask(this, "Find BonBon!".Translate(), SkinType.BonBon);

        PlayerNPCInput bonbon = GetNPC(CharacterType.BonBon);
        yield return WaitTillNearNPC(bonbon, true);

        findBonBonTask.MarkComplete();

        MovePlayersToListenPose(bonbon);
        yield return spit.GoToLocation(bonbon.location, QuestSubLocation.Random);
        yield return PlayDialogue(_bonbonOffendedDialogue, false);

        _playerTeamID = TeamID.Red;
        RegisterNPCAI(CharacterType.Spit, TeamID.Red);
        RegisterNPCAI(CharacterType.BonBon, TeamID.Blue);
    }

    protected override IEnumerator PostMatchRoutine()
    {
        for (int i = 0; i < PlayerManager.GetNPCs().Count; ++i)
        {
            PlayerManager.GetNPCs()[i].ResetInputs();
        }

        // The win dialogue plays without reading _matchResults, so it plays whichever team won.
        yield return PlayDialogue(_winDialogue, true);
    }
}
