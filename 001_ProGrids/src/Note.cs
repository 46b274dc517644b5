/*
 * Stores serialized note text and an edit flag, and declares no methods.
 */
using UnityEngine;

public class Note : EvreNix {
	[SerializeField] private string _noteText = string.Empty;
	[SerializeField] private bool _canEdit = true;
}
