/*
 * Base panel that tracks the cursors and tokens registered with it and keeps idle tokens spread
 * apart inside the panel's own rect. Cursors and tokens add and remove themselves through the
 * Register and Deregister methods, and each frame Update pushes apart any pair of tokens that are
 * too close and not held by a cursor. A push is applied only if the moved token would still be
 * inside the panel's world bounds, which GetRectTransformBounds computes from the rect's corners
 * into a corner buffer the panel reuses.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class PanelCursorTokenBase : PanelBase
{
    [SerializeField]
    protected WidgetCursor _cursorTemplate;

    [SerializeField]
    protected WidgetToken _tokenTemplate;

    [SerializeField]
    private Transform _cursorRoot;

    [SerializeField]
    private Transform _tokenRoot;


    /// <summary>
    /// Tokens whose anchored positions are closer than this distance get pushed apart.
    /// </summary>
    [SerializeField]
	private float _minTokenDist = 0.5f;

	[SerializeField]
	private float _tokenOverlapPushForce = 0.1f;

	protected List<WidgetCursor> _activeCursors = new List<WidgetCursor>();

	protected List<WidgetToken>  _activeTokens  = new List<WidgetToken>();

	/// <summary>
	/// Reused buffer for GetWorldCorners, so finding the bounds does not allocate on each call.
	/// </summary>
	private Vector3[]            _tempWorldRectCorners = new Vector3[4];


    public WidgetCursor GetCursorTemplate()      { return _cursorTemplate; }

    public WidgetToken GetTokenTemplate()        { return _tokenTemplate; }

    public Transform GetCursorRoot()             { return _cursorRoot; }

    public Transform GetTokenRoot()              { return _tokenRoot; }



    /// <summary>
    /// Returns the live list itself, so a caller that changes it changes the panel's set of
    /// cursors.
    /// </summary>
    public List<WidgetCursor> GetActiveCursors() { return _activeCursors; }

    /// <summary>
    /// Returns the first active cursor whose linked player compares equal with ==, or null when the
    /// player is null or no cursor matches.
    /// </summary>
    public WidgetCursor GetLinkedCursor(PlayerInfo playerInfo)
    {
        if(playerInfo == null)
        {
            return null;
        }

        for(int i = 0; i < _activeCursors.Count; i++)
        {
            if(_activeCursors[i].GetLinkedPlayer() == playerInfo)
            {
                return _activeCursors[i];
            }
        }
        return null;
    }

    public List<WidgetToken> GetActiveTokens()   { return _activeTokens; }



	/// <summary>
	/// Deactivates both template objects; this fails if either serialized reference is unassigned.
	/// </summary>
	protected virtual void Awake()
	{
        _tokenTemplate.gameObject.SetActive(false);
        _cursorTemplate.gameObject.SetActive(false);
	}

    /// <summary>
    /// Adding the same cursor again does nothing, so the list holds each cursor at most once.
    /// </summary>
    public void RegisterCursor(WidgetCursor cursor)
    {
        if(!_activeCursors.Contains(cursor))
        {
            _activeCursors.Add(cursor);
        }
    }

    /// <summary>
    /// Removing a cursor that is not registered does nothing.
    /// </summary>
    public void DeregisterCursor(WidgetCursor cursor)
    {
        _activeCursors.Remove(cursor);
    }

    public void RegisterToken(WidgetToken token)
    {
        if(!_activeTokens.Contains(token))
        {
            _activeTokens.Add(token);
        }
    }

    public void DeregisterToken(WidgetToken token)
    {
        _activeTokens.Remove(token);
    }

	/// <summary>
	/// Checks every ordered pair, so each pair of tokens is visited twice, once from each side, and
	/// each visit moves both tokens by half of pushAmt. Tokens held by a cursor are never pushed
	/// and never push.
	/// </summary>
	protected virtual void Update()
    {
        for(int t1 = 0; t1 < _activeTokens.Count; t1++)
        {
            for(int t2 = 0; t2 < _activeTokens.Count; t2++)
            {
                WidgetToken t_t1 = _activeTokens[t1];
                WidgetToken t_t2 = _activeTokens[t2];

                if(t_t1 != t_t2 && !t_t1.GetGrabbingCursor() && !t_t2.GetGrabbingCursor())
                {
                    Vec2Range tempBounds = new Vec2Range();
                    // The distance comes from anchored positions, but the push below is applied to
                    // world positions.
                    Vector3 toT2 = (t_t2.rectTransform.anchoredPosition - t_t1.rectTransform.anchoredPosition);
                    float dist = toT2.magnitude;

                    if(Mathf.Abs(dist) < _minTokenDist)
                    {
                        // The push scales with the unnormalized offset, the overlap, the force and
                        // the frame time: for offset length 0.3, minimum 0.5, force 0.1 and 0.02
                        // s, the size is 0.3 × 0.2 × 0.1 × 0.02 × 0.5 = 0.00006.
                        Vector3 pushAmt = toT2 * (_minTokenDist - dist) * _tokenOverlapPushForce * Time.deltaTime * 0.5f;

                        if(WillTokenStayInBounds(ref tempBounds, t_t1, -pushAmt))
                        {
                            t_t1.transform.position -= pushAmt;
                        }

                        if(WillTokenStayInBounds(ref tempBounds, t_t2, pushAmt))
                        {
                            t_t2.transform.position += pushAmt;
                        }
                    }
                }
            }
        }
	}

    /// <summary>
    /// Recomputes the panel's full world bounds (no edge inset) into tempBounds and tests the
    /// token's world position plus offset against them with Vec2Range.Contains.
    /// </summary>
    protected virtual bool WillTokenStayInBounds(ref Vec2Range tempBounds, WidgetToken token, Vector3 offset)
    {
        GetRectTransformBounds(ref tempBounds, rectTransform, 0.0f);

        return tempBounds.Contains((Vector2)(token.transform.position + offset));
    }

	/// <summary>
	/// Caches the player infos first so they are stored before the list is cleared.
	/// </summary>
	public virtual void BackOut()
	{
        PlayerManager.CachePlayerInfos();
        PlayerManager.ClearPlayerInfos();
	}

    /// <summary>
    /// Builds an axis-aligned world box around the rect's four corners, then pulls each side inward
    /// by edgePercent of half the box size. Example: x spans 0 to 100, so half is 50; with
    /// edgePercent 0.2 the range becomes 10 to 90.
    /// </summary>
    public void GetRectTransformBounds(ref Vec2Range range, RectTransform rectTransform, float edgePercent)
    {
        rectTransform.GetWorldCorners(_tempWorldRectCorners);

        // Starting at +infinity and -infinity lets the first corner set both min and max.
        range.min = Vector2.one * Mathf.Infinity;
        range.max = Vector2.one * -Mathf.Infinity;

        for(int i = 0; i < _tempWorldRectCorners.Length; i++)
        {
            Vector3 corner = _tempWorldRectCorners[i];

            range.min.x = Mathf.Min(range.min.x, corner.x);
            range.min.y = Mathf.Min(range.min.y, corner.y);
            range.max.x = Mathf.Max(range.max.x, corner.x);
            range.max.y = Mathf.Max(range.max.y, corner.y);
        }

        Vector2 delta = (range.max - range.min) / 2;

        range.min += delta * edgePercent;
        range.max -= delta * edgePercent;
    }
}
