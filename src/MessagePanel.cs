/*
 * Pops up a random good or bad reaction icon. The icon scales up over 0.5 s along the curve, holds
 * for 0.5 s, then shrinks over 0.2 s by reading the same curve backwards. Init must create the
 * hold wait before the first ShowMessage.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class MessagePanel : MonoBehaviour {
	[SerializeField]
	private Sprite[] _badReactions;
	[SerializeField]
	private Sprite[] _goodReactions;
	[SerializeField]
	private Image _reactionIcon;
	[SerializeField]
	private RectTransform _reactionT;
	[SerializeField]
	private AnimationCurve _showCurve;

	private WaitForSeconds _showWait;
	private Coroutine _showCtine;

	private float _showTime = 0.5f;
	private float _hideTime = 0.2f;
	private float _waitTime = 0.5f;

	public void Init () {
		_showWait = new WaitForSeconds(_waitTime);
	}

	public void ShowMessage (bool isGood) {
		if (isGood) {
			// Random.Range with int bounds excludes the length, so any sprite in the array can be
			// picked.
			_reactionIcon.sprite = _goodReactions[Random.Range(0, _goodReactions.Length)];
		} else {
			_reactionIcon.sprite = _badReactions[Random.Range(0, _badReactions.Length)];
		}
		gameObject.SetActive(true);
		_reactionT.localScale = Vector2.zero;
		// A new reaction restarts the animation from zero scale instead of running two at once.
		if (_showCtine != null) {
			StopCoroutine(_showCtine);
		}
		_showCtine = StartCoroutine(_onShow());
	}

	public void Hide () {
		gameObject.SetActive(false);
	}

	private IEnumerator _onShow () {
		float t = 0f;
		while (t < 1f) {
			yield return null;
			t += Time.deltaTime / _showTime;
			if (t > 1f) {
				t = 1f;
			}
			_reactionT.localScale = Vector2.one * _showCurve.Evaluate(t);
		}

		yield return _showWait;

		t = 0f;
		while (t < 1f) {
			yield return null;
			t += Time.deltaTime / _hideTime;
			if (t > 1f) {
				t = 1f;
			}
			_reactionT.localScale = Vector2.one * _showCurve.Evaluate(1f - t);
		}
	}
}
