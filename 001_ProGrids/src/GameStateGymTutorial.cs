/*
 * Runs the gym tutorial as one linear coroutine. It starts with the shared side-room setup and
 * spawns a kinematic Scout NPC whose chat trigger is switched off. It turns the players toward the
 * camera and locks their controls, then plays the intro. Four stages follow in a fixed order:
 * jump, stomp and kick, go to the punching bags, and flop. Each stage yields a quest task tied to
 * a progress key, then plays dialogue. Stage two moves Scout, so stage three's meeting spot
 * depends on it. The routine ends by queuing the hat shop quest and showing the exit trigger.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A side room where we tutorialize the gym
/// </summary>
public class GameStateGymTutorial : GameStateSideRoom
{
    /// <summary>
    /// Scout NPC spawned on entry. StompKickTutorialRoutine later re-parents it to the
    /// punching-bags location.
    /// </summary>
    private PlayerNPCInput _npcScout;
    /// <summary>
    /// Found in the loaded scene after SideRoomSetupRoutine, which loads that scene. Every stage
    /// reads its highlights and dialogue from it.
    /// </summary>
    private GymTutorialPayload _tutorialPayload;

    public override GameStateType GetAssociatedGameStateType() { return GameStateType.GymTutorial; }

    public override IEnumerator OnEnterStateRoutine()
    {
        yield return StartCoroutine(SideRoomSetupRoutine());

        _tutorialPayload = FindObjectOfType<GymTutorialPayload>();
        var hatSelectTrigger = FindObjectOfType<HatSelectTrigger>();
        // The hat cart stays hidden for the whole gym tutorial.
        hatSelectTrigger.GetHatCartRoot().SetActive(false);

        QuestLocationTag targetGameLocationTag = AdventureManager.GetLocationTag(QuestLocation.GymTutorialTargetGame);
        _npcScout = PlayerManager.SpawnNPC(new PlayerInfo(CharacterType.Scout), targetGameLocationTag.transform);
        // Kinematic, so physics forces do not move Scout from its spot.
        _npcScout.GetPlayer().GetPhysics().rigidbody.isKinematic = true;

        _npcScout.GetPayload().GetChatTrigger().enabledLens.AddRequest(new LensHandle<bool>(this, false));

        // face toward the camera and lock their controls
        foreach (Player player in PlayerManager.GetSpawnedPlayers())
        {
            Vector3 lookTarget = CameraManager.instance.transform.position;
            // Copying the player's own height flattens the target, so LookAt only turns the player
            // about the vertical axis.
            lookTarget.y = player.GetPhysics().transform.position.y;
            player.GetPhysics().transform.LookAt(lookTarget);
            player.GetInput().bottomControlLens.AddRequest(new LensHandle<bool>(this, false));
        }

        // mark that we've gone to the gym
        AdventureManager.Progress.Set("AdventureVisitGym", true);

        // The load panel is hidden only after setup and spawning have finished.
        yield return GetLoadSavePanel().Hide();
        GetPausePanel().pauseAllowedLens.AddRequest(new LensHandle<bool>(this, true));

        yield return new WaitForSeconds(0.8f);

        var gymIntroData = new DialogueData(_tutorialPayload.GetGymIntroAndJumpDialogue());
        // Both snap flags are set on the intro and on the punching-bags dialogue, but not on the
        // dialogues read with FacingMode.Stay.
        gymIntroData.snap = true;
        gymIntroData.snapBack = true;
        yield return GetDialoguePanel().ReadDialogue(gymIntroData);

        // player inputs are free from here on out
        foreach (Player player in PlayerManager.GetSpawnedPlayers())
        {
            player.GetInput().bottomControlLens.RemoveRequestsWithContext(this);
        }

        // start gameplay!
        yield return StartCoroutine(JumpTutorialRoutine());
        yield return StartCoroutine(StompKickTutorialRoutine());
        yield return StartCoroutine(GoToPunchingBagsRoutine());
        yield return StartCoroutine(FlopTutorialRoutine());

        // The task is created but not yielded, so the routine goes on at once while the hat shop
        // quest stays open.
        new QuestTask(this, LocUtils.Translate("Visit the Hat Shop!"), SkinType.None, new ProgressCondition("AdventureVisitHatShop", CompareType.Equal, true, false));

        // enable the exit celebrate trigger
        _tutorialPayload.GetExitTrigger().gameObject.SetActive(true);
    }

    private IEnumerator JumpTutorialRoutine()
    {
        _tutorialPayload.GetJumpStompHighlight().gameObject.SetActive(true);
        // The stage yields on a quest whose condition is the GymGoToTargetGame progress value
        // equal to true.
        yield return new QuestTask(this, LocUtils.Translate("Meet Scout!"), SkinType.Scout, new ProgressCondition("GymGoToTargetGame", CompareType.Equal, true, false));
        _tutorialPayload.GetJumpStompHighlight().gameObject.SetActive(false);

        yield return GetDialoguePanel().ReadDialogue(_tutorialPayload.GetStompKickDialogue(), FacingMode.Stay);
    }

    private IEnumerator StompKickTutorialRoutine()
    {
        _tutorialPayload.GetJumpStompHighlight().gameObject.SetActive(true);
        yield return new QuestTask(this, LocUtils.Translate("Stomp the button!"), SkinType.None, new ProgressCondition("GymStompButton", CompareType.Equal, true, false));
        _tutorialPayload.GetJumpStompHighlight().gameObject.SetActive(false);

        _tutorialPayload.GetKickHighlight().gameObject.SetActive(true);

        // The condition is GymHitTargets at least 2. The {0}/{1} placeholders are left in the text
        // for the task to fill.
        yield return new QuestTask(this, LocUtils.Translate("Hit the targets!") + " {0}/{1}", SkinType.None, new ProgressCondition("GymHitTargets", CompareType.GEqual, 2, 0));
        _tutorialPayload.GetJumpStompHighlight().gameObject.SetActive(false);
        _tutorialPayload.GetKickHighlight().gameObject.SetActive(false);

        // Scout moves to the Punching Bags spot!

        // scout teleport to end
        QuestLocationTag gymPunchingBagsLocationTag = AdventureManager.GetLocationTag(QuestLocation.GymTutorialPunchingBags);
        // Parenting to the location tag and resetting position and rotation, but not scale, places
        // Scout exactly at the punching-bags spot.
        _npcScout.GetPlayer().GetPhysics().transform.SetParent(gymPunchingBagsLocationTag.transform);
        _npcScout.GetPlayer().GetPhysics().transform.ResetLocals(WadeUtils.ResetType.AllExcludingScale);

        DialogueData hitsDialogue = new DialogueData(_tutorialPayload.GetGoToPunchingBagsDialogue());
        hitsDialogue.snap = true;
        hitsDialogue.snapBack = true;
        yield return GetDialoguePanel().ReadDialogue(hitsDialogue);
    }

    private IEnumerator GoToPunchingBagsRoutine()
    {
        yield return new QuestTask(this, LocUtils.Translate("Meet Scout!"), SkinType.Scout, new ProgressCondition("GymGoToPunchingBags", CompareType.Equal, true, false));
        yield return GetDialoguePanel().ReadDialogue(_tutorialPayload.GetFlopHeadDialogue(), FacingMode.Stay);
    }

    private IEnumerator FlopTutorialRoutine()
    {
        _tutorialPayload.GetFlopHighlight().gameObject.SetActive(true);
        // This stage passes once GymHitPunchingBags reaches at least 6.
        yield return new QuestTask(this, LocUtils.Translate("Punch the Bags!") + " {0}/{1}", SkinType.None, new ProgressCondition("GymHitPunchingBags", CompareType.GEqual, 6, 0));
        _tutorialPayload.GetFlopHighlight().gameObject.SetActive(false);
        yield return GetDialoguePanel().ReadDialogue(_tutorialPayload.GetFinishedDialogue(), FacingMode.Stay);
    }
}
