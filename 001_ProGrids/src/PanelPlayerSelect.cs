/*
 * Runs a player-select screen: it builds a grid of character options and a row of player slots,
 * lets devices join, adds and removes bots, and decides when play may start. The slots in
 * _playerSlots mirror PlayerManager's PlayerInfo list, plus AddPlayer and AddBot placeholder slots
 * that are kept at the end while the count stays under _maxSlots. Update polls every input device
 * each frame and routes presses to joining, bot adding, bot removing and starting. Bot changes and
 * slot removals call CheckIfReadyToStart, which animates the tips panel only when readiness flips.
 * OnEnable builds the options and slots and subscribes to device events, and OnDisable destroys
 * them and unsubscribes, so the two must stay paired.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using InControl;
using System.Linq;
using LinqTools;
using UnityEngine.UI;
using TMPro;
using Fabric;

public class PanelPlayerSelect : PanelCursorTokenBase
{
	/// <summary>
	/// Height the tips rect grows to while the start tip is shown.
	/// </summary>
	[SerializeField]
	private float _maxTipsHeight = 100f;

	/// <summary>
	/// Height the tips rect returns to when the start tip hides; Awake overwrites it with the
	/// rect's authored height.
	/// </summary>
	private float _initTipsHeight = 65f;

	/// <summary>
	/// Seconds the tips rect takes to grow or shrink.
	/// </summary>
	[SerializeField] private float _showStartTipTime = 0.5f;

	/// <summary>
	/// Upper bound on slots of any kind, placeholders included; SetMaxSlots keeps it within 1 to 8.
	/// </summary>
	private int _maxSlots = 8;

	/// <summary>
	/// Hidden prototype cloned for every character option, the random one included.
	/// </summary>
	private WidgetCharacterOption _characterOptionTemplate;

	/// <summary>
	/// Hidden prototype cloned by SpawnSlotInState for every slot.
	/// </summary>
	private WidgetPlayerSlot _playerSlotTemplate;

	private List<WidgetCharacterOption> _characterOptions = new List<WidgetCharacterOption>();

	private List<WidgetPlayerSlot> _playerSlots = new List<WidgetPlayerSlot>();

	[SerializeField]
	private RectTransform _playerSlotsRect;

	/// <summary>
	/// The "Random" option, kept as the last child of row 2 and also stored in _characterOptions.
	/// </summary>
	private WidgetCharacterOption _randomCharacterOption;

	/// <summary>
	/// Rows that character options are parented into; indices 0 to 2 are used, so at least three
	/// rows must be assigned.
	/// </summary>
	[SerializeField]
	private HorizontalLayoutGroup[] _characterOptionRows;

	[SerializeField]
	private RectTransform _tipsRect;

	[SerializeField]
	private RectTransform _startTipRect;

	/// <summary>
	/// Readiness seen on the last CheckIfReadyToStart call; it also gates the start press in
	/// Update.
	/// </summary>
	private bool _wasReadyToStart;

	/// <summary>
	/// Running tip animation, kept so a new one can stop it before starting.
	/// </summary>
	private Coroutine _showStartTipRoutine;

	[SerializeField] private RectTransform _backButtonRect;

	[SerializeField]
	private GameObject _joyConInstructionGO;

	/// <summary>
	/// Non-null while StartPlayRoutine runs, so a second start press is ignored.
	/// </summary>
	private Coroutine _startPlayRoutine;

	public List<WidgetCharacterOption> GetCharacterOptions()
	{
		return this._characterOptions;
	}

	public List<WidgetPlayerSlot> GetPlayerSlots()
	{
		return this._playerSlots;
	}

    /// <summary>
    /// Matches the token's linked player against each slot's PlayerInfo and returns the first
    /// match, or null when no slot holds that player.
    /// </summary>
    public WidgetPlayerSlot GetOwningSlot(WidgetPlayerSelectToken token)
    {
        for (int i = 0; i < this._playerSlots.Count; i++)
        {
            if (this._playerSlots[i].GetPlayerInfo() == token.GetLinkedPlayer())
            {
                return this._playerSlots[i];
            }
        }
        return null;
    }

	public WidgetCharacterOption GetRandomCharacterOption()
	{
		return this._randomCharacterOption;
	}

	protected override void Awake()
	{
		base.Awake();
		// Both templates are taken from the panel's own children and hidden, so every later option
		// and slot is a clone.
		this._characterOptionTemplate = base.GetComponentInChildren<WidgetCharacterOption>();
		this._characterOptionTemplate.gameObject.SetActive(false);
		this._characterOptionTemplate.transform.SetParent(base.transform);
		this._playerSlotTemplate = base.GetComponentInChildren<WidgetPlayerSlot>(true);
		this._playerSlotTemplate.gameObject.SetActive(false);
		// The authored height is captured here so hiding the start tip returns to it rather than
		// to the field default.
		this._initTipsHeight = this._tipsRect.sizeDelta.y;
        this._startTipRect.gameObject.SetActive(false);
	}

	private void OnEnable()
	{
		// Teams are rebuilt on each enable, one per TeamID except None, before the slots below ask
		// for the least populated team.
		GameManager.ClearTeams();

		foreach (TeamID _teamID in System.Enum.GetValues(typeof(TeamID)))
		{
			if (_teamID != TeamID.None)
			{
				GameManager.RegisterTeam(new Team(_teamID));
			}
		}

		// Overworld mode counts when the overworld is the root state or sits anywhere in the state
		// stack; it controls the back button here and the start rule in ReadyToStart.
		bool overworldMode = GameManager.GSM.GetActiveState().IsRootGameStateType(GameStateType.Overworld) || GameManager.GSM.GetStackedState<GameStateOverworld>() != null;

		this._joyConInstructionGO.gameObject.SetActive(false);
		this.SetupCharacterOptions();
		this.SetupPlayerSlots();
		this.CheckIfReadyToStart();

		// The back button shows from the main menu or whenever the overworld is not involved.
		bool showBack = GameManager.GSM.GetActiveState().IsRootGameStateType(GameStateType.MainMenu) || !overworldMode;
		this._backButtonRect.gameObject.SetActive(showBack);

		UIManager.RefreshPlatformIcons(this, null);

		// These handlers are removed in OnDisable, so re-enabling does not add them twice.
		InputManager.OnDeviceAttached += OnDeviceAttached;
		InputManager.OnDeviceDetached += OnDeviceDetached;

		StartCoroutine(WaitAndFixLayout());
	}

	/// <summary>
	/// Forces the slots layout to rebuild on each of the next ten frames, so the newly spawned
	/// slots settle into position.
	/// </summary>
	private IEnumerator WaitAndFixLayout()
	{
		for (int i = 0; i < 10; i++)
		{
			yield return null;
			LayoutRebuilder.ForceRebuildLayoutImmediate(this._playerSlotsRect);
		}
	}

	public void SetMaxSlots(int inMaxSlots)
	{
		// For example, 12 becomes 8 and 0 becomes 1.
		this._maxSlots = Mathf.Clamp(inMaxSlots, 1, 8);
	}

	/// <summary>
	/// Creates the random option first, then one option per unlocked character, then moves the
	/// random option back to the end of row 2.
	/// </summary>
	private void SetupCharacterOptions()
	{
		this._randomCharacterOption = Instantiate(this._characterOptionTemplate) as WidgetCharacterOption;
		this._randomCharacterOption.gameObject.SetActive(true);
		this._randomCharacterOption.transform.SetParent(this._characterOptionRows[2].transform);
		this._randomCharacterOption.transform.SetAsLastSibling();
		this._randomCharacterOption.transform.ResetLocals(WadeUtils.ResetType.LocalPosition | WadeUtils.ResetType.LocalScale | WadeUtils.ResetType.LocalEulerAngles);
		this._randomCharacterOption.SetName("Random");
		this._randomCharacterOption.SetRandom();
		this._characterOptions.Add(this._randomCharacterOption);
		List<CharacterType> unlockedCharacters = PlatformServices.GetGameSave().GetUnlockedCharacters();
		for (int i = 0; i < unlockedCharacters.Count; i++)
		{
			WidgetCharacterOption widgetCharacterOption = Instantiate(this._characterOptionTemplate) as WidgetCharacterOption;
			widgetCharacterOption.gameObject.SetActive(true);
			// Each option goes into a row that is shorter than the middle row, with the bottom row
			// checked first, and otherwise into the middle row. Starting from counts 0,0,1 with
			// only the random option placed, the next options land in rows 1, 0, 1, 2, 0, which
			// balances the rows.
			int childCount = this._characterOptionRows[0].transform.childCount;
			int childCount2 = this._characterOptionRows[1].transform.childCount;
			int childCount3 = this._characterOptionRows[2].transform.childCount;
			int num = 0;
			if (childCount3 < childCount2 && childCount3 < childCount2)
			{
				num = 2;
			}
			else if (childCount < childCount2 && childCount < childCount2)
			{
				num = 0;
			}
			else if (childCount3 < childCount2)
			{
				num = 2;
			}
			else if (childCount < childCount2)
			{
				num = 0;
			}
			else
			{
				num = 1;
			}
			widgetCharacterOption.transform.SetParent(this._characterOptionRows[num].transform);
			widgetCharacterOption.transform.ResetLocals(WadeUtils.ResetType.LocalPosition | WadeUtils.ResetType.LocalScale | WadeUtils.ResetType.LocalEulerAngles);
			widgetCharacterOption.SetName(unlockedCharacters[i].ToString());
			widgetCharacterOption.SetCharacter(unlockedCharacters[i]);
			this._characterOptions.Add(widgetCharacterOption);
		}
		// Characters added to row 2 after the random option would come after it, so it is moved to
		// the end again.
		this._randomCharacterOption.transform.SetAsLastSibling();
	}

	/// <summary>
	/// Gives each existing PlayerInfo a slot in the PickCharacter state, then appends a join
	/// placeholder and, if room remains, a bot placeholder.
	/// </summary>
	private void SetupPlayerSlots()
	{
		List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
		for (int i = 0; i < playerInfos.Count; i++)
		{
			if (playerInfos[i].IsHuman())
			{
				// Humans who come back to this screen without a team get the least populated one,
				// and they get a numbered save again.
				if (playerInfos[i].teamID == TeamID.None)
				{
					playerInfos[i].teamID = GameManager.GetLeastPopulatedTeam().teamID;
				}
				this.AssignSave(playerInfos[i]);
			}
			// The initial state only depends on whether the player has a device; SetState then
			// moves the slot straight to PickCharacter.
			WidgetPlayerSlot.SlotState inState = (!playerInfos[i].HasInputDevice()) ? WidgetPlayerSlot.SlotState.AddBot : WidgetPlayerSlot.SlotState.AddPlayer;
			WidgetPlayerSlot widgetPlayerSlot = this.SpawnSlotInState(inState);
			widgetPlayerSlot.SetInfo(playerInfos[i]);
			widgetPlayerSlot.SetState(WidgetPlayerSlot.SlotState.PickCharacter);
		}

		// With _maxSlots 8 and seven players, the join slot makes eight and no bot slot is added.
		if (_playerSlots.Count < _maxSlots)
		{
			WidgetPlayerSlot widgetPlayerSlot = this.SpawnSlotInState(WidgetPlayerSlot.SlotState.AddPlayer);
			widgetPlayerSlot.PlayOpen();

			if (_playerSlots.Count < _maxSlots)
			{
				WidgetPlayerSlot botSlot = this.SpawnSlotInState(WidgetPlayerSlot.SlotState.AddBot);
				botSlot.PlayOpen();
			}
		}
	}

	protected override void Update()
	{
		base.Update();
		// Each device can join, add a bot or remove a bot in the same frame, in that order.
		for (int i = 0; i < InputManager.Devices.Count; i++)
		{
			InputDevice inputDevice = InputManager.Devices[i];
			if (inputDevice != null)
			{
				this.CheckForPlayerJoin(inputDevice);
				this.CheckForBotAdd(inputDevice);
				this.CheckForBotRemove(inputDevice);

				List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
				for (int j = 0; j < playerInfos.Count; j++)
				{
					// Starting needs the Command press to come from a device owned by a player,
					// the screen to be ready, and no start already in progress; returning stops
					// the rest of this frame's polling.
					if (playerInfos[j].HasInputDevice() && playerInfos[j].inputDevice == inputDevice && inputDevice.CommandWasPressed && _wasReadyToStart &&
					    _startPlayRoutine == null)
					{
                        _startPlayRoutine = StartCoroutine(StartPlayRoutine());
                        return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Waits for the save panel to finish, writes saves to disk, fills any missing team or skin,
	/// and then pops this game state.
	/// </summary>
	private IEnumerator StartPlayRoutine()
	{
		yield return UIManager.GetPanel<PanelLoadSave>().Open(PanelLoadSave.OpenMode.Save);
		PlatformServices.SaveToDisk();

		List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
		for (int i = 0; i < playerInfos.Count; i++)
		{
			PlayerInfo playerInfo = playerInfos[i];
			if (playerInfo.teamID == TeamID.None)
			{
				playerInfo.teamID = GameManager.GetLeastPopulatedTeam().teamID;
			}
			if (!playerInfo.skinData)
			{
				playerInfo.skinData = PlayerManager.GetRandomUnusedUnlockedSkin();
			}
		}

		GameManager.GSM.PopGameState();
		_startPlayRoutine = null;
	}

	/// <summary>
	/// Destroys every slot object and empties the list; PlayerManager's infos are left alone.
	/// </summary>
	private void ClearSlots()
	{
		for (int i = 0; i < this._playerSlots.Count; i++)
		{
			Destroy(this._playerSlots[i].gameObject);
		}
		this._playerSlots.Clear();
	}

	/// <summary>
	/// An unregistered device pressing Action1 takes the first join placeholder, or the first bot
	/// placeholder if there is no join placeholder.
	/// </summary>
	private void CheckForPlayerJoin(InputDevice input)
	{
		if (input.Action1.WasPressed)
		{
			if (PlayerManager.GetPlayerInfo(input) == null)
			{
				for (int j = 0; j < this._playerSlots.Count; j++)
				{
					if (this._playerSlots[j].IsInSlotState(WidgetPlayerSlot.SlotState.AddPlayer))
					{
						this.PlayerJoin(j, input);
						return;
					}
				}
				for (int k = 0; k < this._playerSlots.Count; k++)
				{
					if (this._playerSlots[k].IsInSlotState(WidgetPlayerSlot.SlotState.AddBot))
					{
						this.PlayerJoin(k, input);
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Registers the device as a player in slot slotNum, gives it the least populated team and a
	/// numbered save, and clears its skin so one can be chosen.
	/// </summary>
	private void PlayerJoin(int slotNum, InputDevice input)
	{
		PlayerInfo pInfo = PlayerManager.RegisterDevice(input);
		pInfo.inputDevice = input;
		pInfo.teamID = GameManager.GetLeastPopulatedTeam().teamID;
		pInfo.skinData = null;
		AssignSave(pInfo);

		_playerSlots[slotNum].SetInfo(pInfo);
		_playerSlots[slotNum].SetState(WidgetPlayerSlot.SlotState.PickCharacter);

		// Filling a slot does not change the slot count. With a limit of 8, six players plus the
		// join and bot slots make 8, so the bot slot is removed, leaving 7, and a new join slot is
		// added, giving 8.
		if (_playerSlots.Count == _maxSlots)
		{
			WidgetPlayerSlot botSlot = _playerSlots.Where(s => s.GetSlotState() == WidgetPlayerSlot.SlotState.AddBot).FirstOrDefault();
			if (botSlot)
			{
				this._playerSlots.Remove(botSlot);
				Destroy(botSlot.gameObject);
			}
		}

		// The new join slot and any bot slot are moved to the end, so placeholders always follow
		// the filled slots.
		if (_playerSlots.Count != _maxSlots)
		{
			WidgetPlayerSlot widgetPlayerSlot = this.SpawnSlotInState(WidgetPlayerSlot.SlotState.AddPlayer);
			widgetPlayerSlot.transform.SetAsLastSibling();

			WidgetPlayerSlot botSlot = _playerSlots.Where(s => s.GetSlotState() == WidgetPlayerSlot.SlotState.AddBot).FirstOrDefault();
			if (botSlot)
			{
				botSlot.transform.SetAsLastSibling();
			}
		}

		// Platform-specific elements in the joined slot, hidden ones included, switch to the
		// joining device's platform.
		PlatformUIOverride[] platformOverrides = _playerSlots[slotNum].GetComponentsInChildren<PlatformUIOverride>(true);
		for (int i = 0; i < platformOverrides.Length; i++)
		{
			platformOverrides[i].ShowPlatform(input.GetPlatformID());
		}
	}

	/// <summary>
	/// Gives the player the lowest-numbered "Player N" save that no other human holds. If humans
	/// hold "Player 1" and "Player 3", this one gets "Player 2" with playerNumber 1, plus that
	/// save's last worn hat. The search stops at the first free name even when no save has that
	/// name.
	/// </summary>
	private void AssignSave(PlayerInfo playerInfo)
	{
		List<PlayerInfo> otherPlayers = PlayerManager.GetPlayerInfos();
		for (int i = 0; i < _maxSlots; i++)
		{
			bool doesPlayerHaveSameNumber = false;
			for (int j = 0; j < otherPlayers.Count; j++)
			{
				bool otherOccupied = otherPlayers[j] != playerInfo && otherPlayers[j].IsHuman();
				if (otherOccupied && otherPlayers[j].saveData.GetName() == "Player " + (i + 1))
				{
					doesPlayerHaveSameNumber = true;
					break;
				}
			}

			if (!doesPlayerHaveSameNumber)
			{
				string playerName = ("Player " + (i + 1));
				List<PlayerSave> playerSaves = PlatformServices.GetPlayerSaves();
				for (int j = 0; j < playerSaves.Count; j++)
				{
					if (playerSaves[j].GetName() == playerName)
					{
						playerInfo.playerNumber = i;
						playerInfo.saveData = playerSaves[j];
						playerInfo.hat = playerSaves[j].lastWornHat;
						break;
					}
				}
				break;
			}
		}
	}

	private void CheckForBotAdd(InputDevice input)
	{
		// Right bumper on any device adds a bot while PlayerManager has fewer infos than
		// _maxSlots.
		if (input.RightBumper.WasPressed && PlayerManager.GetPlayerInfos().Count < _maxSlots)
		{
			int botCount = 0;
			List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
			for (int i = 0; i < playerInfos.Count; i++)
			{
				if (!playerInfos[i].IsHuman())
				{
					botCount++;
				}
			}

			// Bots are capped at _maxSlots - 1 so one place is always left for a human.
			if (botCount >= _maxSlots - 1)
			{
				return;
			}

			WidgetPlayerSlot slotToFill = null;

			WidgetPlayerSlot botSlot = null;
			PlayerInfo playerInfo = PlayerManager.RegisterAI();
			// Takes the first bot placeholder; if none comes first, the loop keeps the last join
			// placeholder it passed.
			for (int i = 0; i < this._playerSlots.Count; i++)
			{
				if (this._playerSlots[i].IsInSlotState(WidgetPlayerSlot.SlotState.AddBot))
				{
					botSlot = this._playerSlots[i];
					break;
				}
				if (this._playerSlots[i].IsInSlotState(WidgetPlayerSlot.SlotState.AddPlayer))
				{
					botSlot = this._playerSlots[i];
				}
			}

			WidgetPlayerSlot targetSlot = slotToFill ?? botSlot;
			if (targetSlot)
			{
				playerInfo.skinData = null;

				// Both numbering passes below read this ordered snapshot, which includes the new
				// bot itself.
				var allPlayers = PlayerManager.GetPlayerInfos().OrderBy(info => info.playerNumber).ToList();

				// botNumber becomes the lowest index that no other bot uses; for example, other
				// bots holding 0 and 2 give this bot 1.
				for (int j = 0; j < _maxSlots; j++)
				{
					bool doesPlayerHaveSameNumber = false;
					for (int k = 0; k < allPlayers.Count; k++)
					{
						bool otherOccupied = allPlayers[k] != playerInfo && !allPlayers[k].IsHuman();
						if (otherOccupied && allPlayers[k].botNumber == j)
						{
							doesPlayerHaveSameNumber = true;
						}
					}

					if (!doesPlayerHaveSameNumber)
					{
						playerInfo.botNumber = j;
						break;
					}
				}

				// playerNumber becomes the lowest index that no other player of any kind uses.
				for (int j = 0; j < _maxSlots; j++)
				{
					bool doesPlayerHaveSameNumber = false;
					for (int k = 0; k < allPlayers.Count; k++)
					{
						bool otherOccupied = allPlayers[k] != playerInfo;
						if (otherOccupied && allPlayers[k].playerNumber == j)
						{
							doesPlayerHaveSameNumber = true;
						}
					}

					if (!doesPlayerHaveSameNumber)
					{
						playerInfo.playerNumber = j;
						break;
					}
				}

				// About three bots in ten get a random hat.
				if (UnityEngine.Random.value < 0.3f)
				{
					playerInfo.hat = HatUtils.GetRandomHatType();
				}

				targetSlot.SetInfo(playerInfo);
				targetSlot.SetState(WidgetPlayerSlot.SlotState.PickCharacter);

				// When room remains, the join placeholder is moved to the end and a fresh bot
				// placeholder is added after it.
				if (_playerSlots.Count < _maxSlots)
				{
					WidgetPlayerSlot sl = this._playerSlots.Find(s => s.IsInSlotState(WidgetPlayerSlot.SlotState.AddPlayer));
					sl.transform.SetAsLastSibling();

					WidgetPlayerSlot widgetPlayerSlot = this.SpawnSlotInState(WidgetPlayerSlot.SlotState.AddBot);
					widgetPlayerSlot.transform.SetAsLastSibling();
				}
				else
				{
					// At the limit no slot is added; the remaining placeholders are only moved
					// back to the end.
					WidgetPlayerSlot row = this._playerSlots.FirstOrDefault(s => s.IsInSlotState(WidgetPlayerSlot.SlotState.AddPlayer));
					if (row)
					{
						row.transform.SetAsLastSibling();
					}

					WidgetPlayerSlot botRow = this._playerSlots.FirstOrDefault(s => s.IsInSlotState(WidgetPlayerSlot.SlotState.AddBot));
					if (botRow)
					{
						botRow.transform.SetAsLastSibling();
					}
				}
			}
			this.CheckIfReadyToStart();
		}
	}

	/// <summary>
	/// Left bumper removes the first PlayerInfo without a device, that is the earliest bot, along
	/// with its slot.
	/// </summary>
	private void CheckForBotRemove(InputDevice input)
	{
		if (input.LeftBumper.WasPressed)
		{
			List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
			for (int i = 0; i < playerInfos.Count; i++)
			{
				if (!playerInfos[i].HasInputDevice())
				{
					for (int j = 0; j < _playerSlots.Count; j++)
					{
						if (this._playerSlots[j].GetPlayerInfo() == playerInfos[i])
						{
							int countBeforeRemove = _playerSlots.Count;
							WidgetPlayerSlot slot = this._playerSlots[j];
							this._playerSlots.Remove(slot);
							Destroy(slot.gameObject);

							bool hasJoin = _playerSlots.Any(p => p.IsInSlotState(WidgetPlayerSlot.SlotState.AddPlayer));
							bool hasBot = _playerSlots.Any(p => p.IsInSlotState(WidgetPlayerSlot.SlotState.AddBot));
							// When the list was full and no bot placeholder is left, removing a
							// bot frees a place. The missing placeholder is restored, and the join
							// placeholder is kept ahead of the bot placeholder.
							if (countBeforeRemove == _maxSlots && !hasBot)
							{
								if (hasJoin)
								{
									WidgetPlayerSlot botSlot = this._playerSlots.FirstOrDefault(s => s.IsInSlotState(WidgetPlayerSlot.SlotState.AddPlayer));
									if (botSlot)
									{
										botSlot.transform.SetAsLastSibling();
									}

									WidgetPlayerSlot newBotSlot = this.SpawnSlotInState(WidgetPlayerSlot.SlotState.AddBot);
									newBotSlot.transform.SetAsLastSibling();
									newBotSlot.PlayOpen();
								}
								else
								{
									WidgetPlayerSlot newPlayerSlot = this.SpawnSlotInState(WidgetPlayerSlot.SlotState.AddPlayer);
									newPlayerSlot.transform.SetAsLastSibling();
									newPlayerSlot.PlayOpen();

									WidgetPlayerSlot botSlot = this._playerSlots.FirstOrDefault(s => s.IsInSlotState(WidgetPlayerSlot.SlotState.AddBot));
									if (botSlot)
									{
										botSlot.transform.SetAsLastSibling();
									}
								}
							}
							break;
						}
					}
					// The deny sound and the AI deregistration happen for the first bot found,
					// even when no slot holds it.
					GameSounds.PostEvent2D(GameSound.SFX_UI_Deny);
					PlayerManager.DeregisterAI(playerInfos[i]);
					break;
				}
			}
			this.CheckIfReadyToStart();
		}
	}

	/// <summary>
	/// A token must stay inside the panel. A token sitting on a character option must also stay
	/// inside that option's bounds, so it cannot be dragged off the option it has picked.
	/// </summary>
	protected override bool WillTokenStayInBounds(ref Vec2Range tempBounds, WidgetToken token, Vector3 offset)
	{
		this.GetRectTransformBounds(ref tempBounds, this.rectTransform, 0f);
		bool flag = tempBounds.Contains(token.transform.position + offset);

        WidgetPlayerSelectToken playerToken = token as WidgetPlayerSelectToken;

        if (flag && playerToken && playerToken.GetOccupiedCharacterOption())
		{
            GetRectTransformBounds(ref tempBounds, playerToken.GetOccupiedCharacterOption().rectTransform, 0.05f);
			return tempBounds.Contains(token.transform.position + offset);
		}
		return flag;
	}

	/// <summary>
	/// Clones the slot template under the slots rect, resets its local transform, sets the state
	/// and appends it to _playerSlots; callers decide its sibling order and opening animation.
	/// </summary>
	private WidgetPlayerSlot SpawnSlotInState(WidgetPlayerSlot.SlotState slotState)
	{
		WidgetPlayerSlot widgetPlayerSlot = Instantiate(this._playerSlotTemplate) as WidgetPlayerSlot;
		widgetPlayerSlot.gameObject.SetActive(true);
		widgetPlayerSlot.transform.SetParent(this._playerSlotsRect);
		widgetPlayerSlot.transform.ResetLocals(WadeUtils.ResetType.LocalPosition | WadeUtils.ResetType.LocalScale | WadeUtils.ResetType.LocalEulerAngles);
		widgetPlayerSlot.SetState(slotState);
		this._playerSlots.Add(widgetPlayerSlot);
		return widgetPlayerSlot;
	}

	/// <summary>
	/// Deregisters the slot's device, destroys the slot and, when the list had been full, restores
	/// missing placeholders before rechecking readiness.
	/// </summary>
	public void RemoveSlot(WidgetPlayerSlot playerSlot)
	{
		PlayerManager.DeregisterDevice(playerSlot.GetPlayerInfo().inputDevice);
		int countBeforeRemove = _playerSlots.Count;
		this._playerSlots.Remove(playerSlot);
		Destroy(playerSlot.gameObject);

		bool hasJoin = _playerSlots.Any(p => p.IsInSlotState(WidgetPlayerSlot.SlotState.AddPlayer));
		bool hasBot = _playerSlots.Any(p => p.IsInSlotState(WidgetPlayerSlot.SlotState.AddBot));

		if (countBeforeRemove == _maxSlots)
		{
			// If both placeholders survive, nothing is added. If only the join placeholder
			// survives, a bot placeholder is added after it. Otherwise a join placeholder is added
			// and any bot placeholder is moved behind it.
			if (!hasBot || !hasJoin)
			{
				if (hasJoin)
				{
					WidgetPlayerSlot joinSlot = this._playerSlots.FirstOrDefault(s => s.IsInSlotState(WidgetPlayerSlot.SlotState.AddPlayer));
					if (joinSlot)
					{
						joinSlot.transform.SetAsLastSibling();
					}

					WidgetPlayerSlot botSlot = this.SpawnSlotInState(WidgetPlayerSlot.SlotState.AddBot);
					botSlot.transform.SetAsLastSibling();
					botSlot.PlayOpen();
				}
				else
				{
					WidgetPlayerSlot playerSlotAdd = this.SpawnSlotInState(WidgetPlayerSlot.SlotState.AddPlayer);
					playerSlotAdd.transform.SetAsLastSibling();
					playerSlotAdd.PlayOpen();

					WidgetPlayerSlot botSlot = this._playerSlots.FirstOrDefault(s => s.IsInSlotState(WidgetPlayerSlot.SlotState.AddBot));
					if (botSlot)
					{
						botSlot.transform.SetAsLastSibling();
					}
				}
			}
		}

		this.CheckIfReadyToStart();
	}

	public override void BackOut()
	{
		GameManager.ReturnToMenu();
	}

	/// <summary>
	/// Every filled slot, bot or human, must have finished selecting. At least one PlayerInfo must
	/// be human. Outside the overworld, more than one filled slot is also needed, so one human plus
	/// one finished bot is enough.
	/// </summary>
	private bool ReadyToStart()
	{
		int humanPlayerCount = 0;
		for (int j = 0; j < _playerSlots.Count; j++)
		{
			if(this._playerSlots[j].IsInSlotState(WidgetPlayerSlot.SlotState.AddBot))
			{
				continue;
			}

            if(this._playerSlots[j].IsInSlotState(WidgetPlayerSlot.SlotState.AddPlayer))
            {
                continue;
            }

            if (!this._playerSlots[j].IsFinishedSelecting())
			{
				return false;
			}
			humanPlayerCount++;
		}
		bool hasAtLeastOneHuman = false;
		List<PlayerInfo> playerInfos = PlayerManager.GetPlayerInfos();
		for (int i = 0; i < playerInfos.Count; i++)
		{
			if (playerInfos[i].IsHuman())
			{
				hasAtLeastOneHuman = true;
				break;
			}
		}

		if(GameManager.GSM.GetStackedState<GameStateOverworld>() != null || GameManager.GSM.GetActiveState().IsRootGameStateType(GameStateType.Overworld))
		{
			return hasAtLeastOneHuman;
		}

		return (hasAtLeastOneHuman && humanPlayerCount > 1);
	}

	/// <summary>
	/// The tip animation starts only when readiness changes, and a running one is stopped first so
	/// the new one starts from the current height.
	/// </summary>
	public void CheckIfReadyToStart()
	{
		bool readyToStart = this.ReadyToStart();
		if (readyToStart && !this._wasReadyToStart)
		{
			if (this._showStartTipRoutine != null)
			{
				StopCoroutine(this._showStartTipRoutine);
			}
			this._showStartTipRoutine = StartCoroutine(this.ShowStartTipRoutine(true));
			this._wasReadyToStart = true;
		}
		else if (!readyToStart && this._wasReadyToStart)
		{
			if (this._showStartTipRoutine != null)
			{
				StopCoroutine(this._showStartTipRoutine);
			}
			this._showStartTipRoutine = StartCoroutine(this.ShowStartTipRoutine(false));
			this._wasReadyToStart = false;
		}
	}

	private IEnumerator ShowStartTipRoutine(bool show)
	{
		Vector2 startSizeDelta = this._tipsRect.sizeDelta;
		// Only the height changes; the width stays at its current value.
		Vector2 endSizeDelta = show ? this._tipsRect.sizeDelta.SetY(this._maxTipsHeight) : this._tipsRect.sizeDelta.SetY(this._initTipsHeight);
		if (show)
		{
			this._startTipRect.gameObject.SetActive(true);
		}
		float showTimer = 0f;
		// On the last frame the fraction can pass 1, but Vector2.Lerp clamps it, so the rect ends
		// exactly at the target height.
		while (showTimer < this._showStartTipTime)
		{
			showTimer += Time.deltaTime;
			this._tipsRect.sizeDelta = Vector2.Lerp(startSizeDelta, endSizeDelta, showTimer / this._showStartTipTime);
			yield return null;
		}
		// The tip is shown before growing and hidden only after shrinking, so it stays visible
		// during both animations.
		if (!show)
		{
			this._startTipRect.gameObject.SetActive(false);
		}
		else
		{
			GameSounds.PostEvent2D(GameSound.SFX_UI_Confirm);
		}
		this._showStartTipRoutine = null;
		yield break;
	}

	private void OnDeviceAttached(InputDevice inputDevice)
	{
		UIManager.RefreshPlatformIcons(this, null);
	}

	private void OnDeviceDetached(InputDevice inputDevice)
	{
		// The loop runs backwards because RemoveSlot removes the entry from _playerSlots.
		for (int i = _playerSlots.Count - 1; i >= 0; i--)
		{
			// PlayerManager's own handler has already taken the device from its player, so the slot
			// is found by the device it last used; the device is handed back for RemoveSlot to deregister.
			if (this._playerSlots[i].GetPlayerInfo() && !this._playerSlots[i].GetPlayerInfo().HasInputDevice() && this._playerSlots[i].GetPlayerInfo().GetPrevInputGUI() == inputDevice.GUID)
			{
				this._playerSlots[i].GetPlayerInfo().inputDevice = inputDevice;
				this.RemoveSlot(this._playerSlots[i]);
			}
		}
	}

	private void OnDisable()
	{
		InputManager.OnDeviceAttached -= OnDeviceAttached;
		InputManager.OnDeviceDetached -= OnDeviceDetached;

		for (int i = 0; i < _characterOptions.Count; i++)
		{
			Destroy(_characterOptions[i].gameObject);
		}
		this._characterOptions.Clear();

		// The start guard is cleared so that the start check in Update can run again after a later
		// enable.
		_startPlayRoutine = null;
		this.ClearSlots();
	}
}
