using UnityEngine;

using System;
using System.Collections;

/// <summary>
/// Iris transition drawn by a shader float; Init must run before any Set, Open or Close call,
/// because it creates the property block.
/// </summary>
public class Foreground : MonoBehaviour {
    private float _maxValue = 1;
    private float _transitionTime = 0.75f;
    private string _transitionValueName = "_Radius";

    /// <summary>
    /// Never assigned, so the closed radius is 0.
    /// </summary>
    private float _minValue;

    private Transform _transform;

    private MeshRenderer _renderer;
    private MaterialPropertyBlock _block;

    /// <summary>
    /// Open and Close share one callback field; starting one transition before the other ends
    /// replaces the pending callback, and both coroutines then write _t.
    /// </summary>
    private Action _callback;

    private float _t;

    public void Init() {
        _transform = transform;

        _renderer = GetComponent<MeshRenderer>();
        _block = new MaterialPropertyBlock();
        _renderer.GetPropertyBlock(_block);
    }

    public void Activate()
    {
        gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    public void SetOpened() {
        _block.SetFloat(_transitionValueName, _maxValue);
        _renderer.SetPropertyBlock(_block);
    }

    public void SetClosed() {
        _block.SetFloat(_transitionValueName, _minValue);
        _renderer.SetPropertyBlock(_block);
    }

    public void Close(Action callback = null) {
        _callback = callback;

        StartCoroutine(_onClose());
    }

    public void Open(Action callback = null) {
        _callback = callback;

        StartCoroutine(_onOpen());
    }

    private IEnumerator _onOpen() {
        _t = 0;
        while (_t < 1) {
            yield return null;

            // With the 0.75 s transition, a 60 fps frame adds about 0.022 to _t; the last step can
            // overshoot 1, and Mathf.Lerp clamps it.
            _t += Time.deltaTime / _transitionTime;
            if (_t <= 0) {
                _t = 0;
            }

            _block.SetFloat(_transitionValueName, Mathf.Lerp(_minValue, _maxValue, _t));
            _renderer.SetPropertyBlock(_block);
        }

        if (_callback != null) _callback();
    }

    private IEnumerator _onClose() {
        _t = 1;
        while (_t > 0) {
            yield return null;

            _t -= Time.deltaTime / _transitionTime;
            if (_t >= 1) {
                _t = 1;
            }

            _block.SetFloat(_transitionValueName, Mathf.Lerp(_minValue, _maxValue, _t));
            _renderer.SetPropertyBlock(_block);
        }

        if (_callback != null) _callback();
    }
}
