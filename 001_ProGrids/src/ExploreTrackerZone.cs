using UnityEngine;

/// <summary>
/// A trigger volume of the overworld. The first human player to enter it during an adventure
/// marks its tracker explored; its volume weights the tracker in the exploration progress.
/// </summary>
public class ExploreTrackerZone : TagBase
{
	[SerializeField]
	private ExploreTracker _tracker = ExploreTracker.None;

	public ExploreTracker GetTracker()
	{
		return _tracker;
	}

	/// <summary>
	/// World-space volume of the zone: the box collider's size, or else the transform's scale,
	/// multiplied by the object's lossy scale.
	/// </summary>
	public float GetZoneVolume()
	{
		Vector3 scale = transform.lossyScale;
		Vector3 size = boxCollider ? Vector3.Scale(boxCollider.size, scale) : scale;
		return Mathf.Abs(size.x * size.y * size.z);
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!SausageSoccerPrefs.adventureMode || _tracker == ExploreTracker.None || !AdventureManager.DoesExist())
		{
			return;
		}

		Rigidbody otherRB = other.attachedRigidbody;
		if (!otherRB || !PlayerManager.DoesExist())
		{
			return;
		}

		// Only players count, and of those only humans; NPCs and bots walking through do not
		// explore for anyone.
		Player player = PlayerManager.GetRigidbodyOwner(otherRB);
		if (player && player.GetInfo() && player.GetInfo().IsHuman())
		{
			AdventureManager.MarkTrackerExplored(_tracker);
		}
	}
}
