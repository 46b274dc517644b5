//! Utility component to display gizmos that only live for a certain period of time
using System;
using System.Collections.Generic;

using UnityEngine;


//Helper that allows gizmos to be instantied for a certain amount of time
public class GizmosImmediate : AutoSingleton<GizmosImmediate> {

    /// <summary>
    /// Selects which drawing pass a gizmo belongs to; every gizmo struct declared below reports the
    /// Gizmos pass and none reports Handles.
    /// </summary>
    enum DebugPass {
        Gizmos,
        Handles
    }
    //Handles the drawing of the gizmos only in the editor
    private interface IGizmoable {
        /// <summary>
        /// Issues the Unity Gizmos calls for one shape; the implementations set Gizmos.color from
        /// their own stored color before drawing.
        /// </summary>
        void Draw();
        //Which pass should this gizmo be drawn in?
        DebugPass Pass { get; }

        /// <summary>
        /// Absolute Time.time value; the public Draw methods set it to Time.time plus the requested
        /// live time, so with the default of 0 it equals the time of the call.
        /// </summary>
        float timeOfExpiration { get; set; }
        /// <summary>
        /// Captured from Gizmos.color when the gizmo is created, so callers set Gizmos.color before
        /// calling a Draw method.
        /// </summary>
        Color color { get; set; }
    }

    /// <summary>
    /// Segment between two world points, drawn with Gizmos.DrawLine.
    /// </summary>
    struct Line : IGizmoable {
        public Vector3 from;
        public Vector3 to;

        //IGizmoable
        public void Draw() { 
            // Gizmos.color is global state, so each gizmo sets its own color before drawing
            // instead of relying on whatever was set last.
            Gizmos.color = _color;
            Gizmos.DrawLine(from, to);
        }
        public DebugPass Pass {
            get { return DebugPass.Gizmos; }
        }
        Color _color;
        public Color color { 
            get { return _color; }
            set { _color = value; }
        }
        float _timeOfExpiration;
        public float timeOfExpiration { 
            get { return _timeOfExpiration; }
            set { _timeOfExpiration = value; }
        }
    }
    
    /// <summary>
    /// Sphere drawn filled when drawMode is Solid and as a wireframe for any other mode.
    /// </summary>
    struct Sphere : IGizmoable {

        public DrawMode drawMode;
        public Vector3 center;
        public float radius;

        //IGizmoable
        public void Draw() {
            Gizmos.color = color;
            if(drawMode == DrawMode.Solid) {
                Gizmos.DrawSphere(center, radius);
            } else {
                Gizmos.DrawWireSphere(center, radius);
            }
        }
        public DebugPass Pass {
            get { return DebugPass.Gizmos; }
        }
        Color _color;
        public Color color {
            get { return _color; }
            set { _color = value; }
        }
        float _timeOfExpiration;
        public float timeOfExpiration {
            get { return _timeOfExpiration; }
            set { _timeOfExpiration = value; }
        }
    }

    /// <summary>
    /// Axis-aligned box given by its center and full size, filled for Solid and wireframe
    /// otherwise.
    /// </summary>
    struct Cube : IGizmoable {

        public DrawMode drawMode;
        public Vector3 center;
        public Vector3 size;

        //IGizmoable
        public void Draw() {
            Gizmos.color = color;
            if(drawMode == DrawMode.Solid) {
                Gizmos.DrawCube(center, size);
            } else {
                Gizmos.DrawWireCube(center, size);
            }
        }
        public DebugPass Pass {
            get { return DebugPass.Gizmos; }
        }
        Color _color;
        public Color color {
            get { return _color; }
            set { _color = value; }
        }
        float _timeOfExpiration;
        public float timeOfExpiration {
            get { return _timeOfExpiration; }
            set { _timeOfExpiration = value; }
        }
    }

    struct Text : IGizmoable {
        public Vector3 center;
        public string text;
        public GUIStyle style;

        //IGizmoable
        public void Draw() {
        }
        public DebugPass Pass {
            get { return DebugPass.Gizmos; }
        }
        Color _color;
        public Color color {
            get { return _color; }
            set { _color = value; }
        }
        float _timeOfExpiration;
        public float timeOfExpiration {
            get { return _timeOfExpiration; }
            set { _timeOfExpiration = value; }
        }
    }

    struct LineOrientedText : IGizmoable {
        public Vector3 center;
        public string text;
        public Vector3 from;
        public Vector3 to;

        //IGizmoable
        public void Draw() {}

