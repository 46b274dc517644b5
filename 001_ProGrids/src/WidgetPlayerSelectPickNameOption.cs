/*
 * Exposes the text label of one entry in the name list.
 */
using UnityEngine;
using TMPro;

public class WidgetPlayerSelectPickNameOption : EvreNix {
    [SerializeField] TextMeshProUGUI _text;

    public TextMeshProUGUI GetText() {
        return _text;
    }
}
