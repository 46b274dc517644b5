/*
 * Holds a serialized frame number, time text and stack trace, and formats them as a lime-colored
 * header followed by the trace.
 */
using UnityEngine;

public class DebugTracer : MonoBehaviour
{
    [SerializeField] private string _stackTrace;
    [SerializeField] private string _time;
    [SerializeField] private int _frame;

    private void Awake()
    { }

    public override string ToString()
    {
        return "<color=lime>F(" + _frame + "), T(" + _time + ")</color>\n" + _stackTrace;
    }
}
