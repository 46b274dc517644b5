/*
 * Developer-only tooling driven from Start and Update. Start hides the cursor and the FPS widget
 * and registers a time-scale request with TimeManager.timeLens. In Dev builds it also reflects
 * over the public static properties of SausageSoccerPrefs and adds one console setter command per
 * supported type, once per process. Update polls keyboard keys and gamepad chords every frame.
 * These toggle debug panels, the debug camera, post-processing and language, scale time, cycle
 * hats, grant coins or unlock XP, and skip quest days. Two static console commands use reflection
 * to find objects or component properties by type name and log them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BelroRen;
using InControl;
using Tilde;
using TMPro;
using UnityEngine;

/// <summary>
/// Allows debugging of frame rate and allows you to speed up and slow down time
/// </summary>
public class DebugManager : MonoBehaviour
{
    /// <summary>
    /// Hidden in Start and toggled by the triggers-plus-Action4 chord in Update.
    /// </summary>
    [SerializeField]
    private WidgetFPS _widgetFPS;

    /// <summary>
    /// XP granted through PanelUnlockProgress.GiveUnlockXP when Shift+U is pressed.
    /// </summary>
    [SerializeField]
    private int _unlockRewardAmount = 2500;

    /// <summary>
    /// This component's request in TimeManager.timeLens, seeded with the time scale at Start; the
    /// Shift hotkeys edit its value and then re-evaluate the lens.
    /// </summary>
    private LensHandle<float> _timeHandle;

    /// <summary>
    /// Static, so the console commands are registered only by the first DebugManager to start in
    /// Dev mode, even if others start later.
    /// </summary>
    private static bool commandsAdded = false;

    private void Start()
    {
        Cursor.visible = false;

        _widgetFPS.gameObject.SetActive(false);

        _timeHandle = new LensHandle<float>(this, Time.timeScale);
        TimeManager.timeLens.AddRequest(_timeHandle);

        // BuildMode is tested as a bit flag, so any build mode that includes Dev qualifies.
        if ((SausageSoccerPrefs.buildMode & BuildMode.Dev) != 0 && !commandsAdded)
        {
            var commandDictionary = new Dictionary<string, Tilde.Console.CommandEntry>();

            // Only public static properties are scanned; a property whose type is not bool, int,
            // float, an enum, string or string[] gets no command.
            PropertyInfo[] props = typeof(SausageSoccerPrefs).GetProperties(BindingFlags.Static | BindingFlags.Public);
            foreach (PropertyInfo prop in props)
            {
                var propType = prop.PropertyType;
                if (propType == typeof(bool))
                {
                    // Command names drop underscores and lower-case the property name, e.g.
                    // skipMenu becomes setskipmenu. Properties that map to the same name overwrite
                    // each other in the dictionary, and the last one scanned wins.
                    var propName = "set" + prop.Name.Replace("_", string.Empty).ToLower();
                    // Each setter reads only args[0]; with no arguments or an unparsable value it
                    // does nothing. For a static property, reflection ignores the instance passed
                    // to SetValue.
                    commandDictionary[propName] = new Tilde.Console.CommandEntry(args =>
                    {
                        if (args.Length > 0)
                        {
                            bool prefBool = false;
                            if (bool.TryParse(args[0], out prefBool))
                            {
                                prop.SetValue(SausageSoccerPrefs.instance, prefBool, null);
                            }
                        }

                        return null;
                    });
                }
                else if (propType == typeof(int))
                {
                    var propName = "set" + prop.Name.Replace("_", string.Empty).ToLower();
                    commandDictionary[propName] = new Tilde.Console.CommandEntry(args =>
                    {
                        if (args.Length > 0)
                        {
                            int prefInt = -1;
                            if (int.TryParse(args[0], out prefInt))
                            {
                                prop.SetValue(SausageSoccerPrefs.instance, prefInt, null);
                            }
                        }

                        return null;
                    });
                }
                else if (propType == typeof(float))
                {
                    var propName = "set" + prop.Name.Replace("_", string.Empty).ToLower();
                    commandDictionary[propName] = new Tilde.Console.CommandEntry(args =>
                    {
                        if (args.Length > 0)
                        {
                            float prefFloat = -1f;
                            // float.TryParse uses the current culture here, so the decimal
                            // separator it accepts depends on the machine's locale.
                            if (float.TryParse(args[0], out prefFloat))
                            {
                                prop.SetValue(SausageSoccerPrefs.instance, prefFloat, null);
                            }
                        }

                        return null;
                    });
                }
                else if (propType.IsEnum)
                {
                    var propName = "set" + prop.Name.Replace("_", string.Empty).ToLower();
                    commandDictionary[propName] = new Tilde.Console.CommandEntry(args =>
                    {
                        if (args.Length > 0)
                        {
                            // Enum.Parse is case-sensitive and throws on a name that is not in the
                            // enum, instead of silently doing nothing like the numeric setters.
                            prop.SetValue(SausageSoccerPrefs.instance, Enum.Parse(propType, args[0]), null);
                        }

                        return null;
                    });
                }
                else if (propType == typeof(string))
                {
                    var propName = "set" + prop.Name.Replace("_", string.Empty).ToLower();
                    commandDictionary[propName] = new Tilde.Console.CommandEntry(args =>
                    {
                        if (args.Length > 0)
                        {
                            prop.SetValue(SausageSoccerPrefs.instance, args[0], null);
                        }

                        return null;
                    });
                }
                else if (propType == typeof(string[]))
                {
                    var propName = "set" + prop.Name.Replace("_", string.Empty).ToLower();
                    commandDictionary[propName] = new Tilde.Console.CommandEntry(args =>
                    {
                        // The whole argument array becomes the value, including an empty array
                        // when the command is run without arguments.
                        prop.SetValue(SausageSoccerPrefs.instance, args, null);

                        return null;
                    });
                }
            }

            Tilde.Console.instance.AddCommands(commandDictionary);
            commandsAdded = true;
        }
    }

    private void Update()
    {
        // Nothing below runs while the Tilde console is visible, so typing a command can't fire
        // the hotkeys.
        if (Singleton<TildeManager>.instance.Visible)
        {
            return;
        }

        // A build mode with no flags set disables every hotkey; the return-to-menu block at the
        // end additionally requires Dev.
        if (SausageSoccerPrefs.buildMode == 0)
        {
            return;
        }

        var device = InputManager.ActiveDevice;
        // Bug report chord: both bumpers and both triggers held, then Action3 pressed this frame.
        // It also satisfies the triggers-plus-Action3 post-processing chord below, so
        // post-processing toggles in the same frame.
        bool triggerReport = device.IsAttached &&
            device.LeftBumper.IsPressed &&
            device.RightBumper.IsPressed &&
            device.LeftTrigger.IsPressed &&
            device.RightTrigger.IsPressed &&
            device.Action3.WasPressed;
        if (Input.GetKeyDown(KeyCode.F2) || triggerReport)
        {
            Singleton<BelroRenManager>.instance.ToggleBugReportPanel();
        }

        bool triggerCamera = device &&
            device.LeftBumper.IsPressed &&
            device.RightBumper.IsPressed &&
            device.LeftTrigger.IsPressed &&
            device.RightTrigger.IsPressed &&
            device.RightStickButton.WasPressed;
        // Alpha1, or the four-shoulder chord with a right stick click, flips the debug camera flag
        // and passes the new value to CameraManager.
        if (Input.GetKeyDown(KeyCode.Alpha1) || triggerCamera)
        {
            SausageSoccerPrefs.debugCamera = !SausageSoccerPrefs.debugCamera;
            CameraManager.SetDebugMode(SausageSoccerPrefs.debugCamera);
        }

        // Triggers plus Action4 toggles the FPS widget; with both bumpers also held, the same
        // press matches the return-to-menu chord at the end of Update as well.
        bool triggerFPS = device &&
            device.LeftTrigger.IsPressed &&
            device.RightTrigger.IsPressed &&
            device.Action4.WasPressed;
        if (triggerFPS)
        {
            _widgetFPS.gameObject.SetActive(!_widgetFPS.gameObject.activeSelf);
        }

        bool triggerPost = device &&
            device.LeftTrigger.IsPressed &&
            device.RightTrigger.IsPressed &&
            device.Action3.WasPressed;
        if (triggerPost)
        {
            CameraManager.GetPostProcessing().enabled = !CameraManager.GetPostProcessing().enabled;
        }

        bool triggerLocalization = device &&
            device.LeftTrigger.IsPressed &&
            device.RightTrigger.IsPressed &&
            device.Action1.WasPressed;
        if (triggerLocalization)
        {
            // Switches between English and Japanese; from any other current language it switches
            // to English. Shift+J below does the same.
            I2.Loc.LocalizationManager.CurrentLanguage = I2.Loc.LocalizationManager.CurrentLanguage == "English" ? "Japanese" : "English";
        }

        var focusDialogue = UIManager.GetPanel<PanelDialogue>().gameObject.activeSelf;
        // check if focus is dialogue box
        if (focusDialogue && Input.GetKeyDown(KeyCode.LeftArrow) || device && device.LeftTrigger.WasPressed )
        {
            UIManager.GetPanel<PanelDialogue>().PageDialogueBack();
        }

        if (Input.GetKey(KeyCode.LeftShift))
        {
            if (Input.GetKeyDown(KeyCode.Minus))
            {
                // Shift+Minus multiplies the request by 0.7 and Shift+Equals divides by 0.7, so
                // steps undo each other: 1 → 0.7 → 0.49, then back to 0.7 and 1. Backspace resets
                // it to 1. Each change is followed by EvaluateRequests so the lens recomputes with
                // the new value.
                _timeHandle.value *= 0.7f;
                TimeManager.timeLens.EvaluateRequests();
            }
            if (Input.GetKeyDown(KeyCode.Equals))
            {
                _timeHandle.value *= (1f / 0.7f);
                TimeManager.timeLens.EvaluateRequests();
            }
            if (Input.GetKeyDown(KeyCode.Backspace))
            {
                _timeHandle.value = 1f;
                TimeManager.timeLens.EvaluateRequests();
            }

            if (Input.GetKeyDown(KeyCode.H))
            {
                var players = PlayerManager.GetSpawnedPlayers();
                for (int i = 0; i < players.Count; i++)
                {
                    // Advances every spawned player's hat by one enum value and wraps after 59: a
                    // hat at 59 becomes 60, which is reset to 0.
                    int hatAsInt = (int)players[i].GetInfo().hat;
                    hatAsInt++;
                    if (hatAsInt > 59)
                    {
                        hatAsInt = 0;
                    }

                    players[i].SetHat((HatType)hatAsInt);
                }
            }
            if (Input.GetKeyDown(KeyCode.J))
            {
                I2.Loc.LocalizationManager.CurrentLanguage =
                    I2.Loc.LocalizationManager.CurrentLanguage == "English" ? "Japanese" : "English";
            }
            if (Input.GetKeyDown(KeyCode.T))
            {
                var players = PlayerManager.GetSpawnedPlayers();
                for (int i = 0; i < players.Count; i++)
                {
                    // Only human players receive the 10 coins; other players are skipped.
                    if (players[i].GetInfo().IsHuman())
                    {
                        players[i].ChangeHatCoinsFast(10);
                    }
                }
            }
            if (Input.GetKeyDown(KeyCode.Y))
            {
                // Ends the quest day only in the Overworld state with adventure mode on; anywhere
                // else the key does nothing.
                if (GameManager.GSM.IsStateActive(GameStateType.Overworld) && 
                    SausageSoccerPrefs.adventureMode)
                {
                    AdventureManager.FinishQuestDay();
                }
            }
            if (Input.GetKeyDown(KeyCode.U))
            {
                // Skipped while the unlock progress panel is already active.
                if (!UIManager.GetPanel<PanelUnlockProgress>().gameObject.activeSelf)
                {
                    UIManager.GetPanel<PanelUnlockProgress>().GiveUnlockXP(_unlockRewardAmount);
                }
            }
            if (Input.GetKeyDown(KeyCode.Backslash))
            {
                // From Overworld or the adventure tutorial, ends the day and rebuilds the state
                // stack with a single fresh Overworld state.
                if (GameManager.GSM.AnyStateActive(new GameStateType[] { GameStateType.Overworld, GameStateType.AdventureTutorial }))
                {
                    AdventureManager.FinishQuestDay();
                    GameManager.GSM.ClearGameStates();
                    GameManager.GSM.PushGameState<GameStateOverworld>();
                }
            }
        }


        // Return-to-menu hotkeys need Dev mode and are ignored while the bug report panel or the
        // settings panel is showing.
        if (!Singleton<BelroRenManager>.instance.IsPanelVisible &&
            SausageSoccerPrefs.IsInBuildMode(BuildMode.Dev) &&
            !UIManager.GetPanel<PanelSettings>().gameObject.activeInHierarchy)
        {
            if (Input.GetKeyDown(KeyCode.R))
            {
                GameManager.ReturnToMenu();
            }

            if (device.IsAttached &&
                device.LeftBumper.IsPressed &&
                device.RightBumper.IsPressed &&
                device.LeftTrigger.IsPressed &&
                device.RightTrigger.IsPressed &&
                device.Action4.WasPressed)
            {
                GameManager.ReturnToMenu();
            }
        }
    }

    /// <summary>
    /// Regaining window focus makes the cursor lock, cursor visibility and navigation lenses
    /// recompute from their current requests.
    /// </summary>
    private void OnApplicationFocus(bool isFocused)
    {
        if (isFocused)
        {
            UIManager.cursorLockLens.EvaluateRequests();
            UIManager.cursorVisibleLens.EvaluateRequests();
            UIManager.navigationLens.EvaluateRequests();
        }
    }

    [ConsoleCommand("printobjectsoftype")]
    public static void PrintObjectsOfType(string[] arguments)
    {
        if (arguments.Length > 0)
        {
            // Tries the name as given first, then as a type in the UnityEngine namespace and
            // assembly, so a short name like Camera also resolves.
            Type type = Type.GetType(arguments[0]);
            if (type == null)
            {
                type = Type.GetType("UnityEngine." + arguments[0] + ",UnityEngine");
            }
            if (type != null)
            {
                string result = String.Empty;
                UnityEngine.Object[] objects = UnityEngine.Object.FindObjectsOfType(type);
                for (int i = 0; i < objects.Length; i++)
                {
                    result += objects[i].name + "\n";
                }
                // Names are joined one per line and the text is cut to its first 5000 characters;
                // if no objects exist, an empty list is logged.
                result = result.Substring(0, Mathf.Min(result.Length, 5000));
                Debug.Log("Found Objects: " + result);
            }
            else
            {
                // Logged when the type name cannot be resolved, not when a resolved type has no
                // instances.
                Debug.Log("No Objects Of Type [" + arguments[0] + "] Found");
            }
        }
    }

    [ConsoleCommand("printgameobjectcomponentinfo")]
    public static void PrintGameObjectComponentInfo(string[] arguments)
    {
        // Needs two arguments: a GameObject name for GameObject.Find and a component type name,
        // resolved as in PrintObjectsOfType. If any lookup finds nothing, the command ends without
        // logging.
        if (arguments.Length > 1)
        {
            GameObject go = GameObject.Find(arguments[0]);
            if (go)
            {
                Type type = Type.GetType(arguments[1]);
                if (type == null)
                {
                    type = Type.GetType("UnityEngine." + arguments[1] + ",UnityEngine");
                }
                if (type != null)
                {
                    UnityEngine.Object component = go.GetComponent(type);
                    if (component)
                    {
                        var result = component.name + ":\n";
                        var propertyDescriptorCollection = System.ComponentModel.TypeDescriptor.GetProperties(component);
                        foreach (System.ComponentModel.PropertyDescriptor propertyDescriptor in propertyDescriptorCollection)
                        {
                            // Properties come from System.ComponentModel.TypeDescriptor, and each
                            // is appended as Name-Value directly after the previous one.
                            result += string.Format("{0}-{1}", propertyDescriptor.Name, propertyDescriptor.GetValue(component));
                        }
                        Debug.Log(result);
                    }
                }
            }
        }
    }
}
