/*
 * Holds music clips assigned in the inspector and maps a game scene to its song clip.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioVars
{
    public AudioClip bugMuseumSong;
    public AudioClip aquariumSong;
    public AudioClip junkyardSong;
    public AudioClip tinyTokyoSong;
    public AudioClip overworldSong;
    public AudioClip timeRunningOutSFX;

    /// <summary>
    /// Scenes other than the five listed log an error and return null, so callers must handle a
    /// missing clip. timeRunningOutSFX cannot be reached through this lookup.
    /// </summary>
    public AudioClip GetSceneSongClip(GameScenes gameScene)
    {
        switch (gameScene)
        {
            case GameScenes.AQUARIUM:
                return aquariumSong;
            case GameScenes.BUG_MUSEUM:
                return bugMuseumSong;
            case GameScenes.JUNKYARD:
                return junkyardSong;
            case GameScenes.TINY_TOKYO:
                return tinyTokyoSong;
            case GameScenes.Overworld:
                return overworldSong;
            default:
                Debug.LogError(string.Format("No matching clip for {0}", gameScene));
                return null;
        }
    }
}
