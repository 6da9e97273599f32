/*
 * Runs a dialog box: Show resets the panel, optionally swaps the background texture, and starts
 * _onShow, which slides the frame up along a curve and then starts typing the first line.
 * _onShowTextLine appends one letter at a time and fires TextLineEndCallback when the line is
 * complete. ShowNextText moves to the next line or fires TextEndCallback after the last one.
 * Update scrolls the background texture every frame while the panel is active.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class DialogPanel : MonoBehaviour {
    public System.Action TextEndCallback;
    public System.Action TextLineEndCallback;
    public System.Action StartTextCallback;

    [SerializeField]
    Texture2D[] _bgTextures;
    [SerializeField]
    RectTransform _frame;
    [SerializeField]
    Text _textField;
    [SerializeField]
    RawImage _bg;
    [SerializeField]
    AnimationCurve _showCurve;
    [SerializeField]
    Text _nameText;

    /// <summary>
    /// These handles let Show and ShowNextText stop a running slide or typing coroutine before they
    /// start another one.
    /// </summary>
    Coroutine _showTextLineCtine;
    Coroutine _showCtine;

    Vector2 _defPos = new Vector2(0f, -70f);
    float _showTime = 0.4f;
    float _letterShowTime = 0.02f;
    float _bgSpeed = 1f;
    float _pauseTime = 1f;

    WaitForSeconds _pauseWait;
    string[] _text;

    int _curTextId;
    int _curLetterId;
    /// <summary>
    /// Progress value reused by both coroutines; each one resets it to zero when it starts.
    /// </summary>
    float _t;
    float _curOffset;
    bool _isWithPause;

    public void Init() {
        _pauseWait = new WaitForSeconds(_pauseTime);
    }

    void Update() {
        // The offset keeps growing; at a _bgSpeed of 1 it moves one texture width per second,
        // diagonally.
        _curOffset += Time.deltaTime * _bgSpeed;
        _bg.material.SetTextureOffset("_MainTex", new Vector2(_curOffset, _curOffset));
    }

    public void Show(int id, string[] text, string name) {
        _nameText.text = name;
        // A negative id keeps the current background texture.
        if(id >= 0) {
            _bg.material.SetTexture("_MainTex", _bgTextures[id]);
        }
        _curTextId = 0;
        _text = text;
        _textField.text = string.Empty;
        _frame.anchoredPosition = _defPos;
        gameObject.SetActive(true);
        if(_showCtine != null)
            StopCoroutine(_showCtine);
        if(_showTextLineCtine != null)
            StopCoroutine(_showTextLineCtine);
        _showCtine = StartCoroutine(_onShow());
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public void ShowNextText() {
        if(_showTextLineCtine != null)
            StopCoroutine(_showTextLineCtine);

        // Reaching _text.Length means every line has been shown, so the end is signalled instead
        // of typing another line.
        _curTextId++;
        if(_curTextId == _text.Length) {
            TextEndCallback();
        }
        else {
            _textField.text = string.Empty;
            _showTextLineCtine = StartCoroutine(_onShowTextLine());
            StartTextCallback();
        }
    }

    IEnumerator _onShow() {
        _t = 0f;
        while(_t < 1f) {
            yield return null;
            // With a _showTime of 0.4, _t reaches 1 after about 0.4 s. The clamp keeps the curve
            // input within 0..1.
            _t += Time.deltaTime / _showTime;
            if(_t > 1f) _t = 1f;
            // A curve value of 0 leaves the frame at (0,-70) and 1 moves it to (0,0); for example,
            // 0.5 gives (0,-35).
            _frame.anchoredPosition = _defPos - (_defPos * _showCurve.Evaluate(_t));
        }
        if(_showTextLineCtine != null)
            StopCoroutine(_showTextLineCtine);
        _showTextLineCtine = StartCoroutine(_onShowTextLine());
        StartTextCallback();
    }

    IEnumerator _onShowTextLine() {
        _t = 0f;
        _curLetterId = 0;
        // The loop appends at most one letter per frame, so a line takes at least as many frames
        // as it has letters, even though 0.02 s per letter is shorter than a typical frame.
        while(_t < 1f) {
            yield return null;
            _t += Time.deltaTime / _letterShowTime;
            if(_t >= 1f) {
                _textField.text += _text[_curTextId][_curLetterId];
                _curLetterId++;
                // After the last letter, _t stays at 1 or above, which ends the loop.
                if(_curLetterId < _text[_curTextId].Length)
                    _t = 0f;
            }
        }
        TextLineEndCallback();
    }
}
