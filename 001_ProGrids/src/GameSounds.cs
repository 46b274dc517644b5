/*
 * Wraps Fabric's EventManager so game code posts sounds by GameSound enum value instead of by
 * name. Each value is turned into its event name through a cache built on first use. A sound is
 * posted only when the matching music or SFX preference is not disabled and an EventManager
 * instance exists; otherwise the call does nothing and returns false. The class also maps arena
 * scenes to their normal and fast music events and exposes a shared lens for music volume.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Fabric;
using Random = UnityEngine.Random;

public class GameSounds
{
    /// <summary>
    /// Set once the cache below has been filled from every GameSound value.
    /// </summary>
    static bool _hasSoundToNameMap = false;
    static Dictionary<int, string> _gameSoundToNameMap = new Dictionary<int, string>();

    public static string GetEventString(GameSound soundEvent)
    {
        if (!_hasSoundToNameMap)
        {
            foreach (GameSound m in Enum.GetValues(typeof(GameSound)))
            {
                _gameSoundToNameMap.Add((int)m, m.ToString());
            }

            _hasSoundToNameMap = true;
        }

        // The key is the enum's numeric value, so two members sharing a number would make the Add
        // above throw while the cache is being filled.
        return _gameSoundToNameMap[(int)soundEvent];
    }

    /// <summary>
    /// Scenes without an arena track, including Overworld, return GameSound.NONE.
    /// </summary>
    public static GameSound GetArenaMusic(GameScenes gameScene)
    {
        switch (gameScene)
        {
            case GameScenes.AQUARIUM:
                return GameSound.Music_Aquarium;
            case GameScenes.BUG_MUSEUM:
                return GameSound.Music_BugMuseum;
            case GameScenes.JUNKYARD:
                return GameSound.Music_Junkyard;
            case GameScenes.TINY_TOKYO:
                return GameSound.Music_TinyTokyo;
            default:
                return GameSound.NONE;
        }
    }

    /// <summary>
    /// Same mapping as GetArenaMusic but to the faster variants; other scenes return NONE.
    /// </summary>
    public static GameSound GetArenaMusicFast(GameScenes gameScene)
    {
        switch (gameScene)
        {
            case GameScenes.AQUARIUM:
                return GameSound.Music_AquariumFast;
            case GameScenes.BUG_MUSEUM:
                return GameSound.Music_BugMuseumFast;
            case GameScenes.JUNKYARD:
                return GameSound.Music_JunkyardFast;
            case GameScenes.TINY_TOKYO:
                return GameSound.Music_TinyTokyoFast;
            default:
                return GameSound.NONE;
        }
    }

    /// <summary>
    /// Competing volume requests are combined with LensUtils.Min, with 0 passed as its second
    /// argument.
    /// </summary>
    public static LensManager<float> musicVolumeLens = new LensManager<float>(requests => LensUtils.Min(requests, 0));


    public static bool PostMusicEvent(GameSound eventType, EventAction eventAction = EventAction.PlaySound)
    {
        // Music calls are gated by disableMusic, not disableSFX, and pass no game object.
        if (!SausageSoccerPrefs.disableMusic && EventManager.Instance != null)
        {
            return EventManager.Instance.PostEvent(GetEventString(eventType), eventAction);
        }
        return false;
    }

    /// <summary>
    /// Forwards a parameter with the action, as BiomeMusicTransition does to pass a seek position
    /// in seconds.
    /// </summary>
    public static bool PostMusicEvent(GameSound eventType, EventAction eventAction, object parameter)
    {
        if (!SausageSoccerPrefs.disableMusic && EventManager.Instance != null)
        {
            return EventManager.Instance.PostEvent(GetEventString(eventType), eventAction, parameter);
        }
        return false;
    }

    public static bool PostEvent2D(GameSound eventType, EventAction eventAction = EventAction.PlaySound)
    {
        if (!SausageSoccerPrefs.disableSFX && EventManager.Instance != null)
        {
            // The camera manager's game object is passed as the owner, so these 2D sounds are tied
            // to the camera instead of a world object.
            return EventManager.Instance.PostEvent(GetEventString(eventType), eventAction, Singleton<CameraManager>.instance.gameObject);
        }
        return false;
    }

    public static bool PostEvent2D(GameSound eventType, EventAction eventAction, object parameter)
    {
        if (!SausageSoccerPrefs.disableSFX && EventManager.Instance != null)
        {
            return EventManager.Instance.PostEvent(GetEventString(eventType), eventAction, parameter, Singleton<CameraManager>.instance.gameObject);
        }
        return false;
    }

    /// <summary>
    /// A call with only a sound and a game object binds to this overload rather than the next one,
    /// because C# prefers the candidate that needs no default argument.
    /// </summary>
    public static bool PostEvent(GameSound eventType, GameObject parentGameObject)
    {
        if (!SausageSoccerPrefs.disableSFX && EventManager.Instance != null)
        {
            return EventManager.Instance.PostEvent(GetEventString(eventType), parentGameObject);
        }
        return false;
    }

    public static bool PostEvent(GameSound eventType, GameObject parentGameObject, EventAction eventAction = EventAction.PlaySound)
    {
        if (!SausageSoccerPrefs.disableSFX && EventManager.Instance != null)
        {
            return EventManager.Instance.PostEvent(GetEventString(eventType), eventAction, parentGameObject);
        }
        return false;
    }

    public static bool PostEvent(GameSound eventType, GameObject parentGameObject, InitialiseParameters initialiseParameters)
    {
        if (!SausageSoccerPrefs.disableSFX && EventManager.Instance != null)
        {
            return EventManager.Instance.PostEvent(GetEventString(eventType), parentGameObject, initialiseParameters);
        }
        return false;
    }

    /// <summary>
    /// Same post as the overload above, with the action and object arguments in the other order.
    /// </summary>
    public static bool PostEvent(GameSound eventType, Fabric.EventAction eventAction, GameObject parentGameObject)
    {
        if (!SausageSoccerPrefs.disableSFX && EventManager.Instance != null)
        {
            return EventManager.Instance.PostEvent(GetEventString(eventType), eventAction, parentGameObject);
        }
        return false;
    }

    public static bool PostEvent(GameSound eventType, EventAction eventAction, object parameter, GameObject parentGameObject)
    {
        if (!SausageSoccerPrefs.disableSFX && EventManager.Instance != null)
        {
            return EventManager.Instance.PostEvent(GetEventString(eventType), eventAction, parameter, parentGameObject);
        }
        return false;
    }

    public static bool PostEvent(GameSound eventType, EventAction eventAction, object parameter, GameObject parentGameObject, InitialiseParameters initialiseParameters)
    {
        if (!SausageSoccerPrefs.disableSFX && EventManager.Instance != null)
        {
            return EventManager.Instance.PostEvent(GetEventString(eventType), eventAction, parameter, parentGameObject, initialiseParameters);
        }
        return false;
    }

    public static bool IsEventActive(GameSound sound)
    {
        // Passes null as the game object; when no EventManager exists the result is false rather
        // than an error.
        return EventManager.Instance != null && EventManager.Instance.IsEventActive(GetEventString(sound), null);
    }
    public static bool IsEventActive(GameSound sound, GameObject gameObject)
    {
        return EventManager.Instance != null && EventManager.Instance.IsEventActive(GetEventString(sound), gameObject);
    }
}
