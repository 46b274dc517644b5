/*
 * Shows the frame rate each frame: the average frame time moves 10% toward the latest delta, and
 * its inverse is rounded to two decimals.
 */
using TMPro;
using UnityEngine;


public class WidgetFPS : EvreNix
{
    private TextMeshProUGUI _text;
    private float _prevTime;


    void Awake()
    {
        _text = GetComponent<TextMeshProUGUI>();
    }


    void Update()
    {
        _prevTime += (Time.deltaTime - _prevTime) * 0.1f;
        float fps = 1.0f / _prevTime;

        fps = Mathf.Round(fps * 100.0f);
        fps /= 100.0f;
        _text.text = fps.ToString();
    }
}
