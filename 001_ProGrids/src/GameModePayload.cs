/*
 * Adds per-match settings to arena payloads: a big-match flag, a team cap, the game time and the
 * localization term for the mode description. After the base Awake sets up the spawn payload, it
 * clones an optional pool prefab as a child.
 */
using UnityEngine;
using System;

public abstract class GameModePayload : ArenaModePayload
{
    [SerializeField]
    private bool _isBigMatch;
    [SerializeField]
    private GameObject _poolPayload;

    /// <summary>
    /// Range limits only the inspector; values set from code are not clamped.
    /// </summary>
    [SerializeField]
    [Range(1, 8)]
    private int _maxTeamCount = 8;

    [SerializeField]
    private float _gameTime = 90f;

    [SerializeField, I2.Loc.TermsPopup("")]
    protected string _modeDescriptionTerm = string.Empty;

    public bool IsBigMatch()
    {
        return _isBigMatch;
    }
  
    public int maxTeamCount {  get { return _maxTeamCount; } }
    public float gameTime { get { return _gameTime; } }
 
    public string GetModeDescriptionTerm()
    {
        return _modeDescriptionTerm;
    }  
    
    protected override void Awake()
    {
        base.Awake();

        if (_poolPayload != null)
        {
            Instantiate(_poolPayload, transform);
        }
    }
}
