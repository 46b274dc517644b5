/*
 * A character-select tile that shows either one character's skin sprite or a random choice, and
 * caps how many tokens may sit on it. SetCharacter sets the cap to the number of unlocked skins
 * for that character, and SetRandom removes the cap. CanPlace counts the panel's active tokens on
 * this tile against the cap. TryFlashWarning plays a throbbing outline-and-text warning, with at
 * most one running at a time. The owner panel is looked up on first use and then cached.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WidgetCharacterOption : EvreNix
{
	PanelPlayerSelect _playerSelectPanel;

	[SerializeField]
	protected Image _playerImage = null;
	[SerializeField]
	Image _backgroundImage = null;
	[SerializeField]
	RawImage _patternImage = null;
	[SerializeField]
	Image _gradientImage = null;
	RawImageScroller _patternScroller;
	[SerializeField]
	protected TextMeshProUGUI _text = null;
	[SerializeField]
	protected TextMeshProUGUI _randomText = null;

	/// <summary>
	/// Null marks the random state, which is what IsRandom tests. SetCharacter assigns it only when
	/// it finds an unlocked skin.
	/// </summary>
	protected CharacterType? _character;

	[SerializeField]
	Color _randomColor = Color.gray;
	/// <summary>
	/// Subtracted from the background colour to darken the pattern and gradient. Its alpha is 0, so
	/// their transparency is kept.
	/// </summary>
	Color _darkenColorOffset = new Color(0.1f, 0.1f, 0.1f, 0f);

	Outline _warningOutline;
	[SerializeField]
	TextMeshProUGUI _warningText = null;
	Coroutine _warningRoutine;
	Vector2 _outlineMaxSize = new Vector2(6f, -6f);
	[SerializeField]
	float _warningTextMaxRelScale = 1.05f;
	[SerializeField]
	AnimationCurve _warningThrobCurve = new AnimationCurve();
	[SerializeField]
	float _warningTime = 0.3f;

	/// <summary>
	/// Token cap for this tile. It stays 0, so CanPlace returns false, until SetCharacter finds an
	/// unlocked skin or SetRandom runs.
	/// </summary>
	int _maxTokenCount;



	PanelPlayerSelect GetOwnerPanel()
	{
		if (!_playerSelectPanel)
		{
			_playerSelectPanel = UIManager.GetPanel<PanelPlayerSelect>();
		}

		return _playerSelectPanel;
	}

	public CharacterType? GetCharacter()
	{
		return _character;
	}

	void Awake()
	{
		_patternScroller = _patternImage.GetComponent<RawImageScroller>(true);
		_patternImage.texture = WadeUtils.Random(Tweakables.UI.patternTextures);
		_warningOutline = GetComponentInChildren<Outline>(true);
		if (_warningOutline)
		{
			_warningOutline.effectDistance = Vector2.zero;
		}
		if (_warningText)
		{
			_warningText.gameObject.SetActive(false);
		}
	}

	void Start()
	{
		// Maps the viewport position from 0..1 to -1..1 around the screen centre. A tile at (0.75,
		// 0.5) gives (0.5, 0), so the pattern scrolls left, toward the centre.
		Vector2 scrollDir = Camera.main.WorldToViewportPoint(transform.position);
		scrollDir -= Vector2.one * 0.5f;
		scrollDir *= 2f;
		_patternScroller.SetScrollDirection(-scrollDir.normalized);
	}

	protected void SetColor(Color color)
	{
		_backgroundImage.color = color;
		_patternImage.color = color - _darkenColorOffset;
		_gradientImage.color = _patternImage.color;
	}

	public void SetName(string name)
	{
		_text.text = name;
	}

	public void SetCharacter(CharacterType character)
	{
		// Walks every skin. The first unlocked skin for this character sets the sprite, and every
		// unlocked one adds 1 to the cap. If none is unlocked, the cap stays 0 and _character
		// keeps its old value.
		_maxTokenCount = 0;
		bool setInitialSkin = false;
		List<SkinType> unlockedSkinTypes = PlatformServices.GetGameSave().GetUnlockedSkinTypes();
		List<SkinData> skinData = PlayerManager.GetSkinData();
		for (int i = 0; i < skinData.Count; i++)
		{
			bool isSkinUnlocked = unlockedSkinTypes.Contains(skinData[i].GetSkinType());
			if (isSkinUnlocked && skinData[i].GetCharacter() == character)
			{
				if (!setInitialSkin)
				{
					_character = character;
					_playerImage.sprite = skinData[i].GetSprite();
					setInitialSkin = true;
				}
				_maxTokenCount++;
			}
		}
		_playerImage.gameObject.SetActive(true);
		_randomText.gameObject.SetActive(false);
		SetColor(GameManager.GetRandomTeamColor());
	}

	public bool CanPlace()
	{
		int tokenCount = 0;
		List<WidgetToken> activeTokens = GetOwnerPanel().GetActiveTokens();
		for (int i = 0; i < activeTokens.Count; i++)
		{
			if ((activeTokens[i] as WidgetPlayerSelectToken).GetOccupiedCharacterOption() == this)
			{
				tokenCount++;
			}
		}
		// With 2 unlocked skins and 2 tokens already on this tile, this returns false.
		return (tokenCount < _maxTokenCount);
	}

	public void TryFlashWarning()
	{
		// Calls made while a warning is running are ignored, so warnings never stack.
		if (_warningRoutine == null)
		{
			_warningRoutine = StartCoroutine(FlashWarningRoutine());
		}
	}

	IEnumerator FlashWarningRoutine()
	{
		_warningText.gameObject.SetActive(true);
		GameSounds.PostEvent2D(GameSound.SFX_UI_Deny);

		float warningTimer = 0f;
		while (warningTimer < _warningTime)
		{
			// The timer advances before the curve is sampled, so the last frame samples at or past
			// the end of the curve.
			warningTimer += Time.deltaTime;
			float curveAlpha = _warningThrobCurve.Evaluate(warningTimer / _warningTime);
			_warningOutline.effectDistance = Vector2.Lerp(Vector2.zero, _outlineMaxSize, curveAlpha);
			_warningText.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * _warningTextMaxRelScale, curveAlpha);

			yield return null;
		}

		_warningText.gameObject.SetActive(false);
		// Clearing the handle lets the next TryFlashWarning start a new warning.
		_warningRoutine = null;
	}

	public bool IsRandom()
	{
		return (_character == null);
	}

	public virtual void SetRandom()
	{
		_character = null;
		_playerImage.gameObject.SetActive(false);
		_randomText.gameObject.SetActive(true);
		// A random tile accepts any number of tokens.
		_maxTokenCount = int.MaxValue;
		SetColor(_randomColor);
	}
}
