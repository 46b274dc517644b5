using UnityEngine;

/// <summary>
/// Extras spawned onto every player: the history trail, the paint spray and the interact sensor.
/// PlayerManager hands it its player when it spawns one.
/// </summary>
public class PlayerPayload : EvreNix, IPlayerPart
{
	/// <summary>
	/// Left empty, the first one in the children is used.
	/// </summary>
	[SerializeField]
	private HistoryParticle _historyParticle;

	/// <summary>
	/// Root of the paint spray effects used in the paint mode. Left empty, the first particle
	/// system in the children that is not part of the history trail is used.
	/// </summary>
	[SerializeField]
	private ParticleSystem _paintSprayVFX;

	private Player _player;

	public Player GetPlayer()
	{
		return _player;
	}

	public void SetPlayer(Player player)
	{
		_player = player;
	}

	public HistoryParticle GetHistoryParticle()
	{
		if (!_historyParticle)
		{
			_historyParticle = GetComponentInChildren<HistoryParticle>(true);
		}

		return _historyParticle;
	}

	public ParticleSystem GetPaintSprayVFX()
	{
		if (!_paintSprayVFX)
		{
			HistoryParticle historyParticle = GetHistoryParticle();
			ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>(true);
			for (int i = 0; i < particleSystems.Length; i++)
			{
				if (!historyParticle || !particleSystems[i].transform.IsChildOf(historyParticle.transform))
				{
					_paintSprayVFX = particleSystems[i];
					break;
				}
			}
		}

		return _paintSprayVFX;
	}
}
