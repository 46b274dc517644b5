/*
 * Text component that draws each character quad shrunk toward its own center by a per-character
 * scale, so characters can pop in one at a time. OnPopulateMesh rebuilds the mesh from the text
 * generator's vertices and reads _charScales. ScaleCharacter's coroutine animates those scales
 * from a curve, and ForceAllScaled sets them all to 1. Each change calls UpdateGeometry so the
 * mesh is rebuilt. A text change resets every scale to 0 and stops running animations, so new text
 * starts hidden; outside play mode every character is drawn at full size.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TextTweenIn : Text
{
    /// <summary>
    /// Set when the text changed, so the next mesh build starts a fresh scale list with a 0 for
    /// every character.
    /// </summary>
    private bool _rebuildScales = false;
    /// <summary>
    /// World positions of every corner drawn by the last scaled build; only the gizmo drawing reads
    /// them.
    /// </summary>
    private List<Vector3> charCorners = new List<Vector3>();
    /// <summary>
    /// One entry per character quad: 0 collapses the quad to its center point and 1 draws it at
    /// full size.
    /// </summary>
    private List<float> _charScales = new List<float>();
    [SerializeField]
    private float _scaleTime = 0.2f;
    [SerializeField]
    private AnimationCurve _scaleCurve = new AnimationCurve();
    private readonly UIVertex[] m_TempVerts = new UIVertex[4];
    private string _prevText = string.Empty;

    protected override void OnPopulateMesh(VertexHelper toFill)
    {
        // Coroutines are stopped here so old animations cannot write scales meant for characters
        // of the previous text.
        if (text != _prevText)
        {
            _rebuildScales = true;
            _charScales.Clear();
            StopAllCoroutines();

            _prevText = text;
        }

        if (font == null)
            return;

        // We don't care if we the font Texture changes while we are doing our Update.
        // The end result of cachedTextGenerator will be valid for this instance.
        // Otherwise we can get issues like Case 619238.
        m_DisableFontTextureRebuiltCallback = true;

        Vector2 extents = rectTransform.rect.size;

        var settings = GetGenerationSettings(extents);
        cachedTextGenerator.PopulateWithErrors(text, settings, gameObject);

        // Apply the offset to the vertices
        IList<UIVertex> verts = cachedTextGenerator.verts;
        float unitsPerPixel = 1 / pixelsPerUnit;
        // The generator's last four vertices, one quad, are left out of every loop below.
        int vertCount = verts.Count - 4;

        // Handle the case where Supersampling or dynamic DPI leads to an excess of text pixels, which compresses the rendered text.
        Vector2 roundingOffset = new Vector2(verts[0].position.x, verts[0].position.y) * unitsPerPixel;
        roundingOffset = PixelAdjustPoint(roundingOffset) - roundingOffset;
        toFill.Clear();
        // A non-zero rounding offset takes this branch, which emits the quads shifted by the
        // offset with no per-character scaling.
        if (roundingOffset != Vector2.zero)
        {
            for (int i = 0; i < vertCount; ++i)
            {
                int tempVertsIndex = i & 3;
                m_TempVerts[tempVertsIndex] = verts[i];
                m_TempVerts[tempVertsIndex].position *= unitsPerPixel;
                m_TempVerts[tempVertsIndex].position.x += roundingOffset.x;
                m_TempVerts[tempVertsIndex].position.y += roundingOffset.y;
                if (tempVertsIndex == 3)
                    toFill.AddUIVertexQuad(m_TempVerts);
            }
        }
        else
        {
            charCorners.Clear();
            Vector3 centerPos = Vector3.zero;
            List<Vector3> _charCenters = new List<Vector3>();

            // First pass: average each quad's four corners to find that character's center,
            // because the second pass needs the center before it reaches later corners.
            for (int i = 0; i < vertCount; ++i)
            {
                int tempVertsIndex = i & 3;
                m_TempVerts[tempVertsIndex] = verts[i];
                m_TempVerts[tempVertsIndex].position *= unitsPerPixel;
                centerPos += m_TempVerts[tempVertsIndex].position;

                if (tempVertsIndex == 3)
                {
                    centerPos /= 4;
                    _charCenters.Add(centerPos);
                    centerPos = Vector3.zero;
                }
            }

            for (int i = 0; i < vertCount; ++i)
            {
                int tempVertsIndex = i & 3;
                m_TempVerts[tempVertsIndex] = verts[i];
                m_TempVerts[tempVertsIndex].position *= unitsPerPixel;
                int charIndex = (i / 4);
                // The list grows lazily: after a text change one 0 is added at each quad start,
                // and otherwise a 0 is added when the text has more characters than entries.
                if ((_rebuildScales && i % 4 == 0) || charIndex >= _charScales.Count)
                {
                    _charScales.Add(0);
                }

                Vector3 setCharCenter = _charCenters[charIndex];
                Vector3 centerDelta = setCharCenter - m_TempVerts[tempVertsIndex].position;
                // Each corner moves toward the center by (1 - scale); for example, scale 0.25
                // moves it 75% of the way, so the quad is drawn at a quarter of its size.
                float adjustScale = (1 - _charScales[charIndex]);

                if (!Application.isPlaying)
                {
                    adjustScale = 0;
                }
                m_TempVerts[tempVertsIndex].position += (centerDelta) * adjustScale;
                charCorners.Add(transform.position + m_TempVerts[tempVertsIndex].position * unitsPerPixel);
                if (tempVertsIndex == 3)
                    toFill.AddUIVertexQuad(m_TempVerts);
            }
        }

        _rebuildScales = false;
        m_DisableFontTextureRebuiltCallback = false;
    }

    public void ForceAllScaled()
    {
        for (int i = 0; i < _charScales.Count; i++)
        {
            _charScales[i] = 1;
        }

        // Running animations are stopped so none of them lowers the 1s again on a later frame.
        StopAllCoroutines();
        UpdateGeometry();
    }

    public void ScaleCharacter(int charIndex)
    {
        // Rebuilding first makes sure the scale list has entries for the current text before the
        // coroutine indexes it; charIndex must still be below the character count, or the indexer
        // throws.
        UpdateGeometry();
        StartCoroutine(ScaleCharacterRoutine(charIndex));
    }

    private IEnumerator ScaleCharacterRoutine(int charIndex)
    {
        float timer = 0;
        // With _scaleTime 0.2 and 0.05-second frames, the curve is sampled at 0.25, 0.5, 0.75 and
        // 1.0; the last sample can pass 1 when frames do not divide evenly.
        while (timer < _scaleTime)
        {
            timer += Time.deltaTime;
            _charScales[charIndex] = _scaleCurve.Evaluate(timer / _scaleTime);
            UpdateGeometry();
            yield return null;
        }
    }

    private void OnDrawGizmosSelected()
    {
        for (int i = 0; i < charCorners.Count; i++)
        {
            if (i % 4 == 0)
            {
                // Brightness grows with the corner index and reaches 1 halfway through the list;
                // the color is set once per character, so all four of its corners share it.
                Color color = Vector4.one * i / charCorners.Count * 2;
                color.a = 1;
                Gizmos.color = color;
            }
            Gizmos.DrawSphere(charCorners[i], 0.3f);
        }
    }
}
