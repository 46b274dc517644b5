/*
 * Runs the adventure end-of-day sequence as one coroutine. It loads the day-end scene behind the
 * load panel, parks the main camera at the living-room pose and spawns the Dirk NPC. It then plays
 * a chain of dialogues, and for each quest type completed today it switches to a random news
 * camera and reads that quest's recap. Next it shows the day-end panel until it closes, grants
 * unlock XP and reads the closing dialogue. After that it removes its lens requests, advances the
 * day, clears quests and replaces itself with the overworld state. OnExitState stops the menu
 * music.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameStateAdventureDayEnd : SSCGameState
{
    /// <summary>
    /// Pairs a headline with the dialogue chunks that go with it.
    /// </summary>
    private struct DayRecap
    {
        public string headline;
        public DialogueChunk[] chunks;

        public DayRecap(string inHeadline, DialogueChunk[] inChunks)
        {
            headline = inHeadline;
            chunks = inChunks;
        }
    }

    AdventureDayEndPayload _dayEndPayload;
    /// <summary>
    /// Amount handed to GiveUnlockXP after the reward dialogue.
    /// </summary>
    int _dayEndXPReward = 2000;

    public override GameStateType GetAssociatedGameStateType() { return GameStateType.AdventureDayEnd; }

    public override IEnumerator OnEnterStateRoutine()
    {
        // The load panel opens before the scene swap, so loading in Single mode, which unloads the
        // current scenes, happens behind it.
        yield return GetLoadSavePanel().Open(PanelLoadSave.OpenMode.Load);
        yield return GetLoadSavePanel().LoadScene(GameScenes.AdventureDayEndScene, LoadSceneMode.Single);

        // Looked up only after the load, because the cameras, poses, widgets and dialogue used
        // below come from the day-end scene.
        _dayEndPayload = FindObjectOfType<AdventureDayEndPayload>();

        // hide the game hud and detatch camera from players
        CameraManager.ClearSettings();
        // A false request with this state as context; it is removed by context near the end of the
        // routine.
        CameraManager.instance.enableLens.AddRequest(new LensHandle<bool>(this, false));
        Transform camPose = _dayEndPayload.GetLivingRoomCamPose();
        CameraManager.instance.transform.position = camPose.position;
        CameraManager.instance.transform.rotation = camPose.rotation;

        GameSounds.PostMusicEvent(GameSound.Music_EndOfDayIntro);
        GameSounds.PostMusicEvent(GameSound.Music_GenericMenu);

        PlayerNPCInput dirkNPC = PlayerManager.SpawnNPC(new PlayerInfo(CharacterType.Dirk), _dayEndPayload.GetDirkSpawnPose());
        dirkNPC.headSwingScaleLens.AddRequest(new LensHandle<float>(this, 0.3f));

        WidgetTVNews tvNewsWidget = _dayEndPayload.GetTVNewsWidget();
        // Reports the current day, before IncrementDay runs at the end.
        tvNewsWidget.SetHeadline(string.Format("Day {0} of the season is over!", AdventureManager.GetCurrentDay()));

        Camera newsCamera = _dayEndPayload.PickRandomNewsCamera();

        yield return null;
        dirkNPC.GetPlayer().GetPhysics().GetBody().lookTarget = newsCamera.transform;

        yield return GetLoadSavePanel().Hide();

        // The same DialogueData is reused for the recap intro, so its target and look target carry
        // over.
        DialogueData dayEndDialogueData = new DialogueData(_dayEndPayload.GetDayIntroDialogue(AdventureManager.GetCurrentDay()));
        dayEndDialogueData.target = _dayEndPayload.GetDialogueTarget();
        dayEndDialogueData.lookTarget = newsCamera.transform;
        yield return GetDialoguePanel().ReadDialogue(dayEndDialogueData);

        dayEndDialogueData.dialogue = _dayEndPayload.GetRecapIntroDialogue();
        yield return GetDialoguePanel().ReadDialogue(dayEndDialogueData);

        List<QuestType> completedQuestTypes = AdventureManager.GetQuestTypesCompleteToday();
        // With no completed quests the loop is skipped, and the news camera picked before the
        // intro stays in use.
        for (int questTypeIdx = 0; questTypeIdx < completedQuestTypes.Count; questTypeIdx++)
        {
            // get the recap text for the quest
            DialogueChunk[] recapChunks = AdventureManager.GetStoryQuest(completedQuestTypes[questTypeIdx]).GetDirkRecapDialogue();
            for (int chunkIdx = 0; chunkIdx < recapChunks.Length; chunkIdx++)
            {
                // Forces every recap line to be spoken by Dirk, whatever the quest data set.
                recapChunks[chunkIdx].character = CharacterType.Dirk;
            }

            // figure out whether to use "first, then, or and last" transition word
            string recapTransition = string.Empty;
            // Three quests read "First ", "Then ", "And last, ". Two read "First ", "And last, ".
            // One reads only "First ".
            if (questTypeIdx == 0)
            {
                recapTransition = "First ";
            }
            else if (questTypeIdx == completedQuestTypes.Count - 1)
            {
                recapTransition = "And last, ";
            }
            else
            {
                recapTransition = "Then ";
            }
            GetDialoguePanel().RequestDynamicReplace(new LocDynamicReplace("{RECAPTRANSITION}", recapTransition, this));

            // The previous news camera loses the MainCamera tag before the new one gets it, so
            // only one camera holds it. Clearing targetTexture makes the camera render to the
            // screen rather than to a texture.
            CameraManager.instance.camera.enabled = false;
            newsCamera.gameObject.tag = "Untagged";
            newsCamera = _dayEndPayload.PickRandomNewsCamera();
            newsCamera.gameObject.tag = "MainCamera";
            newsCamera.targetTexture = null;

            tvNewsWidget.gameObject.SetActive(false);

            dirkNPC.GetPlayer().GetPhysics().GetBody().lookTarget = newsCamera.transform;
            // A fresh DialogueData, so recap dialogue carries no dialogue target.
            dayEndDialogueData = new DialogueData(recapChunks);
            dayEndDialogueData.lookTarget = newsCamera.transform;
            yield return GetDialoguePanel().ReadDialogue(dayEndDialogueData);

            // Removed after each quest so the next quest registers its own transition word.
            GetDialoguePanel().RemoveDynamicReplacesWithContext(this);
        }

        newsCamera.gameObject.tag = "Untagged";

        newsCamera = _dayEndPayload.GetStatCamera();
        newsCamera.gameObject.tag = "MainCamera";
        _dayEndPayload.SetupCamera(newsCamera);
        newsCamera.targetTexture = null;

        // Y is zeroed so Dirk turns only horizontally toward the camera.
        dirkNPC.TweenLookDirection((newsCamera.transform.position - dirkNPC.transform.position).SetY(0f));
        dirkNPC.GetPlayer().GetPhysics().GetBody().lookTarget = newsCamera.transform;
        // This is the last recap's data, or the recap-intro data if no quest was completed.
        dayEndDialogueData.lookTarget = newsCamera.transform;
        dayEndDialogueData.dialogue = _dayEndPayload.GetProgressIntroDialogue();
        yield return GetDialoguePanel().ReadDialogue(dayEndDialogueData);

        PanelDayEnd endOfDayPanel = UIManager.GetPanel<PanelDayEnd>();
        endOfDayPanel.gameObject.SetActive(true);
        // Waits one frame at a time until the panel deactivates itself.
        while (endOfDayPanel.gameObject.activeSelf)
        {
            yield return null;
        }
        dayEndDialogueData.dialogue = _dayEndPayload.GetRewardIntroDialogue();
        yield return GetDialoguePanel().ReadDialogue(dayEndDialogueData);

        // give unlock xp
        PanelUnlockProgress unlockProgress = UIManager.GetPanel<PanelUnlockProgress>();
        yield return unlockProgress.GiveUnlockXP(_dayEndXPReward);

        newsCamera.gameObject.tag = "Untagged";

        CameraManager.instance.camera.enabled = true;

        // Example: on day 3 of a 10-day season, nextDay is 4 and the headline shows 6.
        int nextDay = AdventureManager.GetCurrentDay() + 1;
        tvNewsWidget.gameObject.SetActive(true);
        tvNewsWidget.SetHeadline(string.Format("Only {0} left in the season!", AdventureManager.DaysInSeason - nextDay));

        newsCamera = _dayEndPayload.PickRandomNewsCamera();
        dirkNPC.GetPlayer().GetPhysics().GetBody().lookTarget = newsCamera.transform;
        dirkNPC.TweenLookDirection((newsCamera.transform.position - dirkNPC.transform.position).SetY(0f));
        dayEndDialogueData = new DialogueData(_dayEndPayload.GetFinishDialogue());
        dayEndDialogueData.target = _dayEndPayload.GetDialogueTarget();
        dayEndDialogueData.lookTarget = newsCamera.transform;
        // Shows the coming day's number, since the day is not incremented yet.
        GetDialoguePanel().RequestDynamicReplace(new LocDynamicReplace("{ADVENTUREDAY}", (AdventureManager.GetCurrentDay() + 1).ToString(), this));
        yield return GetDialoguePanel().ReadDialogue(dayEndDialogueData);
        GetDialoguePanel().RemoveDynamicReplacesWithContext(this);

        dirkNPC.headSwingScaleLens.RemoveRequestsWithContext(this);
        CameraManager.instance.enableLens.RemoveRequestsWithContext(this);

        foreach (Player player in PlayerManager.GetSpawnedPlayers())
        {
            // Cleared for every spawned player before the overworld state is pushed.
            player.GetInfo().lastOverworldPose = null;
        }

        // advance to next day
        AdventureManager.IncrementDay();
        AdventureManager.ClearQuests();
        AdventureManager.ClearDayQuests();
        GameStatePlayModeParams overworldParams = new GameStatePlayModeParams
        {
            allowShowLabel = true,
            rootGameStateType = GetRootGameStateType(),
            skipPlayerSelect = true,
            level = GameScenes.Overworld
        };
        // Pops this state first, then pushes the overworld with player select skipped.
        GameManager.GSM.PopGameState();
        GameManager.GSM.PushGameState<GameStateOverworld>(overworldParams);
    }

    public override void OnExitState()
    {
        base.OnExitState();
        GameSounds.PostMusicEvent(GameSound.Music_GenericMenu, Fabric.EventAction.StopSound);
    }
}
