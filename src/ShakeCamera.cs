/*
 * Shakes the camera for 0.75 s by sampling Perlin noise on two axes and damping the offset by a
 * curve. A random start point makes each shake differ.
 */
using UnityEngine;
using System.Collections;

public class ShakeCamera : MonoBehaviour {
	[SerializeField]
	private AnimationCurve _dampCurve;

	private Transform _transform;
	private float _shakeTime = 0.75f;
	private float _shakeMagnitude = 0.5f;
	private float _shakeSpeed = 5f;
	private float _t;
	private float _damper;
	private float _alpha;
	private float _randomStart;
	private Vector2 _camPos;
	private Coroutine _shakeCtine;

	public void Init () {
		_transform = transform;
	}

	public void Shake () {
		// A new shake stops the running one, so they never share the timer.
		if (_shakeCtine != null) {
			StopCoroutine(_shakeCtine);
		}
		_shakeCtine = StartCoroutine(_onShake());
	}

	private IEnumerator _onShake () {
		_t = 0f;
		_randomStart = Random.Range(0f, 1f);

		while (_t < 1f) {
			yield return null;
			_t += Time.deltaTime / _shakeTime;
			if (_t > 1f) {
				_t = 1f;
			}

			// PerlinNoise's roughly 0 to 1 output is mapped to -1 to 1. With the curve at 0.5,
			// each axis offset stays within about 0.25.
			_damper = (1f - _dampCurve.Evaluate(_t));
			_alpha = _randomStart + _shakeSpeed * _t;
			_camPos.x = (Mathf.PerlinNoise(_alpha, 0f) * 2f - 1f) * (_shakeMagnitude * _damper);
			_camPos.y = (Mathf.PerlinNoise(0f, _alpha) * 2f - 1f) * (_shakeMagnitude * _damper);
			// Assigning a Vector2 sets the local z to 0.
			_transform.localPosition = _camPos;
		}
	}
}
