/// <summary>
/// Holds one sub-location slot of a location tag plus a used flag read when choosing slots.
/// </summary>
public class QuestSubLocationTag : EvreNix {
	public bool used;
	
	[UnityEngine.SerializeField] QuestSubLocation _subLocation = QuestSubLocation.Random;

	public QuestSubLocation GetSubLocation() {
		return _subLocation;
	}

	public void SetSubLocation(QuestSubLocation subLocation) {
		_subLocation = subLocation;
	}
}
