/*
 * Runs an intro in which the players pass Flop's mixtape to active NPCs that are not in this
 * quest's _characterSetups, each marked with a "!" widget. Each time the lead player comes within
 * _minNearDist of one, a progress counter rises, that NPC speaks one random line not yet heard and
 * drops out of the pool, until _requiredTalkToCount NPCs have been reached. The players then find
 * Flop and face Flop from Red against Blue.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Linq;

public class MixtapeMixupQuest : SimpleStoryQuest
{
    [SerializeField]
    private DialogueChunk[] _talkToLines;
    [SerializeField]
    private DialogueChunk[] _flopReactDialogue;

    [SerializeField]
    private int _requiredTalkToCount = 3;

    /// <summary>
    /// Indices into _talkToLines already played, so no line repeats until all have been heard.
    /// </summary>
    private List<int> _heardLineIndices = new List<int>();

    private string _mixtapeProgressKey = "MixtapeMixupQuest.GiveAttempts";

    protected override IEnumerator IntroRoutine()
    {
        yield return PlayDialogue(_introDialogue, false);

        List<PlayerNPCInput> otherNPCs = AdventureManager.GetActiveNPCs().ToList();

        for(int i = 0; i < otherNPCs.Count; ++i)
        {
            // RemoveAt(i--) steps the index back so the element shifted into slot i is still
            // checked.
            if(_characterSetups.Any( (cs) => cs.character == otherNPCs[i].GetPlayer().GetInfo().character ))
            {
                otherNPCs.RemoveAt(i--);
            }
        }

        // The task's condition is met when the stored progress value under _mixtapeProgressKey is
        // at least 3.
        QuestTask giveTapesTask = new QuestTask(this, "Pass out Flop's mixtape!".Translate() + " {0}/{1}", SkinType.None,
            new ProgressCondition(_mixtapeProgressKey, CompareType.GEqual, 3));

        // show remaining players
        for(int i = 0; i < otherNPCs.Count; ++i)
        {
            SetNPCWidgetActive(otherNPCs[i], true, text: "!");
        }

        // wait until talked to # of NPCs
        int numTalkedTo = 0;

        while (numTalkedTo < _requiredTalkToCount)
        {
            // At most one NPC is handled per frame: the break leaves the scan after a match, and
            // yield return null waits for the next frame.
            for(int i =0; i < otherNPCs.Count; ++i)
            {
                float focusDist = Vector3.Distance(GetLeadPlayer().transform.position, otherNPCs[i].transform.position);

                if(focusDist < _minNearDist)
                {
                    ++numTalkedTo;

                    AdventureManager.Progress.SetRelative(_mixtapeProgressKey, 1);

                    // Rerolls until an unheard line appears; once every line has been heard,
                    // they are all open again.
                    if (_heardLineIndices.Count >= _talkToLines.Length)
                    {
                        _heardLineIndices.Clear();
                    }
                    // Example: with 4 lines and indices 0, 2 and 3 heard, rerolls continue until 1
                    // comes up; on the fifth talk all 4 are heard, so the list is cleared first
                    // and any line may play.
                    int refuseLineIndex = Random.Range(0, _talkToLines.Length);

                    while (_heardLineIndices.Contains(refuseLineIndex))
                    {
                        refuseLineIndex = Random.Range(0, _talkToLines.Length);
                    }

                    _heardLineIndices.Add(refuseLineIndex);
                    DialogueChunk[] dialogueChunks = new DialogueChunk[] { _talkToLines[_heardLineIndices.Last()] };
                    // The chosen NPC is passed as the speaker of its line.
                    yield return PlayDialogue(dialogueChunks, false, otherNPCs[i].GetPlayer().GetInfo().character);

                    SetNPCWidgetActive(otherNPCs[i], false);
                    otherNPCs.RemoveAt(i--);
                    break;
                }
            }

            yield return null;
        }

        // hide remaining players
        for (int i = 0; i < otherNPCs.Count; ++i)
        {
            SetNPCWidgetActive(otherNPCs[i], false);
        }

        // If the loop ended with the progress condition still unmet, the tape task is hidden
        // rather than left open.
        if(giveTapesTask.IsFinished() == false)
        {
            giveTapesTask.Hide();
        }

        QuestTask findFlopTask = new QuestTask(this, "Break the bad news to Flop!".Translate());

        PlayerNPCInput flop = GetNPC(CharacterType.Flop);
        yield return WaitTillNearNPC(flop, true);

        findFlopTask.MarkComplete();

        yield return PlayDialogue(_flopReactDialogue, false);

        _playerTeamID = TeamID.Red;
        RegisterNPCAI(CharacterType.Flop, TeamID.Blue);
    }
}