        public DebugPass Pass {
            get { return DebugPass.Gizmos; }
        }
        Color _color;
        public Color color {
            get { return _color; }
            set { _color = value; }
        }
        float _timeOfExpiration;
        public float timeOfExpiration {
            get { return _timeOfExpiration; }
            set { _timeOfExpiration = value; }
        }
    }

    /// <summary>
    /// Arrow from one point to another; UtilitiesGizmo.GizmoDrawArrow draws both the shaft and the
    /// head.
    /// </summary>
    struct Arrow : IGizmoable {
        public Vector3 from;
        public Vector3 end;

        //IGizmoable
        public void Draw() {
            Gizmos.color = color;
            // The head lines meet at the end point and reach back to 80 percent of the shaft,
            // spreading a tenth of the length to each side but at most 1 unit: a 20-unit arrow
            // gets a 1-unit spread and a 5-unit arrow gets 0.5.
            UtilitiesGizmo.GizmoDrawArrow(from, end);
        }
        public DebugPass Pass {
            get { return DebugPass.Gizmos; }
        }
        Color _color;
        public Color color {
            get { return _color; }
            set { _color = value; }
        }
        float _timeOfExpiration;
        public float timeOfExpiration {
            get { return _timeOfExpiration; }
            set { _timeOfExpiration = value; }
        }
    }

    //Collection of all gizmoable objects; must be updated every frame
    private List<IGizmoable> _handles = new List<IGizmoable>();
    /// <summary>
    /// Shapes for the Gizmos pass; _handles above is for the Handles pass, and both counts appear
    /// in the object name.
    /// </summary>
    private List<IGizmoable> _gizmos = new List<IGizmoable>();

    private int _frameCountOnGizmo;
    private int _frameCountOnHandles;

    private bool _stateOnGizmo;
    private bool _stateOnHandles;

    /// <summary>
    /// Built lazily on first use, then shared by every caller as a static.
    /// </summary>
    private static GUIStyle _labelStyle;
    private static GUIStyle labelStyle {
        get {
            if (_labelStyle == null) {
                // Starts from a copy of the current skin's label, so the changes below do not
                // alter GUI.skin.label itself.
                _labelStyle = new GUIStyle(GUI.skin.label);
                _labelStyle.normal.textColor = Color.white;
                _labelStyle.alignment = TextAnchor.MiddleCenter;
                _labelStyle.richText = true;
                // Scales the inherited size by 1.5 and truncates, so 12 becomes 18 and 13 becomes
                // 19; a size of 0, which GUIStyle treats as the default font size, stays 0.
                _labelStyle.fontSize = (int)(_labelStyle.fontSize * 1.5f);
            }
            return _labelStyle;
        }
    }
    
    private static void AddGizmo(IGizmoable inGizmo) {
    }

    private static void UpdateName() {
        // Renames the singleton to show how many shapes both lists hold; for example, 3 gizmos and
        // 2 handles give "GizmosImmediate (5)".
        AutoSingleton<GizmosImmediate>.instance.name = "GizmosImmediate (" + (AutoSingleton<GizmosImmediate>.instance._gizmos.Count + AutoSingleton<GizmosImmediate>.instance._handles.Count) + ")";
    }

    private static bool IsPaused() {
        // A time scale of 0 or below counts as paused.
        return Time.timeScale <= 0;
    }

    /// <summary>
    /// Draws a ray starting at inRay.origin going in inRay.direction direction. The length of the ray is not 1, but
    /// a larger, arbitrary number
    /// </summary>
    public static void DrawRay(Ray inRay, string inText, float inLiveTime = 0) {
        // The end point is the origin plus the direction, and Unity normalizes Ray.direction, so
        // the drawn segment is one unit long.
        DrawLine(inRay.origin, inRay.origin + inRay.direction, inText, inLiveTime);
    }

    /// <summary>
    /// Draws a ray starting at inFrom in the direction inDirection. The length of the ray is equal to the length
    /// of the direction vector
    /// </summary>
    public static void DrawRay(Vector3 inFrom, Vector3 inDirection, string inText, float inLiveTime = 0) {
        // Unlike the Ray overload, the direction is used as given, so a direction of (0, 0, 5)
        // draws a 5-unit segment.
        DrawLine(inFrom, inFrom + inDirection, inText, inLiveTime);
    }

