using System;

/// <summary>
/// One answer a Choice chunk offers; its index in the chunk's responses is what the chunk records
/// as chosenResponseID.
/// </summary>
[Serializable]
public class DialogueResponseOption
{
	public string response = string.Empty;
}
