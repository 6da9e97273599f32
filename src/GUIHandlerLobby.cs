using UnityEngine;

/// <summary>
/// The lobby's GUI: the dialog with its callbacks to LobbyHandler, the use hint and the end panel.
/// </summary>
public class GUIHandlerLobby : MonoBehaviour {
	[SerializeField]
	private DialogPanel _dialogPanel;
	[SerializeField]
	private HintPanel _hintPanel;
	[SerializeField]
	private EndPanel _endPanel;

	private RectTransform _hintRect;

	public void Init () {
		_dialogPanel.Init();
		_hintPanel.Init();

		_hintRect = _hintPanel.GetComponent<RectTransform>();

		// Dialog events go to LobbyHandler: each started line, each finished line, then the whole
		// text.
		_dialogPanel.StartTextCallback = LobbyHandler.instance.OnTextStarted;
		_dialogPanel.TextLineEndCallback = LobbyHandler.instance.OnTextLineEnd;
		_dialogPanel.TextEndCallback = LobbyHandler.instance.OnDialogEnded;

		_dialogPanel.Hide();
		_endPanel.Hide();
		_hintPanel.Show();
	}

	/// <summary>
	/// The character id picks the dialog's background.
	/// </summary>
	public void StartDialog (int id, string[] text, string name) {
		_dialogPanel.Show(id, text, name);
	}

	public void ShowNextTextLine () {
		_dialogPanel.ShowNextText();
	}

	public void EndDialog () {
		_dialogPanel.Hide();
	}

	/// <summary>
	/// pos is a fraction of the screen, 0 to 1; the hint panel spans the screen, so e.g. (0.5, 0.5)
	/// is the middle of its size.
	/// </summary>
	public void ShowHintUse (int id, Vector2 pos) {
		_hintPanel.ShowHintUse(id, new Vector2(pos.x * _hintRect.sizeDelta.x, pos.y * _hintRect.sizeDelta.y));
	}

	public void HideHintUse () {
		_hintPanel.HideHintUse();
	}

	/// <summary>
	/// Hides the dialog and the hint for the handshake scene; ShowGUI brings the hint back.
	/// </summary>
	public void HideGUI () {
		_dialogPanel.Hide();
		_hintPanel.Hide();
	}

	public void ShowGUI () {
		_hintPanel.Show();
	}

	public void ShowEndPanel () {
		_endPanel.Show();
	}
}
