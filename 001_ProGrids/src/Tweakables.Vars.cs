using UnityEngine;

/// <summary>
/// The tuning asset the Managers scene holds (GameManager serves it to ScriptableObjectSingleton).
/// Each group of values is serialized inline here, and the static accessors hand out the groups of
/// the one instance. Every group starts with its declared defaults, so an instance made from code
/// (ScriptableObject.CreateInstance) is complete.
/// </summary>
public partial class Tweakables : ScriptableObjectSingleton<Tweakables>
{
	[SerializeField]
	private CommonVars _common = new CommonVars();
	[SerializeField]
	private PlayerVars _player = new PlayerVars();
	[SerializeField]
	private GameModeVars _gameModes = new GameModeVars();
	[SerializeField]
	private GameUIVars _ui = new GameUIVars();
	[SerializeField]
	private VFXVars _vfx = new VFXVars();
	[SerializeField]
	private PlayerAIVars _ai = new PlayerAIVars();
	[SerializeField]
	private AudioVars _audio = new AudioVars();
	[SerializeField]
	private EntityVars _entity = new EntityVars();
	[SerializeField]
	private ActorVars _actor = new ActorVars();
	[SerializeField]
	private SausageVars _sausage = new SausageVars();
	[SerializeField]
	private AdventureVars _adventure = new AdventureVars();

	public static CommonVars Common { get { return instance._common; } }
	public static PlayerVars Player { get { return instance._player; } }
	public static GameModeVars GameModes { get { return instance._gameModes; } }
	public static GameUIVars UI { get { return instance._ui; } }
	public static VFXVars VFX { get { return instance._vfx; } }
	public static PlayerAIVars AI { get { return instance._ai; } }
	public static AudioVars Audio { get { return instance._audio; } }
	public static EntityVars Entity { get { return instance._entity; } }
	public static ActorVars Actor { get { return instance._actor; } }
	public static SausageVars Sausage { get { return instance._sausage; } }
	public static AdventureVars Adventure { get { return instance._adventure; } }
}
