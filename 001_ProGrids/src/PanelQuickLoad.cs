/*
 * Declares an empty panel type; all behaviour comes from PanelBase.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelQuickLoad : PanelBase {
}
