/*
 * Passes game events to the three UI panels and turns the dialog panel's callbacks into calls on
 * the GameHandler singleton. Init must run first: it sets up the panels, wires the callbacks,
 * shows the stats bar and hides the message and dialog panels.
 */
using UnityEngine;

public class GUIHandlerGame : MonoBehaviour {
	[SerializeField]
	private MessagePanel _messagePanel;
	[SerializeField]
	private DialogPanel _dialogPanel;
	[SerializeField]
	private StatsPanel _statsPanel;

	public void Init () {
		_dialogPanel.Init();
		_messagePanel.Init ();

		// These are wired before any StartDialog call, so line-end and text-end events reach
		// GameHandler.OnTextLineEnd and OnDialogEnd.
		_dialogPanel.StartTextCallback = OnTextStarted;
		_dialogPanel.TextLineEndCallback = OnTextLineEnded;
		_dialogPanel.TextEndCallback = OnTextEnded;

		_statsPanel.Show();

		_messagePanel.Hide();
		_dialogPanel.Hide();
	}

	private void OnTextStarted () {

	}

	private void OnTextEnded () {
		GameHandler.instance.OnDialogEnd();
	}

	private void OnTextLineEnded () {
		GameHandler.instance.OnTextLineEnd();
	}

	public void ShowTutorialStats () {

	}

	public void ShowStats () {

	}

	public void SetTutorialStats () {
		
	}

	public void SetStats (float stats) {
		_statsPanel.SetStats (stats);
	}

	public void StartDialog (string[] text, string name) {
		_dialogPanel.Show(-1, text, name);
	}

	public void ShowNextTextLine () {
		_dialogPanel.ShowNextText();
	}

	public void EndDialog () {
		_dialogPanel.Hide();
	}

	public void ShowReaction (bool isGood) {
		_messagePanel.ShowMessage(isGood);
	}
}
