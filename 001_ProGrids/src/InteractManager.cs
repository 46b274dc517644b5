/*
 * Keeps a shared list of interact triggers, with Register skipping duplicates and Deregister
 * removing entries. GetColliderOwner maps a collider back to the first trigger whose collider
 * matches, or returns null.
 */
using System.Collections.Generic;

public class InteractManager : Singleton<InteractManager>
{
	private List<InteractTrigger> _interacts = new List<InteractTrigger>();

	public static List<InteractTrigger> GetInteracts()
	{
		return instance._interacts;
	}

	public static InteractTrigger GetColliderOwner(UnityEngine.Collider collider)
	{
		for (int i = 0; i < instance._interacts.Count; i++)
			if (instance._interacts[i].collider == collider)
				return instance._interacts[i];
		return null;
	}

	public static void RegisterInteract(InteractTrigger interact)
	{
		if (!instance._interacts.Contains(interact))
			instance._interacts.Add(interact);
	}

	public static void DeregisterInteract(InteractTrigger interact)
	{
		instance._interacts.Remove(interact);
	}
}
