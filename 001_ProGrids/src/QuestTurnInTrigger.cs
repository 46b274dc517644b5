/// <summary>
/// Placed near exit of Quest Level. Signifies the end of a Quest
/// </summary>
public class QuestTurnInTrigger : InteractTrigger
{
	private Quest _quest;

	public override string GetInteractionName()
	{
		// "(Clone)" is removed so an instantiated prefab shows the same name as the asset.
		return "Turn In " + _quest.gameObject.name.Replace("(Clone)", string.Empty).SplitIntoWordsByCase();
	}

	private void Awake()
	{
		// Expects the Quest component on the direct parent, not further up the hierarchy.
		_quest = transform.parent.GetComponent<Quest>();
	}
}
