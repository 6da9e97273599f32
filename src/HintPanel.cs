/*
 * Controls a hint panel and a single hint icon inside it. Init caches the icon's Image and hides
 * the icon, and it must run before ShowHintUse, which picks a sprite by index and places the icon
 * at an anchored position.
 */
using UnityEngine;
using UnityEngine.UI;

public class HintPanel : MonoBehaviour {
    [SerializeField]
    Sprite[] _icons;
    [SerializeField]
    RectTransform _hintUse;

    Image _hintImage;

    public void Init() {
        _hintImage = _hintUse.GetComponent<Image>();
        _hintUse.gameObject.SetActive(false);
    }

    public void Show() {
        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    public void ShowHintUse(int id, Vector2 pos) {
        _hintImage.sprite = _icons[id];
        if(!_hintUse.gameObject.activeSelf) {
            _hintUse.gameObject.SetActive(true);
        }
        _hintUse.anchoredPosition = pos;
    }

    public void HideHintUse() {
        if(_hintUse.gameObject.activeSelf) {
            _hintUse.gameObject.SetActive(false);
        }
    }
}
