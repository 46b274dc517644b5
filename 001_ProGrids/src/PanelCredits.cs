/*
 * Runs the credits screen. On enable it picks a random pattern texture, puts the credits root back
 * at its first recorded Y, and starts a coroutine that scrolls the root upward over the song
 * clip's length and then returns to the menu. One frame in, a second coroutine splits the listed
 * text fields into per-character and then per-word physics clones; a clone leaves the scrolling
 * root when its DynamicOnHit fires. Human players switch fast scrolling with the bumpers, which
 * also seeks the music. OnDisable recycles all clones, clears player infos and stops the
 * coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TwitchChatter;
using TMPro;
using UnityEngine.UI;

public class PanelCredits : PanelBase
{
	[SerializeField]
	private RectTransform _creditPanesRoot;
    [SerializeField]
    private Collider[] _ignoreNeckColliders;
    [SerializeField]
	private SpawnPoint[] _spawnPoints;
	[SerializeField]
	private TextMeshProUGUI[] _perCharPhysicsTexts;
	[SerializeField]
	private TextMeshProUGUI[] _perWordPhysicsTexts;
    [SerializeField]
    private float _fastScrollMod = 2f;
	[SerializeField]
	private RawImage _patternImage;

    private bool _fastMode = false;
    [SerializeField]
    private AudioClip _songClip;

    /// <summary>
    /// Nullable so the root's starting Y is captured only on the first enable; later enables
    /// restore it instead of the Y the last scroll left behind.
    /// </summary>
    private float? _defaultAnchoredY = null;

	private List<TextMeshProUGUI> _creditPhysicsTexts = new List<TextMeshProUGUI>();
	
	public Collider[] GetIgnoreNeckColliders()
	{
		return this._ignoreNeckColliders;
	}
    public SpawnPoint[] GetSpawnPoints()
    {
        return this._spawnPoints;
    }
	void OnEnable()
	{
		this._patternImage.texture = WadeUtils.Random(Tweakables.UI.patternTextures);
		this._fastMode = false;
        if (!this._defaultAnchoredY.HasValue)
        {
            this._defaultAnchoredY = this._creditPanesRoot.anchoredPosition.y;
        }
        this._creditPanesRoot.anchoredPosition = this._creditPanesRoot.anchoredPosition.SetY(this._defaultAnchoredY.Value);

        StartCoroutine(this.ScrollCreditsRoutine());
    }
    void Update()
    {
        List<PlayerInfo> players = PlayerManager.GetPlayerInfos();
        for (int i = 0; i < players.Count; i++)
        {
        	PlayerInfo player = players[i];
            // Left bumper is tested first, so pressing both in one frame turns fast mode off; when
            // several players press, the one latest in the list decides.
            if (player.IsHuman())
            {
                if (player.inputDevice.LeftBumper.WasPressed)
                {
                    this._fastMode = false;
                }
                else if (player.inputDevice.RightBumper.WasPressed)
                {
                    this._fastMode = true;
                }
            }
        }
    }
	private IEnumerator ScrollCreditsRoutine()
	{
		// The rect height and textInfo read below come from a frame after the enable, not the
		// enable frame itself.
		yield return null;
		StartCoroutine(this.ConvertPhysicsTextRoutine());

		// Scroll distance is the root's full height minus its starting Y, e.g. height 3000 and
		// start Y -200 gives 3200 units upward.
		float scrollHeight = this._creditPanesRoot.rect.height - this._defaultAnchoredY.Value;
                
		Vector3 startPos = this._creditPanesRoot.position;
		Vector3 endPos = this._creditPanesRoot.position + (Vector3.up * scrollHeight);
		float scrollTime = this._songClip.length;
        
		// Layout groups are turned off so they stop repositioning children while the root moves
		// and clones are added.
		HorizontalOrVerticalLayoutGroup[] layoutGroups = this._creditPanesRoot.GetComponentsInChildren<HorizontalOrVerticalLayoutGroup>(true);
		for (int i = 0; i < layoutGroups.Length; i++)
		{
			layoutGroups[i].enabled = false;
		}
		float timer = 0f;
		while (timer < scrollTime)
		{
			float dT = Time.deltaTime;
			// Fast mode advances time _fastScrollMod times quicker; with the default 2, a 60 s
			// clip scrolls through in 30 s if fast mode is held.
			if (this._fastMode)
			{
                dT *= this._fastScrollMod;
			}
            timer += dT;

            // Seeking the music event to the timer every fast frame keeps the song aligned with
            // the sped-up scroll.
            if (this._fastMode)
            {
                GameSounds.PostMusicEvent(GameSound.Music_Credits, Fabric.EventAction.Seek, timer);
            }

			// Position depends only on timer/scrollTime between fixed ends; a last step past 1 is
			// clamped by Vector3.Lerp.
			this._creditPanesRoot.position = Vector3.Lerp(startPos, endPos, timer/scrollTime);
		    yield return null;
		}
        // Reached only when the scroll finishes.
        GameManager.ReturnToMenu();
	}
	private IEnumerator ConvertPhysicsTextRoutine()
	{
		// Each per-character field is fully converted before the next begins; a fixed 15 s pause
		// comes before the per-word fields.
		for (int i = 0; i < this._perCharPhysicsTexts.Length; i++)
		{
			yield return StartCoroutine(this.ConvertTextPerCharRoutine(this._perCharPhysicsTexts[i]));
		}
		yield return new WaitForSeconds(15f);
		for (int i = 0; i < this._perWordPhysicsTexts.Length; i++)
		{
			yield return StartCoroutine(this.ConvertPerWordRoutine(this._perWordPhysicsTexts[i]));
		}

		// The sources were already faded to alpha 0 by the conversion routines; here their
		// components are turned off.
		for (int i = 0; i < this._perCharPhysicsTexts.Length; i++)
		{
			this._perCharPhysicsTexts[i].enabled = false;
		}
		for (int i = 0; i < this._perWordPhysicsTexts.Length; i++)
		{
			this._perWordPhysicsTexts[i].enabled = false;
		}
	}
    private IEnumerator ConvertTextPerCharRoutine(TextMeshProUGUI tmpGUI)
    {
        // One clone per character, one per frame; newlines, carriage returns and spaces are
        // skipped without spending a frame.
        for (int i = 0; i < tmpGUI.textInfo.characterCount; i++)
        {
            TMP_TextInfo textInfo = tmpGUI.textInfo;

            var characterInfo = textInfo.characterInfo;
            var charInfo = characterInfo[i];

            if (charInfo.character == '\n' || charInfo.character == '\r' || charInfo.character == ' ')
            {
                continue;
            }
            // Starting at +infinity and -infinity makes Min/Max return the glyph's own corners, so
            // charSize is topRight minus bottomLeft.
            Vector3 charMin = Vector3.one * float.PositiveInfinity;
            Vector3 charMax = Vector3.one * -float.PositiveInfinity;

            Vector3 charBottomLeft = charInfo.bottomLeft;
            Vector3 charTopRight = charInfo.topRight;
            Vector3 charCenter = (charBottomLeft + charTopRight) / 2f;

            charMin = Vector3.Min(charMin, charBottomLeft);
            charMax = Vector3.Max(charMax, charTopRight);

            Vector3 charSize = charMax - charMin;

            // Spawned under the source text so the clone shares the local space that textInfo
            // positions are given in.
            TextMeshProUGUI charClone = Tweakables.UI.physicsTextPrefab.Spawn(tmpGUI.transform);
            charClone.gameObject.SetActive(true);
            charClone.name = charInfo.character + "Text";
            charClone.text = charInfo.character.ToString();
            charClone.fontSize = charInfo.pointSize;
            charClone.font = tmpGUI.font;
            charClone.rectTransform.sizeDelta = charSize;

            // X keeps the glyph's center, Y moves to the top of its line, Z goes to 0.
            charClone.transform.localPosition = charCenter.SetY(textInfo.lineInfo[charInfo.lineNumber].lineExtents.max.y).SetZ(0f);


            BoxCollider charCollider = charClone.GetComponent<BoxCollider>();
            charCollider.size = charSize.SetZ(0.25f);
            // Center sits half a height below the origin, so from the line top the box spans
            // downward: a 40-tall glyph gets center y -20, covering 0 to -40.
            charCollider.center = Vector3.zero.SetY(-charSize.y / 2f);

            charClone.GetComponent<DynamicOnHit>().HitCallback += this.OnSetDynamic;

            this._creditPhysicsTexts.Add(charClone);
            yield return null;
        }
        // Alpha 0 hides the source text, leaving only the clones visible.
        tmpGUI.color = tmpGUI.color.SetA(0f);
    }
	private IEnumerator ConvertPerWordRoutine(TextMeshProUGUI tmpGUI)
	{
	    for (int i = 0; i < tmpGUI.textInfo.wordCount; i++)
	    {
	        TMP_TextInfo textInfo = tmpGUI.textInfo;
	        var wordInfos = textInfo.wordInfo;
	        var wordInfo = wordInfos[i];

            // Entries that are a lone newline or carriage return get no clone and cost no frame.
            if (wordInfo.GetWord() == "\n" || wordInfo.GetWord() == "\r")
            {
                continue;
            }

	        Vector3 wordMin = Vector3.one * float.PositiveInfinity;
	        Vector3 wordMax = Vector3.one * -float.PositiveInfinity;
	        // The word box is the union of its characters' boxes, first to last index inclusive.
	        for (int w = wordInfo.firstCharacterIndex; w <= wordInfo.lastCharacterIndex; w++)
	        {
	            TMP_CharacterInfo charInfo = textInfo.characterInfo[w];
	            Vector3 charBottomLeft = charInfo.bottomLeft;
	            wordMin = Vector3.Min(wordMin, charBottomLeft);
	            Vector3 charTopRight = charInfo.topRight;
	            wordMax = Vector3.Max(wordMax, charTopRight);
	        }

            Vector3 wordCenter = (wordMin + wordMax) / 2f;
            Vector3 wordSize = wordMax - wordMin;
	        TextMeshProUGUI wordClone = Tweakables.UI.physicsTextPrefab.Spawn(tmpGUI.transform);
	        wordClone.gameObject.SetActive(true);
	        wordClone.name = wordInfo.GetWord() + "Text";
	        wordClone.text = wordInfo.GetWord();
	        // Word clones take the source's fontSize, while character clones use each glyph's
	        // pointSize.
	        wordClone.fontSize = tmpGUI.fontSize;
            wordClone.font = tmpGUI.font;
	        wordClone.rectTransform.sizeDelta = wordSize;

            // Y comes from the line of the word's first character.
            wordClone.transform.localPosition = wordCenter.SetY(textInfo.lineInfo[textInfo.characterInfo[wordInfo.firstCharacterIndex].lineNumber].lineExtents.max.y).SetZ(0f);

            BoxCollider wordCollider = wordClone.GetComponent<BoxCollider>();
	        wordCollider.size = wordSize.SetZ(0.25f);
	        wordCollider.center = Vector3.zero.SetY(-wordSize.y / 2f);

            wordClone.GetComponent<DynamicOnHit>().HitCallback += this.OnSetDynamic;

	        this._creditPhysicsTexts.Add(wordClone);
	        yield return null;
	    }
		tmpGUI.color = tmpGUI.color.SetA(0f);
    }

    /// <summary>
    /// Unsubscribing first means each clone is handled once; moving it to the root's parent stops
    /// it scrolling with the credits.
    /// </summary>
    private void OnSetDynamic(Hittable hittable, Vector3 hitVec)
    {
        hittable.HitCallback -= this.OnSetDynamic;

        hittable.transform.SetParent(this._creditPanesRoot.parent);
    }

    void OnDisable()
    {
        // Emptying the list lets a later enable start with no stale clones.
        for (int i = 0; i < this._creditPhysicsTexts.Count; i++)
        {
            this._creditPhysicsTexts[i].Recycle();
        }
        this._creditPhysicsTexts.Clear();
		if (Singleton<PlayerManager>.DoesExist())
		{
        	PlayerManager.ClearPlayerInfos();
		}
        this.StopAllCoroutines();
    }
}
