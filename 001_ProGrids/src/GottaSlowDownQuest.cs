/*
 * Runs a story quest in which Hedgie patrols a spline before the intro, halting whenever the lead
 * player comes within _minNearDist and resuming once they move away. Start launches the patrol,
 * OnDisable stops it and OnEnable restarts it, with _pastStart and _pastRunAroundSection deciding
 * whether a restart is allowed. IntroRoutine ends the patrol, has the players confront Young twice
 * with Hedgie along, then sets the players and Hedgie on Red against Young on Blue. After a lost
 * match, Hedgie leaves while the players are held locked.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class GottaSlowDownQuest : SimpleStoryQuest
{
    [SerializeField]
    private DialogueChunk[] _youngBrushOffDialogue;
    [SerializeField]
    private DialogueChunk[] _hedgieExplainDialogue;
    [SerializeField]
    private DialogueChunk[] _hedgieStandUpDialogue;

    /// <summary>
    /// Set only after Start has launched the patrol, so an OnEnable that runs before Start does not
    /// start a second copy.
    /// </summary>
    private bool _pastStart = false;
    /// <summary>
    /// Set when IntroRoutine begins; from then on, re-enabling the component no longer resumes the
    /// patrol.
    /// </summary>
    private bool _pastRunAroundSection = false;

    private Coroutine _runAroundBiomeRoutine = null;

	private void OnEnable()
	{
        if (_pastStart && _pastRunAroundSection == false)
        {
            _runAroundBiomeRoutine = AdventureManager.StartQuestRoutine(RunAroundBiomeRoutine());
        }
	}

    protected override void Start()
    {
        base.Start();

        _runAroundBiomeRoutine = AdventureManager.StartQuestRoutine(RunAroundBiomeRoutine());

        _pastStart = true;
    }

    IEnumerator RunAroundBiomeRoutine()
    {
        PlayerNPCInput hedgie = GetNPC(CharacterType.Hedgie);

        // Each pass patrols until the lead player is within _minNearDist, halts Hedgie with
        // ClearRoutines, then waits for the player to move back out before patrolling again; the
        // loop only ends when stopped from outside.
        while(true)
        {
            hedgie.PatrolSpline();

            while((GetLeadPlayer().transform.position - hedgie.transform.position).magnitude >= _minNearDist)
            {
                yield return null;
            }

            hedgie.ClearRoutines();

            while ((GetLeadPlayer().transform.position - hedgie.transform.position).magnitude < _minNearDist)
            {
                yield return null;
            }
        }
    }

    void ClearRunAroundBiomeRoutine()
    {
        // Nulling the handle makes a later call, such as OnDisable after the intro has already
        // cleared it, do nothing.
        if(_runAroundBiomeRoutine != null)
        {
            AdventureManager.instance.StopCoroutine(_runAroundBiomeRoutine);
            _runAroundBiomeRoutine = null;
        }
    }

    protected override IEnumerator IntroRoutine()
    {
        // The patrol is stopped and Hedgie halted before the intro dialogue, so Hedgie stays put
        // while it plays.
        ClearRunAroundBiomeRoutine();

        PlayerNPCInput hedgie = GetNPC(CharacterType.Hedgie);
        hedgie.ClearRoutines();

        _pastRunAroundSection = true;

        yield return PlayDialogue(_introDialogue, false);

        hedgie.SetFollowedActor(GetLeadPlayer());

        QuestTask standUpTask = new QuestTask(this, "Stand up to Young!".Translate(), SkinType.Young);

        PlayerNPCInput young = GetNPC(CharacterType.Young);
        yield return WaitTillNearNPC(young, true);

        standUpTask.MarkComplete();
        
        MovePlayersToListenPose(young);
        yield return hedgie.GoToLocation(young.location, QuestSubLocation.Random);
        yield return PlayDialogue(_youngBrushOffDialogue, true);

        // The send-off is not awaited here, so Hedgie's explanation plays while Young walks away.
        Coroutine sendOffscreenRoutine = SendNPCOffscreen(young, LocationSortType.Random);

        yield return new WaitForSeconds(1.7f);

        yield return PlayDialogue(_hedgieExplainDialogue, false);

        hedgie.SetFollowedActor(GetLeadPlayer());

        standUpTask = new QuestTask(this, "Stand up to Young... Again!".Translate());
        // Yielding the stored Coroutine waits until Young's send-off finishes, so the next
        // proximity wait only starts once Young has left.
        yield return sendOffscreenRoutine;
        yield return WaitTillNearNPC(young, true);

        standUpTask.MarkComplete();
        
        MovePlayersToListenPose(young);
        yield return hedgie.GoToLocation(young.location, QuestSubLocation.Random);
        yield return PlayDialogue(_hedgieStandUpDialogue, false);

        _playerTeamID = TeamID.Red;
        RegisterNPCAI(CharacterType.Hedgie, TeamID.Red);
        RegisterNPCAI(CharacterType.Young, TeamID.Blue);
    }

    protected override IEnumerator PostMatchRoutine()
    {
        // Every NPC's inputs are reset before the result dialogue; the NPC list is fetched again
        // on each pass.
        for(int i = 0; i < PlayerManager.GetNPCs().Count; ++i)
        {
            PlayerManager.GetNPCs()[i].ResetInputs();
        }

        bool playersWin = _matchResults.GetWinner().teamID == _playerTeamID;

        yield return PlayDialogue(playersWin ? _winDialogue : _loseDialogue, false);

        if(playersWin == false)
        {
            // On a loss the players stay locked until Hedgie has fully gone offscreen.
            SetPlayersLocked(true);
            PlayerNPCInput hedgie = GetNPC(CharacterType.Hedgie);

            yield return SendNPCOffscreen(hedgie, LocationSortType.Random);
            SetPlayersLocked(false);
        }
    }

    private void OnDisable()
    {
        ClearRunAroundBiomeRoutine();
    }
}