    public static void DrawLine(Vector3 inFrom, Vector3 inTo, string inText = null, float inLiveTime = 0) {
        // Color and expiration are fixed here; with Time.time at 10 and a live time of 2, the line
        // expires at 10 + 2 = 12.
        Line tLineGizmo = new Line {
            from = inFrom,
            to = inTo,
            color = Gizmos.color,
            timeOfExpiration = Time.time + inLiveTime
        };

        AddGizmo(tLineGizmo);

        if(!string.IsNullOrEmpty(inText)) {
            // The squared length is enough for a zero test and avoids a square root; identical
            // endpoints get no label.
            float tLength = (inTo - inFrom).sqrMagnitude;

            if(tLength > 0) {
                // Despite its name, this is the midpoint, where the label goes: a line from
                // (0,0,0) to (2,0,0) puts it at (1,0,0).
                Vector3 tDirection = (inFrom + inTo) / 2;
                DrawLineOrientedLabel(tDirection, inText, inFrom, inTo, inLiveTime);
            }
        }
    }

    /// <summary>
    /// Wireframe sphere; a non-empty text adds a label at the center with the same live time.
    /// </summary>
    public static void DrawWireSphere(Vector3 inCenter, float inRadius, string inText, float inLiveTime = 0) {
        Sphere tSphereGizmo = new Sphere {
            center = inCenter,
            radius = inRadius,
            drawMode = DrawMode.Wire,
            color = Gizmos.color,
            timeOfExpiration = Time.time + inLiveTime
        };
        AddGizmo(tSphereGizmo);
        
        if(!string.IsNullOrEmpty(inText)) {
            DrawLabel(inCenter, inText, inLiveTime);
        }
    }
    
    /// <summary>
    /// Same as DrawWireSphere but filled, and the text is optional.
    /// </summary>
    public static void DrawSphere(Vector3 inCenter, float inRadius, string inText = null, float inLiveTime = 0) {
        Sphere tSphereGizmo = new Sphere {
            center = inCenter,
            radius = inRadius,
            drawMode = DrawMode.Solid,
            color = Gizmos.color,
            timeOfExpiration = Time.time + inLiveTime
        };
        AddGizmo(tSphereGizmo);

        if(!string.IsNullOrEmpty(inText)) {
            DrawLabel(inCenter, inText, inLiveTime);
        }
    }

    /// <summary>
    /// Wireframe box with an optional label at its center, sharing the box's live time.
    /// </summary>
    public static void DrawWireCube(Vector3 inCenter, Vector3 inSize, string inText, float inLiveTime = 0) {
        Cube tCubeGizmo = new Cube {
            center = inCenter,
            size = inSize,
            drawMode = DrawMode.Wire,
            color = Gizmos.color,
            timeOfExpiration = Time.time + inLiveTime
        };
        AddGizmo(tCubeGizmo);
        
        if(!string.IsNullOrEmpty(inText)) {
            DrawLabel(inCenter, inText, inLiveTime);
        }
    }

    /// <summary>
    /// Filled box; unlike the other shape methods it takes no text, so it never adds a label.
    /// </summary>
    public static void DrawCube(Vector3 inCenter, Vector3 inSize, float inLiveTime = 0) {
        Cube tCubeGizmo = new Cube {
            center = inCenter,
            size = inSize,
            drawMode = DrawMode.Solid,
            color = Gizmos.color,
            timeOfExpiration = Time.time + inLiveTime
        };
        AddGizmo(tCubeGizmo);
    }

    public static void DrawLineOrientedLabel(Vector3 inCenter, string inText, Vector3 inFrom, Vector3 inTo, float inLiveTime = 0) {
    }

    public static void DrawLabel(Vector3 inCenter, string inText, float inLiveTime = 0, GUIStyle inStyle = null) {
    }

    /// <summary>
    /// Builds an Arrow the same way DrawLine builds a Line, and places any label at the midpoint
    /// only when from and to differ.
    /// </summary>
    public static void DrawArrow(Vector3 inFrom, Vector3 inTo, string inText = null, float inLiveTime = 0) {
        Arrow tArrow = new Arrow {
            from = inFrom,
            end = inTo,
            color = Gizmos.color,
            timeOfExpiration = Time.time + inLiveTime
        };
        AddGizmo(tArrow);

        if(!string.IsNullOrEmpty(inText)) {
            float tLength = (inTo - inFrom).sqrMagnitude;

            if(tLength > 0) {
                Vector3 tDirection = (inFrom + inTo) / 2;
                DrawLineOrientedLabel(tDirection, inText, inFrom, inTo, inLiveTime);
            }
        }
    }

}
