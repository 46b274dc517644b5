using UnityEngine;

/// <summary>
/// The game's side of the Tilde console (Tilde.Console runs the commands): whether its window is
/// open. The toggle key opens and closes it outside Release builds and Escape closes it. While it
/// is open the game ignores pause and debug shortcuts, so typing a command does not also play the
/// game.
/// </summary>
public class TildeManager : Singleton<TildeManager>
{
	[SerializeField]
	private KeyCode _toggleKey = KeyCode.BackQuote;

	private bool _visible;

	public bool Visible
	{
		get { return _visible; }
	}

	private void Update()
	{
		if (Input.GetKeyDown(_toggleKey) && (_visible || SausageSoccerPrefs.buildMode != BuildMode.Release))
		{
			SetVisible(!_visible);
		}
		else if (_visible && Input.GetKeyDown(KeyCode.Escape))
		{
			SetVisible(false);
		}
	}

	private void SetVisible(bool visible)
	{
		_visible = visible;
		Debug.Log(visible ? "Console opened." : "Console closed.");
	}
}
