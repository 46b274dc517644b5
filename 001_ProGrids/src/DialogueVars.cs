/*
 * Serializable list of dialogue per toy, looked up by ToyType value.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class DialogueVars
{
    [SerializeField]
    List<ToyDialogue> _toyDialogues = new List<ToyDialogue>();

    public void OnValidate()
    {
        EnumelUtils.ValidateData<ToyType, ToyDialogue>(_toyDialogues);
    }

    public ToyDialogue GetToyDialogue(ToyType inToy)
    {
        // The ToyType value is the list index, so list order must follow the enum; a value beyond
        // the list throws.
        return _toyDialogues[(int)inToy];
    }
}
