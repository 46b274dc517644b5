/*
 * Collects every BiomeCullable under a root and shows them only while the lead player is inside
 * this group's trigger area. Enabled groups register in a static list; when the lead player's
 * rigidbody enters one group's trigger, that group is shown and every other listed group is
 * hidden. Cullables that destroy themselves report back and leave the list. Each group's Awake
 * resets the shared static state.
 */
using System.Collections.Generic;
using UnityEngine;

public class BiomeCullingGroup : EvreNix
{
	[SerializeField]
	private Transform _biomeRoot = null;

	private static List<BiomeCullingGroup> _cullingGroups = new List<BiomeCullingGroup>();
	private static BiomeCullingGroup _currentGroup = null;
	private static bool _finishedFirstSetup = false;

	private bool _shown = false;

	private List<BiomeCullable> _biomeCullables = new List<BiomeCullable>();

	public static BiomeCullingGroup GetCurrentGroup()
	{
		return _currentGroup;
	}

	private void Awake()
	{
		_currentGroup = null;
		_finishedFirstSetup = false;
		// The true argument includes inactive children, such as cullables hidden by deactivating
		// their GameObject.
		_biomeCullables.AddRange(_biomeRoot.GetComponentsInChildren<BiomeCullable>(true));

		for (int i = 0; i < _biomeCullables.Count; i++)
		{
			_biomeCullables[i].OnDestroyedCallback += OnCullableDestroyed;
		}
	}

	private void OnEnable()
	{
		_cullingGroups.Add(this);
	}

	private void OnCullableDestroyed(BiomeCullable cullable)
	{
		cullable.OnDestroyedCallback -= OnCullableDestroyed;
		_biomeCullables.Remove(cullable);
	}

	public void SetShown(bool setShown)
	{
		// Until the first trigger has finished, groups re-apply even an unchanged state, so every
		// cullable gets an initial SetShown.
		if (_shown != setShown || !_finishedFirstSetup)
		{
			for (int i = 0; i < _biomeCullables.Count; i++)
			{
				if (_biomeCullables != null)
				{
					_biomeCullables[i].SetShown(setShown);
				}
			}

			if (setShown == true)
			{
				_currentGroup = this;
			}

			_shown = setShown;
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!enabled)
		{
			return;
		}

		// We only want the physics of the lead player for this, for now.
		if (PlayerManager.GetLeadPlayer().GetPhysics().ContainsRB(other.attachedRigidbody))
		{
			// Go through and find which culling group to activate.
			for (int i = 0; i < _cullingGroups.Count; i++)
			{
				_cullingGroups[i].SetShown(_cullingGroups[i] == this);
			}

			_finishedFirstSetup = true;
		}
	}

	private void OnDisable()
	{
		_cullingGroups.Remove(this);
	}
}
