/*
 * Holds the scene references and dialogue for the end-of-day sequence and hands them out through
 * getters. It also picks the news camera. PickRandomNewsCamera draws camera indices from a static
 * shuffled pool and passes the chosen camera to SetupCamera. SetupCamera makes that camera the
 * only active news camera, renders it into the shared render texture and binds it to the TV news
 * widget canvas. The pool is static, so every instance shares it and it survives between uses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdventureDayEndPayload : EvreNix
{
    /// <summary>
    /// Holds one entry per day, and GetDayIntroDialogue picks an entry by its index.
    /// </summary>
    [Serializable]
    public class DayIntroDialogue
    {
        public DialogueChunk[] dialogue;
    }

    [SerializeField]
    private WidgetTVNews _widgetTVNews;

    [SerializeField]
    private Transform _livingRoomCamPose;

    [SerializeField]
    private Transform _dialogueTarget;

    [SerializeField]
    private Transform _dirkSpawnPose;

    [SerializeField]
    private Camera[] _newsCams;

    [SerializeField]
    private Camera _statCamera;

    [SerializeField]
    private RenderTexture _newsRT;

    [SerializeField]
    private DayIntroDialogue[] _dayIntroDialogues;

    [SerializeField]
    private DialogueChunk[] _dayFinishDialogue;

    [SerializeField]
    private DialogueChunk[] _recapIntroDialogue;

    [SerializeField]
    private DialogueChunk[] _progressIntroDialogue;

    [SerializeField]
    private DialogueChunk[] _rewardIntroDialogue;

    /// <summary>
    /// Static pool of indices into _newsCams that are still to be handed out. It is refilled and
    /// reshuffled only once it is empty.
    /// </summary>
    private static List<int> _shuffledCamIndices = new List<int>();

    public WidgetTVNews GetTVNewsWidget()
    {
        return _widgetTVNews;
    }

    public Transform GetLivingRoomCamPose()
    {
        return _livingRoomCamPose;
    }

    public Transform GetDialogueTarget()
    {
        return _dialogueTarget;
    }

    public Transform GetDirkSpawnPose()
    {
        return _dirkSpawnPose;
    }

    public Camera GetStatCamera()
    {
        return _statCamera;
    }

    public DialogueChunk[] GetDayIntroDialogue(int dayIndex)
    {
        // dayIndex must be a valid index into _dayIntroDialogues, because nothing checks its
        // bounds here.
        return _dayIntroDialogues[dayIndex].dialogue;
    }

    public DialogueChunk[] GetFinishDialogue()
    {
        return _dayFinishDialogue;
    }

    public DialogueChunk[] GetRecapIntroDialogue()
    {
        return _recapIntroDialogue;
    }

    public DialogueChunk[] GetProgressIntroDialogue()
    {
        return _progressIntroDialogue;
    }

    public DialogueChunk[] GetRewardIntroDialogue()
    {
        return _rewardIntroDialogue;
    }

    public void SetupCamera(Camera inCamera)
    {
        for (int i = 0; i < _newsCams.Length; i++)
        {
            _newsCams[i].gameObject.SetActive(value: false);
        }
        inCamera.gameObject.SetActive(value: true);
        inCamera.targetTexture = _newsRT;
        _widgetTVNews.canvas.worldCamera = inCamera;
    }

    public Camera PickRandomNewsCamera()
    {
        // Example with three news cameras: the pool is filled with 0, 1 and 2, then shuffled. The
        // next three calls each take and remove the front index, so every camera is shown once
        // before the pool refills.
        if (_shuffledCamIndices.Count == 0)
        {
            for (int i = 0; i < _newsCams.Length; i++)
            {
                _shuffledCamIndices.Add(i);
            }
            _shuffledCamIndices.Shuffle();
        }
        Camera result = _newsCams[_shuffledCamIndices[0]];
        SetupCamera(result);
        _shuffledCamIndices.RemoveAt(0);
        return result;
    }
}
