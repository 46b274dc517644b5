/*
 * Shows jump, pound and dash instruction animations and hides each once learned. OnEnable resets
 * all three to Idle and marks them shown. When a GameManager exists, it tells every
 * PlatformUIOverride child which platform to display, preferring the first device whose name lacks
 * "Keyboard" over the current platform.
 */
using LinqTools;
using UnityEngine;

public class PanelInstructions : PanelBase
{
	[SerializeField] Animator _jumpInstructionAnim = null;
	[SerializeField] Animator _poundInstructionAnim = null;
	[SerializeField] Animator _dashInstructionAnim = null;

    PlatformUIOverride[] _platformUIs;

	public bool poundInstructionShown { get; private set;}
	public bool jumpInstructionShown { get; private set;}
	public bool dashInstructionShown { get; private set; }

	void Awake()
	{
		// Disable layout until after first render to prevent flash.
		UnityEngine.UI.VerticalLayoutGroup v = GetComponentInChildren<UnityEngine.UI.VerticalLayoutGroup>();
		v.enabled = false;

		// Cache off the platform UIs.
        _platformUIs = GetComponentsInChildren<PlatformUIOverride>(true);
	}

	void OnEnable()
	{
		// Reset the instruction anims.
		_jumpInstructionAnim.Play("Idle");
		_poundInstructionAnim.Play("Idle");
		_dashInstructionAnim.Play("Idle");

		// Show all by default.
		jumpInstructionShown = true;
		poundInstructionShown = true;
		dashInstructionShown = true;

		// Show the platform UIs.
		if (Singleton<GameManager>.DoesExist())
		{
            PlatformID platformID = PlatformServices.CurrentPlatform.GetPlatformID();
            // Devices are filtered by name, so any device whose name contains "Keyboard" is
            // skipped; with none left the current platform's ID stays.
            var notKeyboardDevices = InControl.InputManager.Devices.Where(d => !d.Name.Contains("Keyboard")).ToList();
            if (notKeyboardDevices.Count > 0)
            {
                platformID = notKeyboardDevices[0].GetPlatformID();
            }

			for(int i = 0; i < _platformUIs.Length; ++i)
			{
				_platformUIs[i].ShowPlatform(platformID);
			}
		}
	}

	public void LearnedJump()
	{
		// The flag makes each slide-out play only once per enable; repeated calls do nothing.
		if(jumpInstructionShown)
		{
			jumpInstructionShown = false;
			_jumpInstructionAnim.Play("LearnedAndSlideOut");
		}
	}

	public void LearnedPound()
	{
		if(poundInstructionShown)
		{
			poundInstructionShown = false;
			_poundInstructionAnim.Play("LearnedAndSlideOut");
		}
	}

	public void LearnedDash()
	{
		if(dashInstructionShown)
		{
			dashInstructionShown = false;
			_dashInstructionAnim.Play("LearnedAndSlideOut");
		}
	}
}
