/*
 * Runs the hat shop tutorial after the shared side-room setup. It hides the exit and the hat cart
 * and spawns a kinematic Scout. It locks the players facing the camera, explains hat tokens and
 * gives each player five. After the players are freed, they must roll one hat. Roll triggers are
 * then turned off while the cart is shown and a hat is equipped, and turned back on afterwards.
 * Finally it shows the exit, sets HasFinishedTutorial and advances the day.
 */
using System.Collections;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A side room where we tutorialize the hat shop
/// </summary>
public class GameStateHatShopTutorial : GameStateSideRoom
{
    public override GameStateType GetAssociatedGameStateType() { return GameStateType.HatShopTutorial; }

    public override IEnumerator OnEnterStateRoutine()
    {
        yield return StartCoroutine(SideRoomSetupRoutine());

        var hatShopTutorialPayload = FindObjectOfType<HatShopTutorialPayload>();
        // Hidden first so the room cannot be left before the closing steps turn it back on.
        hatShopTutorialPayload.GetExitTrigger().gameObject.SetActive(false);
        var hatSelectTrigger = FindObjectOfType<HatSelectTrigger>();
        hatSelectTrigger.GetHatCartRoot().SetActive(false);

        // Overrides any root state type taken from the entry params in OnEnterState.
        _rootGameStateType = GameStateType.Overworld;
        QuestLocationTag tutorialLocationTag = AdventureManager.GetLocationTag(QuestLocation.HatShopTutorial);
        PlayerNPCInput scoutNPC = PlayerManager.SpawnNPC(new PlayerInfo(CharacterType.Scout), tutorialLocationTag.transform);
        scoutNPC.GetPlayer().GetPhysics().rigidbody.isKinematic = true;

        scoutNPC.GetPayload().GetChatTrigger().enabledLens.AddRequest(new LensHandle<bool>(this, false));

        // face toward the camera and lock their controls
        foreach (Player player in PlayerManager.GetSpawnedPlayers())
        {
            Vector3 lookTarget = CameraManager.instance.transform.position;
            lookTarget.y = player.GetPhysics().transform.position.y;
            player.GetPhysics().transform.LookAt(lookTarget);
            player.GetInput().bottomControlLens.AddRequest(new LensHandle<bool>(this, false));
        }

        // start gameplay!
        // mark that we've visited the hat shop
        AdventureManager.Progress.Set("AdventureVisitHatShop", true);

        yield return GetLoadSavePanel().Hide();
        GetPausePanel().pauseAllowedLens.AddRequest(new LensHandle<bool>(this, true));

        yield return new WaitForSeconds(0.8f);

        yield return GetDialoguePanel().ReadDialogue(hatShopTutorialPayload.GetHatTokenExplanationDialogue(), FacingMode.FacePlayer);

        // Every player's coin routine starts, but only the last one is kept. The wait below
        // therefore tracks that one. With no players it stays null, and yielding null waits a
        // single frame.
        Coroutine tokenRoutine = null;
        foreach (Player player in PlayerManager.GetSpawnedPlayers())
            tokenRoutine = player.ChangeHatCoinsSlow(5);

        yield return tokenRoutine;

        yield return new WaitForSeconds(0.9f);

        // player inputs are free from here on out
        foreach (Player player in PlayerManager.GetSpawnedPlayers())
        {
            player.GetInput().bottomControlLens.RemoveRequestsWithContext(this);
        }


        // Needs HatShopRollForHats to reach at least 1.
        yield return new QuestTask(this, LocUtils.Translate("Roll for a hat!") + " {0}/{1}", SkinType.None, new ProgressCondition("HatShopRollForHats", CompareType.GEqual, 1, 0));


        var hatRollTriggers = FindObjectsOfType<HatRollTrigger>();
        for (int i = 0; i < hatRollTriggers.Length; i++)
        {
            // Rolling stays off from after the first roll until the equip step and closing
            // dialogue are done.
            hatRollTriggers[i].enabled = false;
        }

        yield return GetDialoguePanel().ReadDialogue(hatShopTutorialPayload.GetHatCartDialogue(), FacingMode.FacePlayer);
        hatSelectTrigger.GetHatCartRoot().SetActive(true);
        yield return new QuestTask(this, LocUtils.Translate("Equip a hat!"), SkinType.None, new ProgressCondition("HatShopHasEquippedHat", CompareType.Equal, true, false));
        yield return GetDialoguePanel().ReadDialogue(hatShopTutorialPayload.GetFinishTutorialsDialogue(), FacingMode.FacePlayer);

        for (int i = 0; i < hatRollTriggers.Length; i++)
        {
            hatRollTriggers[i].enabled = true;
        }

        hatShopTutorialPayload.GetExitTrigger().gameObject.SetActive(true);

        AdventureManager.Progress.Set("HasFinishedTutorial", true);
        // Runs only after the finish flag is set, as the last step of the tutorial.
        AdventureManager.IncrementDay();
    }
}
