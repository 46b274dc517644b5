/*
 * Objects that write their state into a SimpleJSON node and read it back from one.
 */
using SimpleJSON;

public interface ISaveable
{
	void Save(JSONNode node);

	void Load(JSONNode node);
}
