/*
 * Lets each player drag a token between coloured pie slices, one per team, arranged around a
 * central neutral area, and then starts the match or backs out from that screen. OnEnable first
 * rebuilds the slices and labels, then builds one token per player plus a cursor for each human
 * player. Each token starts inside its team's slice or at a free random spot in the neutral rect.
 * Each token's grab-change callback runs CheckReadyToStart, which rebuilds the set of occupied
 * teams and shows or hides the start tip. Update watches the active device's command button: a
 * neutral token makes the neutral area flare, otherwise two or more teams start play. While
 * _transitionRoutine is set, no further start or back-out begins.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using XInputDotNetPure;
using System;
using System.Linq;
using TMPro;
using DG.Tweening;
using InControl;

public class PanelTeamSelect : PanelCursorTokenBase
{
	//==============================
	// Private
	//==============================
	[SerializeField] private Image _sliceTemplate;
	/// <summary>
	/// Filled in step with _activeSliceTexts, one entry per team at the same index; SetupTeamSlices
	/// destroys both by one index, so the two lists must stay the same length.
	/// </summary>
	private List<Image> _activeSlices = new List<Image>();
	[SerializeField] private Color _patternColorOffset = new Color(0.15f, 0.15f, 0.15f, 0);
	/// <summary>
	/// Indexed by slice index in SetupTeamSlices, so it needs at least as many entries as there are
	/// teams.
	/// </summary>
	private Texture2D[] _randomOrderedPatterns;

	[SerializeField] private TextMeshProUGUI _sliceTextTemplate;
	private List<TextMeshProUGUI> _activeSliceTexts = new List<TextMeshProUGUI>();
	private Color _shadowOffset = new Color(0.3f, 0.3f, 0.3f, 0);

	[SerializeField] private TextMeshProUGUI _modeText;
	[SerializeField] private RectTransform _neutralRect;
	[SerializeField] private Vector2 _neutralFlareTextScale = new Vector2(1.2f, 0.9f);
	[SerializeField] private float _neutralFlareOutlineSize = 20;
	[SerializeField] private float _neutralFlareTime = 0.1f;
	[SerializeField] private AnimationCurve _neutralFlareCurve = new AnimationCurve();
	private TMPro.TextMeshProUGUI _neutralText;
	private Outline _neutralOutline;
	private Coroutine _neutralFlareRoutine = null;

	/// <summary>
	/// Scratch bounds shared by SetupPlayerCursors and GetTeamIDAtPosition; each fills it through
	/// GetRectTransformBounds before reading it.
	/// </summary>
	private Vec2Range _neutralBounds = new Vec2Range();
	[SerializeField][Range(0.0f, 0.3f)] private float _neutralBoundsEdgeWidth = 0.1f;
	/// <summary>
	/// Minimum spacing between newly placed neutral tokens, reset in Awake to 55% of the token
	/// width; a 100-unit-wide token gives 55.
	/// </summary>
	private float _maxOverlapDistance = 100;

	private Transform _sliceRoot;
	private Transform _sliceTextRoot;

	/// <summary>
	/// Teams holding at least one settled token, rebuilt by CheckReadyToStart; Update reads its
	/// count to require at least two teams.
	/// </summary>
	private HashSet<TeamID> _tokenTeams = new HashSet<TeamID>();

	[SerializeField] private Animator _startTipAnim;
	private bool _startTipOpen = false;

	private Coroutine _transitionRoutine = null;

	protected override void Awake()
	{
		base.Awake();
		_sliceRoot = transform.Find("SliceRoot");
		_sliceTextRoot = transform.Find("SliceTextRoot");

		_sliceTemplate.gameObject.SetActive(false);
		_sliceTextTemplate.gameObject.SetActive(false);

		_maxOverlapDistance = _tokenTemplate.GetComponent<RectTransform>().rect.width * 0.55f;

		_neutralText = _neutralRect.GetComponentInChildren<TextMeshProUGUI>();
		_neutralOutline = _neutralRect.GetComponent<Outline>();
		// The outline starts with no offset so the flare grows from nothing.
		_neutralOutline.effectDistance = Vector2.zero;

		_randomOrderedPatterns = Tweakables.UI.patternTextures;
		_randomOrderedPatterns.Shuffle();

		_transitionRoutine = null;
	}

	private void OnEnable()
	{
		SetupTeamSlices();
		SetupPlayerCursors();
		UIManager.RefreshPlatformIcons(this, null);
	}

	protected override void Update()
	{
		base.Update();
		// Ignores input while a start or back-out transition is running.
		if(_transitionRoutine == null)
		{
			// Check to see if we have pressed the start button with the active device.
			InputDevice activeDevice = InputManager.ActiveDevice;
			List<PlayerInfo> players = PlayerManager.GetPlayerInfos();
			for(int i = 0; i < players.Count; i++)
			{
				// Only a player whose device is the active one can start; the break stops the scan
				// after that first matching player.
				if(players[i].HasInputDevice() && players[i].inputDevice == activeDevice)
				{
					if(activeDevice.CommandWasPressed)
					{
						bool allPlayersInTeam = true;
						for(int t = 0; t < _activeTokens.Count; t++)
						{
							PlayerInfo token = _activeTokens[t].GetLinkedPlayer();
							// One neutral token blocks the start: any running flare is stopped
							// before a new one begins, so two routines never drive the outline
							// together.
							if(token.teamID == TeamID.None)
							{
								allPlayersInTeam = false;
								if(_neutralFlareRoutine != null)
								{
									StopCoroutine(_neutralFlareRoutine);
								}
								_neutralFlareRoutine = StartCoroutine(NeutralFlareRoutine());
								return;
							}
						}

						// If everyone is in a team, start the game!
						if(allPlayersInTeam)
						{
							// The team count comes from the last CheckReadyToStart call, so it
							// reflects grab state as of the latest grab change.
							if(_tokenTeams.Count > 1)
							{
								_transitionRoutine = StartCoroutine(StartPlayRoutine());
							}
						}
					}
					break;
				}
			}
		}
	}

	IEnumerator StartPlayRoutine()
	{
		// Show the loading panel
		PanelLoadSave loadPanel = UIManager.GetPanel<PanelLoadSave>();
		yield return loadPanel.Open(PanelLoadSave.OpenMode.Load);

		// Start the game
		GameManager.GSM.PopGameState();

		// Clearing the handle lets Update and BackOut accept input again.
		_transitionRoutine = null;
	}

	public void SetModeText(string text)
	{
		_modeText.text = text;
	}

	protected override bool WillTokenStayInBounds(ref Vec2Range tempBounds, WidgetToken token, Vector3 offset)
	{
		// Uses the whole panel rect with no edge inset.
		GetRectTransformBounds(ref tempBounds, rectTransform, 0.0f);
		bool newPosInBounds = tempBounds.Contains(token.transform.position + offset);
		if(newPosInBounds)
		{
			// If the old pos and the new pos are in the same quadrant, we're good.
			TeamID oldQuadrant = GetTeamIDAtPosition(token.transform.position);
			TeamID newQuadrant = GetTeamIDAtPosition(token.transform.position + offset);
			// A move is allowed only if it keeps the token in the same region, so this check never
			// lets a token cross a slice border or enter or leave the neutral rect.
			return oldQuadrant == newQuadrant;
		}
		return newPosInBounds;
	}

	public override void BackOut()
	{
		if(_transitionRoutine == null)
		{
			base.BackOut();
			// Back.
			_transitionRoutine = StartCoroutine(BackOutRoutine());
		}
	}

	IEnumerator BackOutRoutine()
	{
		// Show the loading panel
		PanelLoadSave loadPanel = UIManager.GetPanel<PanelLoadSave>();
		yield return loadPanel.Open(PanelLoadSave.OpenMode.Load);

		// Return to the arena mode select
		GameStateArenaMode arenaMode = GameManager.GSM.GetStackedState<GameStateArenaMode>();
		GameStatePlayModeParams arenaSelectParams = new GameStatePlayModeParams
		{
			level = arenaMode.GetLevelToLoad(),
			rootGameStateType = arenaMode.GetRootGameStateType(),
			skipPlayerSelect = true
		};
		// The level and root state type are read from the stacked arena-mode state before two
		// states are popped; the select state is then pushed with player select skipped.
		GameManager.GSM.PopGameState(2, true);
		GameManager.GSM.PushGameState<GameStateArenaModeSelect>(arenaSelectParams);
		_transitionRoutine = null;
	}

	private void CheckReadyToStart()
	{
		int prevNumTeams = _tokenTeams.Count;
		_tokenTeams.Clear();

		bool allLoopedPlayersInTeams = true;
		for(int l = 0; l < _activeTokens.Count; l++)
		{
			PlayerInfo linkedPlayer = _activeTokens[l].GetLinkedPlayer();
			// A token still held by a cursor counts as not in a team, so the tip hides while any
			// token is being dragged.
			if(linkedPlayer.teamID != TeamID.None && !_activeTokens[l].GetGrabbingCursor())
			{
				_tokenTeams.Add(linkedPlayer.teamID);
			}
			else
			{
				allLoopedPlayersInTeams = false;
			}
		}

		bool hasMoreThanOneTeam = _tokenTeams.Count > 1;

		// _startTipOpen makes Show and Hide play only when readiness changes, not on every
		// callback.
		if(allLoopedPlayersInTeams && hasMoreThanOneTeam && !_startTipOpen)
		{
			_startTipOpen = true;
			_startTipAnim.Play("Show");
		}
		if((!allLoopedPlayersInTeams || !hasMoreThanOneTeam))
		{
			if(_startTipOpen)
			{
				_startTipOpen = false;
				_startTipAnim.Play("Hide");
			}
		}
	}

	public void SetupTeamSlices()
	{
		// One index walks both lists, which holds because they are filled together.
		for(int i = 0; i < _activeSlices.Count; i++)
		{
			Destroy(_activeSlices[i].gameObject);
			Destroy(_activeSliceTexts[i].gameObject);
		}
		_activeSlices.Clear();
		_activeSliceTexts.Clear();

		List<Team> teams = GameManager.GetTeamList();
		for(int i = 0; i < teams.Count; i++)
		{
			Color color = Tweakables.Common.GetTeamColor(teams[i].teamID);

			// Slice
			Image newSlice = Instantiate(_sliceTemplate, _sliceRoot);
			newSlice.gameObject.SetActive(true);
			newSlice.transform.ResetLocals(WadeUtils.ResetType.RECT);
			newSlice.color = color;

			// Slice i fills 1 - i/n of the circle and is created later than slice i-1, so it draws
			// over it and leaves each team a visible band of 1/n; with 4 teams the fills are 1,
			// 0.75, 0.5 and 0.25.
			float iRatio = i * 1.0f / teams.Count;
			newSlice.fillAmount = 1.0f - iRatio;

			// With more than two teams the label direction is shifted back a quarter turn and
			// forward half a slice. For 4 teams and i = 1 that gives 0.25 - 0.25 + 0.125 = 0.125
			// turn, or 45 degrees.
			float rotCoord = teams.Count <= 2 ? iRatio : iRatio - 0.25f + 1.0f / teams.Count * 0.5f;

			Vector2 dirVec = new Vector2(Mathf.Cos(rotCoord * WadeUtils.TAU), Mathf.Sin(rotCoord * WadeUtils.TAU));
			// Dividing by 2.5 places labels on an ellipse matching the panel; a 1000x500 panel
			// puts them up to 400 units across and 200 up.
			dirVec.x *= rectTransform.rect.width / 2.5f;
			dirVec.y *= rectTransform.rect.height / 2.5f;

			RawImageScroller sliceScroller = newSlice.GetComponentInChildren<RawImageScroller>();
			sliceScroller.GetRawImage().texture = _randomOrderedPatterns[i];
			sliceScroller.GetRawImage().color = color - _patternColorOffset;
			// The pattern scrolls outward along the label direction; only direction matters, so
			// the vector is normalized.
			sliceScroller.SetScrollDirection(dirVec.normalized);
			_activeSlices.Add(newSlice);

			// Slice text.
			TextMeshProUGUI newSliceText = Instantiate(_sliceTextTemplate, _sliceTextRoot);
			newSliceText.gameObject.SetActive(true);
			newSliceText.transform.ResetLocals(WadeUtils.ResetType.RECT);
			newSliceText.text = LocUtils.Translate(teams[i].teamID.ToString(), true, 0, true, false, null, null);
			newSliceText.outlineColor = color - _shadowOffset;
			newSliceText.rectTransform.anchoredPosition = dirVec;
			_activeSliceTexts.Add(newSliceText);
		}
	}

	public void SetupPlayerCursors()
	{
		for(int i = 0; i < _activeTokens.Count; i++)
		{
			(_activeTokens[i] as WidgetTeamSelectToken).GrabChangeCallback -= CheckReadyToStart;
			Destroy(_activeTokens[i].gameObject);
		}
		for(int i = 0; i < _activeCursors.Count; i++)
		{
			Destroy(_activeCursors[i].gameObject);
		}
		_activeTokens.Clear();
		_activeCursors.Clear();

		List<PlayerInfo> players = PlayerManager.GetPlayerInfos();
		for(int i = 0; i < players.Count; i++)
		{
			// Token position.
			Vector3 startPos = Vector3.zero;
			bool useAnchoredPos = true;
			TeamID assignedTeamID = players[i].teamID;
			if(assignedTeamID == TeamID.None)
			{
				int tryCount = 0;
				// Neutral players get a random point inside the neutral rect, inset by
				// _neutralBoundsEdgeWidth.
				GetRectTransformBounds(ref _neutralBounds, _neutralRect, _neutralBoundsEdgeWidth);
				startPos = _neutralBounds.Random;
				while(true)
				{
					// Check that our new position is not too close to any other tokens.
					bool goodToGo = true;
					for(int tok = 0; tok < _activeTokens.Count; tok++)
					{
						// The token list was cleared above, so only tokens placed earlier in this
						// loop constrain the new position.
						if(Vector2.Distance(startPos, _activeTokens[tok].rectTransform.position) < _maxOverlapDistance)
						{
							goodToGo = false;
						}
					}
					// Once tryCount passes 100 the last random position is kept even if it
					// overlaps, so the loop always ends.
					if(goodToGo || tryCount > 100)
					{
						break;
					}
					tryCount++;
					startPos = _neutralBounds.Random;
				}
			}
			else
			{
				List<Team> teams = GameManager.GetTeamList();
				for(int t = 0; t < teams.Count; t++)
				{
					if(assignedTeamID != teams[t].teamID)
					{
						continue;
					}
					float iRatio = t * 1.0f / teams.Count;
					float rotStart = iRatio - 0.25f;
					float rotEnd = rotStart + 1.0f / teams.Count;
					// The lerp factor lies between 0.25 and 0.75, picking an angle in the middle
					// half of the slice. For 2 teams and t = 0, rotStart is -0.25 and rotEnd 0.25,
					// giving -0.125 to 0.125 turn.
					float rotCoord = Mathf.Lerp(rotStart, rotEnd, UnityEngine.Random.value / 2.0f + 0.25f);
					startPos = new Vector2(Mathf.Cos(rotCoord * WadeUtils.TAU), Mathf.Sin(rotCoord * WadeUtils.TAU));
					startPos.x *= rectTransform.rect.width * 0.5f;
					startPos.y *= rectTransform.rect.height * 0.5f;
					float minDist = rectTransform.rect.width / 5.0f;
					float maxDist = rectTransform.rect.height * 0.5f;
					float randDist = Mathf.Lerp(minDist, maxDist, UnityEngine.Random.value);
					// Normalizing keeps only the direction of the elliptical point; the radius is
					// random between a fifth of the panel width and half its height.
					startPos = startPos.normalized * randDist;
					// Team tokens are placed as anchored offsets, while neutral tokens use the
					// world position that comes from the bounds.
					useAnchoredPos = false;
					break;
				}
			}

			// Make a new token.
			WidgetTeamSelectToken newToken = Instantiate(_tokenTemplate, GetTokenRoot()) as WidgetTeamSelectToken;
			newToken.gameObject.SetActive(true);
			newToken.transform.ResetLocals(WadeUtils.ResetType.RECT);
			if(useAnchoredPos == true) newToken.transform.position = startPos;
			else newToken.rectTransform.anchoredPosition = startPos;
			newToken.SetPlayer(players[i]);
			newToken.GrabChangeCallback += CheckReadyToStart;
			newToken.OnDropped();

			// Make an accompanying cursor, but only if that player's a human.
			if(players[i].IsHuman())
			{
				WidgetTeamSelectCursor newCursor = Instantiate(_cursorTemplate, GetCursorRoot()) as WidgetTeamSelectCursor;
				newCursor.gameObject.SetActive(true);
				newCursor.transform.ResetLocals(WadeUtils.ResetType.RECT);
				if(useAnchoredPos == true) newCursor.transform.position = startPos;
				else newCursor.rectTransform.anchoredPosition = startPos;
				newCursor.SetPlayer(players[i]);
				newCursor.SetTeamColor(players[i].teamID);
				// Neutral human players start out holding their own token.
				if(players[i].teamID == TeamID.None)
				{
					// Automatically grab the token if the player is on the neutral team.
					newCursor.ForceGrabToken(newToken);
				}
			}
		}
	}

	public TeamID GetTeamIDAtPosition(Vector2 inPosition)
	{
		// Unlike placement, region tests use the neutral rect with no inset.
		GetRectTransformBounds(ref _neutralBounds, _neutralRect, 0.0f);
		if(_neutralBounds.Contains(inPosition))
		{
			return TeamID.None;
		}
		inPosition -= (Vector2)_neutralRect.transform.position;
		inPosition.Normalize();

		// Positions are taken relative to the neutral centre, with x scaled by height over width
		// to undo the panel's elliptical stretch.
		inPosition.x *= rectTransform.rect.height / rectTransform.rect.width;
		float angle = Mathf.Atan2(inPosition.y, inPosition.x) * Mathf.Rad2Deg;
		// Adding 90 makes angle 0 point straight down, increasing anticlockwise. With 4 slices, a
		// point to the right gives 0 + 90 = 90 degrees, which is index 1.
		angle += 90;
		angle = Mathf.Repeat(angle, 360);
		float divAngle = 360.0f / _activeSlices.Count;
		int teamIndex = Mathf.FloorToInt(angle / divAngle);
		// The slice index is cast straight to TeamID, so slice order must match the TeamID values.
		return (TeamID)teamIndex;
	}

	private IEnumerator NeutralFlareRoutine()
	{
		// Three pulses of _neutralFlareTime each, where the curve drives both the outline offset
		// along (1, -1) and the text scale; where they end depends on the curve's last value.
		Vector2 flareVec = new Vector2(1, -1) * _neutralFlareOutlineSize;
		int numFlashes = 3;
		for(int j = 0; j < numFlashes; j++)
		{
			float flareTimer = 0;
			while(flareTimer < _neutralFlareTime)
			{
				flareTimer += Time.deltaTime;
				float alpha = _neutralFlareCurve.Evaluate(flareTimer / _neutralFlareTime);
				_neutralOutline.effectDistance = Vector2.Lerp(Vector2.zero, flareVec, alpha);
				_neutralText.transform.localScale = Vector2.Lerp(Vector2.one, _neutralFlareTextScale, alpha);
				yield return null;
			}
		}
		// Clearing the handle lets Update tell that no flare is running.
		_neutralFlareRoutine = null;
	}

	private void OnDisable()
	{
		for(int i = 0; i < _activeCursors.Count; i++)
		{
			// Skips entries whose objects Unity has already destroyed.
			if(_activeCursors[i])
			{
				Destroy(_activeCursors[i].gameObject);
			}
		}
		for(int i = 0; i < _activeTokens.Count; i++)
		{
			if(_activeTokens[i])
			{
				(_activeTokens[i] as WidgetTeamSelectToken).GrabChangeCallback -= CheckReadyToStart;
				Destroy(_activeTokens[i].gameObject);
			}
		}
		_activeCursors.Clear();
		_activeTokens.Clear();
	}
}
