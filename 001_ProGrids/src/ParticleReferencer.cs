/*
 * Exposes serialized arrays of particle systems and their renderers through getter-only properties
 * that return the arrays themselves.
 */
using UnityEngine;

public class ParticleReferencer : EvreNix {
	[SerializeField] private ParticleSystem[] _psArray = null;
	[SerializeField] private ParticleSystemRenderer[] _psRenderers = null;

	public ParticleSystem[] particleSystems { get { return _psArray; } }
	public ParticleSystemRenderer[] particleSystemRenderers { get { return _psRenderers; } }
}
