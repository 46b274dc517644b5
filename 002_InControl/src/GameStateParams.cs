using System.Linq;

/// <summary>
/// Genericish structure for parameters for game state.
/// Each gamestate has its own (possibly empty) class that inherits
/// from this class.  Within that, all desired parameters are stored.
/// It has the implicit 'toBool' operator so all one
/// needs to do is '(bool)parameter'
/// </summary>
abstract public class GameStateParams
{
    /// <summary>
    /// Protected because only phase-specific subclasses create these settings.
    /// </summary>
    protected GameStateParams()
    {
    }

    //implicit conversion to bool tests that the parameters exist
    public static implicit operator bool(GameStateParams inParams)
    {
        // Null gives false; any instance gives true, even an empty subclass, since no field is
        // checked.
        return inParams != null;
    }
}
