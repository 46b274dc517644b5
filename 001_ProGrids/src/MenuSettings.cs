/*
 * Holds the player's menu options and applies each one as soon as it is set. Audio values go to
 * mixer parameters, and text options go to the dialogue panel. Display options go to Screen,
 * QualitySettings and the camera's post-processing profile, and the channel name goes to the chat
 * client. Every setter returns early when the value is unchanged, so setting a value equal to the
 * current one sends nothing to the engine. Save writes the values into a JSON node and Load reads
 * them back through the same setters. The exceptions are window mode and resolution, which Load
 * applies together with one SetResolution call.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

[Serializable]
public class MenuSettings : ISaveable {
	public enum TextSpeed {
		Fast,
		Faster,
		Fastest
	}

	public enum TextSize {
		Small,
		Medium,
		Large,
	}

	public enum WindowMode {
		FullScreen,
		Windowed,
		Borderless,
	}

	private TextSpeed _textSpeed;
	private WindowMode _windowMode;
	private int _vsyncCount;
	private bool _commentaryEnabled;
	/// <summary>
	/// Each volume is passed through Lerp on this range, built from -30 and 0, before it reaches a
	/// mixer parameter.
	/// </summary>
	private FloatRange _volumeRange = new FloatRange(-30f, 0f);

	private float _musicVolume = 1f;
	public float musicVolume {
		get { return _musicVolume; }
		set {
			if (_musicVolume != value) {
				_musicVolume = value;
				UpdateMusicVolume();
			}
		}
	}
	/// <summary>
	/// Unlike the SFX and dialogue volumes, this adds GameSounds.musicVolumeLens to the value
	/// mapped through _volumeRange. It can also be called on its own to reapply the current music
	/// setting.
	/// </summary>
	public void UpdateMusicVolume() {
		Tweakables.Common.audioMixer.SetFloat("MusicVolume", _volumeRange.Lerp(_musicVolume) + GameSounds.musicVolumeLens);
	}

	private float _sfxVolume = 1f;
	public float sfxVolume {
		get { return _sfxVolume; }
		set {
			if (_sfxVolume != value) {
				_sfxVolume = value;
				Tweakables.Common.audioMixer.SetFloat("SFXVolume", _volumeRange.Lerp(_sfxVolume));
			}
		}
	}

	private float _dialogueVolume = 1f;
	public float dialogueVolume {
		get { return _dialogueVolume; }
		set {
			if (_dialogueVolume != value) {
				_dialogueVolume = value;
				Tweakables.Common.audioMixer.SetFloat("DialogueVolume", _volumeRange.Lerp(_dialogueVolume));
			}
		}
	}

	private TextSize _textSize = TextSize.Medium;
	public TextSize textSize {
		get { return _textSize; }
		set {
			if (_textSize != value) {
				_textSize = value;
				UIManager.GetPanel<PanelDialogue>().SetTextSize(_textSize);
			}
		}
	}

	public TextSpeed textSpeed {
		get { return _textSpeed; }
		set {
			if (_textSpeed != value) {
				_textSpeed = value;
				UIManager.GetPanel<PanelDialogue>().SetTextSpeed(_textSpeed);
			}
		}
	}

	public WindowMode windowMode {
		get { return _windowMode; }
		set {
			if (_windowMode != value) {
				_windowMode = value;
				// Window mode is applied by calling SetResolution again with the stored
				// resolution. Only FullScreen asks for full screen, so Windowed and Borderless
				// both pass false here.
				Screen.SetResolution(_resolution.width, _resolution.height, _windowMode == WindowMode.FullScreen, _resolution.refreshRate);
			}
		}
	}

	private Resolution _resolution = new Resolution {
		width = 1920,
		height = 1080,
		refreshRate = 60
	};
	public Resolution resolution {
		get { return _resolution; }
		set {
			// Only width and height are compared, so a value that differs only in refresh rate is
			// neither stored nor applied.
			if (value.width != _resolution.width || value.height != _resolution.height) {
				_resolution = value;
				Screen.SetResolution(_resolution.width, _resolution.height, _windowMode == WindowMode.FullScreen, _resolution.refreshRate);
			}
		}
	}

	private int _antiAliasing = 4;
	public int antiAliasing {
		get { return _antiAliasing; }
		set {
			if (_antiAliasing != value) {
				_antiAliasing = value;
				if (Singleton<CameraManager>.DoesExist()) {
					// A value of -1 turns antialiasing off, and any other value is cast straight
					// to an FXAA preset; those settings are read, changed and assigned back to the
					// profile. Without a CameraManager the field still changes but nothing is
					// applied.
					if (value == -1) {
						CameraManager.GetPostProcessing().profile.antialiasing.enabled = false;;
					} else {
						CameraManager.GetPostProcessing().profile.antialiasing.enabled = true;
						var aaSettings = CameraManager.GetPostProcessing().profile.antialiasing.settings;
						aaSettings.fxaaSettings.preset = (UnityEngine.PostProcessing.AntialiasingModel.FxaaPreset)_antiAliasing;
						CameraManager.GetPostProcessing().profile.antialiasing.settings = aaSettings;
					}
				}
			}
		}
	}

	private bool _imageEffects = true;
	public bool imageEffects {
		get { return _imageEffects; }
		set {
			if (_imageEffects != value) {
				_imageEffects = value;
				// One flag switches bloom, color grading and vignette together, and only when a
				// CameraManager exists.
				if (Singleton<CameraManager>.DoesExist()) {
					CameraManager.GetPostProcessing().profile.bloom.enabled = value;
					CameraManager.GetPostProcessing().profile.colorGrading.enabled = value;
					CameraManager.GetPostProcessing().profile.vignette.enabled = value;
				}
			}
		}
	}

	private string _twitchUsername = string.Empty;
	public string twitchUsername {
		get { return _twitchUsername; }
		set {
			// The old channel is left and the panel hidden before the new one is joined. An empty
			// string means no channel, so setting it to empty only leaves the old one.
			if (_twitchUsername != value) {
				if (_twitchUsername != string.Empty) {
					UIManager.GetPanel<PanelTwitch>().gameObject.SetActive(false);
					TwitchManager.GetChatClient().LeaveChannel(_twitchUsername);
				}
				_twitchUsername = value;
				if (_twitchUsername != string.Empty) {
					UIManager.GetPanel<PanelTwitch>().gameObject.SetActive(true);
					TwitchManager.GetChatClient().JoinChannel(_twitchUsername);
				}
			}
		}
	}

	private int _shadowQuality = int.MaxValue;
	public int shadowQuality {
		get { return _shadowQuality; }
		set {
			if (_shadowQuality != value) {
				_shadowQuality = value;
				// The value is clamped to a valid quality index after the equality check. For
				// example, with six quality levels, the initial int.MaxValue or a saved 9 becomes
				// 5. Passing true also applies the expensive quality changes.
				_shadowQuality = Mathf.Clamp(_shadowQuality, 0, QualitySettings.names.Length - 1);
				QualitySettings.SetQualityLevel(_shadowQuality, true);
			}
		}
	}

	public int vsyncCount {
		get { return _vsyncCount; }
		set {
			if (_vsyncCount != value) {
				_vsyncCount = value;
				QualitySettings.vSyncCount = _vsyncCount;
			}
		}
	}

	public bool commentaryEnabled {
		get { return _commentaryEnabled; }
		set {
			if (_commentaryEnabled != value) {
				_commentaryEnabled = value;
				// The CommentaryRoot is looked up on every change, and its first child is what
				// gets toggled. If the scene has no root, only the flag changes.
				CommentaryRoot commentaryRoot = GameObject.FindObjectOfType<CommentaryRoot>();
				if (commentaryRoot) {
					commentaryRoot.transform.GetChild(0).gameObject.SetActive(_commentaryEnabled);
				}
			}
		}
	}

	public void Save(SimpleJSON.JSONNode node) {
		node["Settings"]["MusicVolume"].AsFloat = musicVolume;
		node["Settings"]["SFXVolume"].AsFloat = sfxVolume;
		node["Settings"]["DialogueVolume"].AsFloat = dialogueVolume;
		// Text size and speed are stored by enum name, while window mode is stored as its integer
		// value.
		node["Settings"]["TextSize"] = textSize.ToString();
		node["Settings"]["TextSpeed"] = textSpeed.ToString();
		node["Settings"]["WindowMode"].AsInt = (int)windowMode;
		node["Settings"]["ShadowQuality"].AsInt = shadowQuality;
		node["Settings"]["ImageEffects"].AsBool = imageEffects;
		node["Settings"]["AntiAliasing"].AsInt = antiAliasing;
		// An empty name is written as the string NULL, which Load turns back into an empty string.
		node["Settings"]["TwitchUsername"] = string.IsNullOrEmpty(twitchUsername) ? "NULL" : twitchUsername;
		// Stored as width,height, for example 1920,1080; the refresh rate is not saved.
		string resolutionString = resolution.width + "," + resolution.height;
		node["Settings"]["Resolution"] = resolutionString;
		node["Settings"]["VSync"].AsInt = vsyncCount;
		// Written at the root of the node rather than under Settings.
		node["CommentaryEnabled"].AsBool = commentaryEnabled;
	}

	public void Load(SimpleJSON.JSONNode node) {
		// With no Settings entry nothing is loaded here, and only the non-release commentary
		// override below can run.
		if (node["Settings"] != null) {
			musicVolume = node["Settings"]["MusicVolume"].AsFloat;
			sfxVolume = node["Settings"]["SFXVolume"].AsFloat;
			dialogueVolume = node["Settings"]["DialogueVolume"].AsFloat;
			textSize = (TextSize)Enum.Parse(typeof(TextSize), node["Settings"]["TextSize"]);
			textSpeed = (TextSpeed)Enum.Parse(typeof(TextSpeed), node["Settings"]["TextSpeed"]);
			// Set through the field so loading does not change the screen mode by itself; it is
			// applied below together with the resolution.
			_windowMode = (WindowMode)node["Settings"]["WindowMode"].AsInt;

			string resolutionString = node["Settings"]["Resolution"];
			string[] resolutionSizes = resolutionString.Split(',');
			int width = int.Parse(resolutionSizes[0]);
			int height = int.Parse(resolutionSizes[1]);

			// Picks the supported resolution nearest the saved one by summing the absolute width
			// and height differences. For example, a saved 1900,1080 scores 20 against 1920x1080
			// and 480 against 1600x900, so 1920x1080 wins. The strict < keeps the first of equal
			// candidates, and an empty list leaves the current screen resolution.
			int smallestDifference = int.MaxValue;
			Resolution correctedResolution = Screen.currentResolution;
			for (int i = 0; i < Screen.resolutions.Length; i++) {
				int difference = 0;
				Resolution res = Screen.resolutions[i];
				difference += Mathf.Abs(res.width - width);
				difference += Mathf.Abs(res.height - height);
				if (difference < smallestDifference) {
					correctedResolution = res;
					smallestDifference = difference;
				}
			}
			_resolution = correctedResolution;
			Screen.SetResolution(_resolution.width, _resolution.height, _windowMode == WindowMode.FullScreen, _resolution.refreshRate);

			// The remaining values go through their setters, so each is applied as it loads.
			shadowQuality = node["Settings"]["ShadowQuality"].AsInt;
			imageEffects = node["Settings"]["ImageEffects"].AsBool;
			antiAliasing = node["Settings"]["AntiAliasing"].AsInt;
			string twitchName = node["Settings"]["TwitchUsername"];
			twitchUsername = (twitchName == "NULL") ? string.Empty : twitchName;
			vsyncCount = node["Settings"]["VSync"].AsInt;
			commentaryEnabled = node["CommentaryEnabled"].AsBool;
		}
		// Outside release builds, the unlockCommentary pref overrides the saved commentary flag,
		// whether or not Settings was present.
		if (SausageSoccerPrefs.buildMode != BuildMode.Release) {
			commentaryEnabled = SausageSoccerPrefs.unlockCommentary;
		}
	}
}
