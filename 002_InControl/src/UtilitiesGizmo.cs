using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

#pragma warning disable 1591

/// <summary>
/// Contains various gizmo related utilities
/// </summary>
public static class UtilitiesGizmo {
    /// <summary>
    /// Draws an arrow from the starting point to the end point.
    /// </summary>
    public static void GizmoDrawArrow(Vector3 start, Vector3 end) {
        Vector3 direction = end - start;
        // The barb direction is normalized so that tipLength alone sets how far the barbs spread.
        Vector3 upwards = WadeUtils.Orthogonal(direction).normalized;
        // The spread is 10% of the arrow's length, capped at 1 unit: length 4 gives 0.4 and length
        // 30 gives 1.
        float tipLength = Mathf.Min(direction.magnitude * 0.1f, 1);
        Vector3 tipVector = tipLength * upwards;
        // The barbs meet the shaft 80% of the way along, so the head covers the last fifth.
        Vector3 tipCenter = Vector3.Lerp(start, end, 0.8f);

        Gizmos.DrawLine(start, end);
        Gizmos.DrawLine(end, (tipCenter + tipVector));
        Gizmos.DrawLine(end, (tipCenter - tipVector));
        // This closes the head into a triangle.
        Gizmos.DrawLine((tipCenter + tipVector), (tipCenter - tipVector));
    }

    #region Graph
    public struct GizmoGraphOptions {
        public string Formatter;
        public float Duration;
        public Color WarningColor; // not used, here for compatibility sake
        public int TrackedFrames;
    }

    /// <summary>
    /// This holds one history per watched object. Entries are never removed, so every context ever
    /// graphed keeps its list.
    /// </summary>
    static Dictionary<Object, List<float>> _graphDict = new Dictionary<Object, List<float>>();
    
    /// <summary>
    /// Draws a gizmo graph of a variable at the specified location for the specified duration
    /// </summary>
    /// <param name="context">Which object is being watched</param>
    /// <param name="value">Value as it changes from frame to frame</param>
    /// <param name="min">Minimum level the value can have</param>
    /// <param name="max">Maximum level the value can have</param>
    /// <param name="inValueDescription">Description of the value for the graph label</param>
    /// <param name="inOptions">Additional options for styling etc</param>
    [Conditional("UNITY_EDITOR")]
    public static void GizmoDrawGraph(Vector3 location, Object context, float value, float min, float max, string inValueDescription, GizmoGraphOptions inOptions) {
        // Calls are compiled out unless UNITY_EDITOR is defined, so in builds the argument
        // expressions are not evaluated either.
        if(!_graphDict.ContainsKey(context))
            _graphDict.Add(context, new List<float>(100));
        List<float> tWatchedValue = _graphDict[context];

        // Sampling stops while time scale is zero, but the stored history is still drawn.
        if(Time.timeScale > 0) {
            // The list is trimmed before adding, so it holds up to TrackedFrames + 1 samples; 60
            // tracked frames keep 61.
            if(tWatchedValue.Count > inOptions.TrackedFrames)
                tWatchedValue.RemoveAt(0);

            tWatchedValue.Add(value);
        }

        // The width is 0.03 units per tracked frame and the height is a fixed 4, so 100 frames
        // give a 3 x 4 box.
        Vector3 tGraphDimensions = new Vector3(inOptions.TrackedFrames * 0.03f, 4, 0.0f); //x is resolution, y is amplitude, z is irrelevant as this graph is 2D
        // This is the bottom-left corner, which makes location the center of the graph.
        Vector3 tOrigin = location - tGraphDimensions / 2;

        for(int i = 0; i < tWatchedValue.Count; i++) {
            float tCurrentValue = tWatchedValue[i];
            // The last sample pairs with itself, giving a flat final segment.
            float tNextValue = (i + 1) < tWatchedValue.Count ? tWatchedValue[i + 1] : tCurrentValue;

            // InverseLerp clamps to 0..1, so values outside min..max sit on the box edge. If min
            // equals max, every value maps to 0.
            tCurrentValue = Mathf.InverseLerp(min, max, tCurrentValue);
            tNextValue = Mathf.InverseLerp(min, max, tNextValue);

            GizmosImmediate.DrawLine(tOrigin + new Vector3(i * 0.03f, tCurrentValue * 4, 0.0f), tOrigin + new Vector3((i + 1) * 0.03f, tNextValue * 4), string.Empty, inOptions.Duration);
        }

        GizmosImmediate.DrawWireCube(location, tGraphDimensions, string.Empty, inOptions.Duration);

        string tFormattedValue = string.Empty;
        if(!string.IsNullOrEmpty(inOptions.Formatter)) {
            // Formatter is a .NET numeric format string; "F2" shows 1.234 as 1.23, and an invalid
            // format throws FormatException.
            tFormattedValue = value.ToString(inOptions.Formatter);
        } else {
            tFormattedValue = value.ToString();
        }

        // Zeroing x keeps the label horizontally centered while half the height moves it to the
        // bottom edge of the box.
        Vector3 tLabelBottom = tGraphDimensions / 2;
        tLabelBottom.x = 0.0f;
        Vector3 tLabelLocation = location - tLabelBottom;

        GizmosImmediate.DrawLabel(tLabelLocation, inValueDescription + " = " + tFormattedValue, inOptions.Duration, graphLabelStyle);
    }

    static GUIStyle graphLabelStyle { get { return GUI.skin.label; } }
    #endregion
}
