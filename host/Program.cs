// The host: does the engine's part for the game's scripts. It registers the scenes, attaches a controller, loads
// FirstLoad, runs frames at a fixed step, and reads typed lines: host verbs, or the game's console commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using InControl;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
	public static class Program
	{
		public const float FrameTime = 1f / 60f;
		static readonly List<InputDevice> _devices = new List<InputDevice>();
		static string _lastStates = "";

		public static int Main(string[] args)
		{
			string dataPath = Environment.GetEnvironmentVariable("SSC_DATA_PATH");
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--data")
				{
					dataPath = args[i + 1];
				}
				if (args[i] == "--trello")
				{
					// The Trello replacement on 127.0.0.1 (port 0: a free one); the bug-report tool posts to it.
					var trello = TrelloReplacement.TrelloServer.Start(int.Parse(args[i + 1], CultureInfo.InvariantCulture), Console.Out);
					Environment.SetEnvironmentVariable(DebugSetup.TrelloAddressVariable, trello.ApiAddress);
					Console.WriteLine("[host] Trello replacement at " + trello.ApiAddress);
				}
			}
			Boot(string.IsNullOrEmpty(dataPath) ? Path.Combine(Path.GetTempPath(), "ssc-host") : dataPath);
			Console.WriteLine("[host] save file " + (File.Exists(HostScenes.SaveFilePath) ? "present: " : "missing: ") + HostScenes.SaveFilePath);
			Console.WriteLine("[host] active panels: " + HostScenes.DescribePanels());

			string line;
			while (!Application.isQuitRequested && (line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				Console.WriteLine("> " + line);
				try
				{
					Run(line);
				}
				catch (Exception e)
				{
					Console.WriteLine("[host] " + e.GetType().Name + ": " + e.Message);
				}
			}
			if (Application.isQuitRequested)
			{
				Console.WriteLine("[host] the game quit");
			}
			return 0;
		}

		/// <summary>Sets the data folder, registers the scenes, attaches one controller and runs frames until the boot has settled.</summary>
		public static void Boot(string dataPath)
		{
			Directory.CreateDirectory(dataPath);
			Application.persistentDataPath = dataPath;
			HostScenes.Register();
			foreach (InputDevice device in InputManager.Devices.ToList())
			{
				InputManager.DetachDevice(device);
			}
			_devices.Clear();
			_lastStates = "";
			AttachDevice("Controller 1");
			UnityEngine.SceneManagement.SceneManager.LoadScene(GameScenes.FirstLoad.ToString());
			// FirstLoader waits 1.5 s of real time and the platform loads the save; a few seconds covers both.
			Advance(5f);
		}

		/// <summary>Runs frames for the given time at the fixed step, printing every change of the game-state stack.</summary>
		public static void Advance(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
			for (int i = 0; i < frames && !Application.isQuitRequested; i++)
			{
				EngineLoop.RunFrame(FrameTime);
				string states = HostScenes.DescribeStates();
				if (states != _lastStates)
				{
					_lastStates = states;
					Console.WriteLine("[state] " + states);
				}
			}
		}

		public static InputDevice AttachDevice(string name)
		{
			var device = new InputDevice(name);
			_devices.Add(device);
			InputManager.AttachDevice(device);
			return device;
		}

		static InputDevice Device(string number)
		{
			return _devices[int.Parse(number, CultureInfo.InvariantCulture) - 1];
		}

		static float Number(string text)
		{
			return float.Parse(text, CultureInfo.InvariantCulture);
		}

		/// <summary>Runs one typed line: a host verb, or else a console command for the game.</summary>
		public static void Run(string line)
		{
			string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			switch (words[0].ToLowerInvariant())
			{
				case "wait":
					Advance(words.Length > 1 ? Number(words[1]) : FrameTime);
					break;
				case "sleep":
					// Real time passes with no frames run, e.g. for the Trello replacement to answer.
					System.Threading.Thread.Sleep(TimeSpan.FromSeconds(Number(words[1])));
					break;
				case "press":
					Device(words[1]).SetControlValue(ControlType(words[2]), 1f);
					Advance(FrameTime);
					Device(words[1]).SetControlValue(ControlType(words[2]), 0f);
					Advance(FrameTime);
					break;
				case "hold":
					Device(words[1]).SetControlValue(ControlType(words[2]), 1f);
					Advance(FrameTime);
					break;
				case "release":
					Device(words[1]).SetControlValue(ControlType(words[2]), 0f);
					Advance(FrameTime);
					break;
				case "stick":
					Device(words[1]).SetStick(words[2] != "right", new Vector2(Number(words[3]), Number(words[4])));
					Advance(FrameTime);
					break;
				case "attach":
					int known;
					if (words.Length == 2 && int.TryParse(words[1], out known) && known >= 1 && known <= _devices.Count)
					{
						// The same controller plugged in again, with its GUID.
						InputManager.AttachDevice(Device(words[1]));
						Console.WriteLine("[host] device " + known + " attached again");
						Advance(FrameTime);
						break;
					}
					AttachDevice(words.Length > 1 ? string.Join(" ", words.Skip(1)) : "Controller " + (_devices.Count + 1));
					Console.WriteLine("[host] device " + _devices.Count + " attached");
					Advance(FrameTime);
					break;
				case "detach":
					InputManager.DetachDevice(Device(words[1]));
					Advance(FrameTime);
					break;
				case "key":
					// Several keys are pressed together, e.g. "key LeftShift Minus".
					KeyCode[] keys = words.Skip(1).Select(w => (KeyCode)Enum.Parse(typeof(KeyCode), w, true)).ToArray();
					Array.ForEach(keys, k => Input.SetKey(k, true));
					Advance(FrameTime);
					Array.ForEach(keys, k => Input.SetKey(k, false));
					Advance(FrameTime);
					break;
				case "type":
					Type(words[1], string.Join(" ", words.Skip(2)));
					Advance(FrameTime);
					break;
				case "chat":
					if (!TwitchManager.GetChatClient().ReceiveChat(words[1], string.Join(" ", words.Skip(2))))
					{
						Console.WriteLine("[host] no Twitch channel joined: the chat line is lost");
					}
					Advance(FrameTime);
					break;
				case "click":
					Click(string.Join(" ", words.Skip(1)));
					Advance(FrameTime);
					break;
				case "move":
					// A navigation move on the selected UI object, as the input module sends for a pad or arrow key.
					UnityEngine.EventSystems.EventSystem.current.Move((UnityEngine.EventSystems.MoveDirection)Enum.Parse(typeof(UnityEngine.EventSystems.MoveDirection), words[1], true));
					Advance(FrameTime);
					break;
				case "trigger":
					Trigger(words[1], words[2]);
					Advance(FrameTime);
					break;
				case "states":
					Console.WriteLine("[state] " + HostScenes.DescribeStates());
					Console.WriteLine("[host] active panels: " + HostScenes.DescribePanels());
					break;
				case "debug":
					DebugSetup.PrintStatus();
					break;
				case "quit":
					Application.Quit();
					break;
				default:
					string output = Tilde.Console.instance.RunCommand(line);
					if (!string.IsNullOrEmpty(output))
					{
						Console.WriteLine(output);
					}
					Advance(FrameTime);
					break;
			}
		}

		/// <summary>
		/// Sends OnTriggerEnter to the active object of the first name (or "Name/Part") with the other object's
		/// collider, as the physics engine would when the other enters its trigger.
		/// </summary>
		static void Trigger(string name, string otherName)
		{
			GameObject go = FindNamed(name);
			GameObject other = FindNamed(otherName);
			Collider collider = other ? other.GetComponentInChildren<Collider>() : null;
			if (!go || !collider)
			{
				Console.WriteLine("[host] no active " + (go ? otherName + " with a collider" : name));
				return;
			}
			// A switched-off trigger collider reports nothing.
			if (go.GetComponent<Collider>() && !go.GetComponent<Collider>().enabled)
			{
				Console.WriteLine("[host] " + name + "'s collider is off");
				return;
			}
			go.SendMessage("OnTriggerEnter", collider, SendMessageOptions.DontRequireReceiver);
		}

		/// <summary>An active object by name, or "Name/Part" for the first active object named Part below it.</summary>
		public static GameObject FindNamed(string path)
		{
			string[] parts = path.Split('/');
			GameObject go = GameObject.Find(parts[0]);
			for (int i = 1; i < parts.Length && go; i++)
			{
				Transform part = go.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == parts[i]);
				go = part ? part.gameObject : null;
			}
			return go;
		}

		static InputControlType ControlType(string name)
		{
			return (InputControlType)Enum.Parse(typeof(InputControlType), name, true);
		}

		/// <summary>Types into the active input field of that name (TextMeshPro's too) as a keyboard would: focus, text, end of the edit.</summary>
		static void Type(string name, string text)
		{
			InputField field = UnityEngine.Object.FindObjectsOfType<InputField>().FirstOrDefault(f => f.name == name && f.interactable);
			if (!field)
			{
				Console.WriteLine("[host] no active input field named " + name);
				return;
			}
			field.ActivateInputField();
			field.text = text;
			field.DeactivateInputField();
		}

		/// <summary>Clicks the active, interactable button on the GameObject of that name (else with that label), as a pointer would.</summary>
		static void Click(string name)
		{
			Button[] buttons = UnityEngine.Object.FindObjectsOfType<Button>().Where(b => b.interactable).ToArray();
			// A button the game clones from a template (the pause menu's) is found by its label.
			Button button = buttons.FirstOrDefault(b => b.name == name)
				?? buttons.FirstOrDefault(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>()?.text == name);
			if (!button)
			{
				Console.WriteLine("[host] no active button named " + name);
				return;
			}
			button.onClick.Invoke();
		}
	}
}
