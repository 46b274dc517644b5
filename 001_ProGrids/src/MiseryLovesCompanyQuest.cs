/*
 * Runs an intro in which Piotr follows the lead player to Peck, then branches on a saved flag.
 * Agreeing with Piotr turns off the match and both NPCs show sad emotes; otherwise the players on
 * Red face every character in _characterSetups on Blue. Post-match, NPC inputs are reset and the
 * win dialogue plays.
 */
using System.Collections;
using UnityEngine;

public class MiseryLovesCompanyQuest : SimpleStoryQuest
{
    [SerializeField]
    private DialogueChunk[] _meetPeckDialogue;
    [SerializeField]
    private DialogueChunk[] _agreeWithPiotrDialogue;
    [SerializeField]
    private DialogueChunk[] _offendPiotrDialogue;

    protected override IEnumerator IntroRoutine()
    {
        yield return PlayDialogue(_introDialogue, false);

        PlayerNPCInput piotr = GetNPC(CharacterType.Piotr);
        piotr.SetFollowedActor(GetLeadPlayer());

        QuestTask findPeckTask = new QuestTask(this, "Find Peck!".Translate(), SkinType.Peck);

        PlayerNPCInput peck = GetNPC(CharacterType.Peck);
        yield return WaitTillNearNPC(peck, true);

        findPeckTask.MarkComplete();

        MovePlayersToListenPose(peck);
        yield return piotr.GoToLocation(peck.location, QuestSubLocation.Random);
        yield return PlayDialogue(_meetPeckDialogue, false);

        if (AdventureManager.Progress.GetBool("MiseryLovesCompanyQuest.HelpPiotr"))
        {
            // Clearing _playMatch in this branch is what turns the match off; no teams are
            // registered here.
            _playMatch = false;
            yield return PlayDialogue(_agreeWithPiotrDialogue, false);
            piotr.PlayEmote(EmoteType.Sad);
            peck.PlayEmote(EmoteType.Sad);
        }
        else
        {
            yield return PlayDialogue(_offendPiotrDialogue, false);

            _playerTeamID = TeamID.Red;

            for(int i = 0; i < _characterSetups.Length; ++i)
            {
                RegisterNPCAI(_characterSetups[i].character, TeamID.Blue);
            }
        }
    }

    protected override IEnumerator PostMatchRoutine()
    {
        for (int i = 0; i < PlayerManager.GetNPCs().Count; ++i)
        {
            PlayerManager.GetNPCs()[i].ResetInputs();
        }

        // The win dialogue plays without reading _matchResults.
        yield return PlayDialogue(_winDialogue, false);
    }
}
