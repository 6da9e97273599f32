/*
 * Drives the progress bar. SetStats sets the fill fraction directly, while Update cycles the bar
 * sprites one every 0.1 s, wrapping back to the first.
 */
using UnityEngine;
using UnityEngine.UI;

public class StatsPanel : MonoBehaviour {
	[SerializeField]
	private Sprite[] _barSprites;
	[SerializeField]
	private Image _bar;
	[SerializeField]
	private Image _fill;

	private int _curFrameId;
	private float _frameTime = 0.1f;
	private float _t;

	private void Update () {
		Animate();
	}

	public void ShowTutorial () {

	}

	public void Show () {
		_fill.fillAmount = 0;
		_t = 0f;
		_curFrameId = 0;
		gameObject.SetActive(true);
	}

	public void Hide () {
		gameObject.SetActive(false);
	}

	public void SetStats (float count) {
		_fill.fillAmount = count;
	}

	public void SetTutorialStats (int count) {

	}

	private void Animate () {
		_t += Time.deltaTime / _frameTime;
		if (_t > 1f) {
			// Subtracting 1 instead of resetting to zero keeps the leftover time, so frames stay
			// evenly paced.
			_t--;
			_curFrameId++;
			if (_curFrameId == _barSprites.Length) {
				_curFrameId = 0;
			}
			_bar.sprite = _barSprites[_curFrameId];
		}
	}
}
