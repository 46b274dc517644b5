using System;

/// <summary>
/// Adventure mode tuning, serialized inline in the Tweakables asset.
/// </summary>
[Serializable]
public class AdventureVars
{
	/// <summary>
	/// Each quest clones this under itself as the trigger that starts it.
	/// </summary>
	public QuestStartTrigger questTriggerPrefab;
}
