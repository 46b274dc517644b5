/*
 * Reads the stored hat pick and feeds the chosen and rejected hat names into the dialogue panel
 * for the hat dialogue. It then writes both names into the win and lose lines, and Piotr joins the
 * player on red against BonBon.
 */
using System.Collections;

using UnityEngine;

public class FashionBashinQuest : SimpleStoryQuest {
	[SerializeField]
	private DialogueChunk[] _pickHatDialogue;

	public override string GetQuestName() {
		return "Fashion Bashin' Quest";
	}

	protected override IEnumerator IntroRoutine() {
		yield return PlayDialogue(_introDialogue, false);
		HatType hatChoice = HatType.Fedora;
		HatType notHatChoice = HatType.FruitHat;
		// The fedora is the default pick. When the flag is false the two hats swap, so FruitHat
		// becomes the choice.
		if (!AdventureManager.Progress.GetBool("FashionBashinQuest.PickFedora")) {
			HatType temp = hatChoice;
			hatChoice = notHatChoice;
			notHatChoice = temp;
		}
		PanelDialogue dialoguePanel = UIManager.GetPanel<PanelDialogue>();
		dialoguePanel.RequestDynamicReplace(new LocDynamicReplace("{NOTHATCHOICE}", LocUtils.Translate("HatType/" + notHatChoice.ToString()), this));
		dialoguePanel.RequestDynamicReplace(new LocDynamicReplace("{HATCHOICE}", LocUtils.Translate("HatType/" + hatChoice.ToString()), this));
		yield return PlayDialogue(_pickHatDialogue, false);
		dialoguePanel.RemoveDynamicReplacesWithContext(this);
		for (int i = 0; i < _winDialogue.Length; i++) {
			// NOTHATCHOICE is replaced first because it contains HATCHOICE, and the other order
			// would leave a stray "NOT" in the line. The text is changed in place, so no
			// placeholders remain after the first run.
			_winDialogue[i].dialogue =
				_winDialogue[i].dialogue.Replace("NOTHATCHOICE", notHatChoice.ToString().Replace(" ", string.Empty));
			_winDialogue[i].dialogue =
				_winDialogue[i].dialogue.Replace("HATCHOICE", hatChoice.ToString().Replace(" ", string.Empty));
		}

		for (int i = 0; i < _loseDialogue.Length; i++) {
			_loseDialogue[i].dialogue =
				_loseDialogue[i].dialogue.Replace("NOTHATCHOICE", notHatChoice.ToString().Replace(" ", string.Empty));
			_loseDialogue[i].dialogue =
				_loseDialogue[i].dialogue.Replace("HATCHOICE", hatChoice.ToString().Replace(" ", string.Empty));
		}

		_playerTeamID = TeamID.Red;
		RegisterNPCAI(CharacterType.Piotr, TeamID.Red);
		RegisterNPCAI(CharacterType.BonBon, TeamID.Blue);
	}
}
