/*
 * Puts a beret on Remmy at Start, then runs an intro in which Sniff follows the lead player until
 * they reach Remmy, ending with Remmy's questions.
 */
using System.Collections;
using UnityEngine;

public class LostAndFoundQuest : SimpleStoryQuest
{
    [SerializeField]
    private DialogueChunk[] _remmyQuestionsDialogue;

    private HatType _hatType = HatType.Beret;

    protected override void Start()
    {
        base.Start();

        PlayerNPCInput remmy = GetNPC(CharacterType.Remmy);
        remmy.GetPlayer().SetHat(_hatType);
    }

    protected override IEnumerator IntroRoutine()
    {
        yield return PlayDialogue(_introDialogue, false);

        // Teams are set before the search begins: the players and Sniff on Red, Remmy on Blue.
        _playerTeamID = TeamID.Red;
        RegisterNPCAI(CharacterType.Sniff, TeamID.Red);
        RegisterNPCAI(CharacterType.Remmy, TeamID.Blue);

        PlayerNPCInput sniff = GetNPC(CharacterType.Sniff);
        sniff.SetFollowedActor(GetLeadPlayer());

        PlayerNPCInput remmy = GetNPC(CharacterType.Remmy);

        // The task reads as a hunt for the beret, but it completes on reaching Remmy, who wears
        // it.
        QuestTask findRemmyTask = new QuestTask(this, "Find Sniff's beret!".Translate());
        yield return WaitTillNearNPC(remmy, true);
        findRemmyTask.MarkComplete();

        MovePlayersToListenPose(remmy);
        yield return sniff.GoToLocation(remmy.location, QuestSubLocation.Random);

        yield return PlayDialogue(_remmyQuestionsDialogue, false);
    }
}
