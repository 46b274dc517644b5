/*
 * Shows one character of a name-entry field, which the player steps through a fixed character set
 * with up and down moves. Select and Deselect toggle the arrow tweens and the tint. Every change
 * of letter, including the reset to the first character on enable, fires LetterChangedCallback, so
 * a listener can rebuild the name from GetChar.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class WidgetPlayerSelectNameEntryLetter : EvreNix {
    [SerializeField] ScaleTween _upArrow;
    [SerializeField] ScaleTween _downArrow;
    [SerializeField] Image _image;
    [SerializeField] TextMeshProUGUI _letterText;

    [SerializeField] Color _selectedColor = Color.yellow;

    Color _initColor = Color.white;
    string _possibleChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789!@#$%^&*()-=<>?{}";
    int _charIndex;

    public Action LetterChangedCallback = () => { };

    public char GetChar() {
        return _possibleChars[_charIndex];
    }
    void OnEnable() {
        _charIndex = 0;
        _letterText.text = _possibleChars[_charIndex].ToString();

        LetterChangedCallback();
    }
    public void Select() {
        _upArrow.gameObject.SetActive(true);
        _downArrow.gameObject.SetActive(true);

        _image.color = _selectedColor;
    }
    public void Deselect() {
        _upArrow.gameObject.SetActive(false);
        _downArrow.gameObject.SetActive(false);

        _image.color = _initColor;
    }
    public void Move(MoveDirection moveDir) {
        if (moveDir == MoveDirection.Up) {
            _upArrow.Play();
            _charIndex--;
        }
        if (moveDir == MoveDirection.Down) {
            _downArrow.Play();
            _charIndex++;
        }
        // Mathf.Repeat wraps the index both ways: Up from index 0 gives -1, which becomes the last
        // character, and Down from the last character gives 0.
        _charIndex = (int)Mathf.Repeat(_charIndex, _possibleChars.Length);

        _letterText.text = _possibleChars[_charIndex].ToString();
        LetterChangedCallback();
    }
}
