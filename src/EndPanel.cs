/*
 * Shows or hides the end screen by toggling its own GameObject.
 */
using UnityEngine;

public class EndPanel : MonoBehaviour {
    public void Show() {
        gameObject.SetActive(true);
    }

    public void Hide() {
        gameObject.SetActive(false);
    }
}
