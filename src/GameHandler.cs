/*
 * Runs one round of the hand-hitting minigame. It reads the opponent id, tutorial flag and hit
 * total from LobbyHandler, spawns the matching foe hand prefab, and starts play once the
 * foreground opens. MakeMove gives the foe a random direction, rotation and finger pattern. Hand
 * reports each contact through OnHit, which sends both hands back. After the player's hand
 * returns, OnFoeHandBack triggers the next move. A hit is right when rotation and bent fingers
 * match the foe's, and right hits raise the stats bar. When the counted hits reach the total,
 * EndGame stores the right-hit ratio as mood and unloads the scene.
 */
using UnityEngine;
using System.Collections;

public class GameHandler : MonoBehaviour {
	public static GameHandler instance;
	public Camera GameCamera;

	[SerializeField]
	private Transform _sceneT;
	[SerializeField]
	private GUIHandlerGame _guiHandler;
	[SerializeField]
	private Hand _hand;
	[SerializeField]
	private ParticleManager _particleManager;
	[SerializeField]
	private Foreground _foreground;
	[SerializeField]
	private Renderer _background;
	private FoeHand _foeHand;
	private ShakeCamera _shakeCam;

	private bool _isCursorLocked;

	private string _handPath = "Prefabs/";
	private string _humanHandName = "FoeHandHuman";
	private string _robotHandName = "FoeHandRobot";
	private string _catHandName = "FoeHandCat";
	private string _gameBgPath = "Textures/_Backgrounds/bg_0";

	private HandDirection _curDir;
	private HandRotation _curRot;
	private bool[] _curBendedFingers;
	private string[] _startText = {"USE \"Q\", \"W\", \"E\", AND \"SPACE\" TO BEND FINGERS", "AND PRESS LEFT MOUSE BUTTON TO TURN YOUR HAND.", "ALL YOU NEED TO DO IS HIT MY HAND LIKE THIS:", "MIMIC MY GESTURE AND HAND ROTATION.", "IT'S HARD TO DO BUT FEELS AWESOME!", "OKAY, LET'S TRY IT!"};
	private string[] _tutorialTexts = {"MIMIC THE GESTURES WITH \"Q\", \"W\", \"E\", AND \"SPACE\".",
		"ROTATE YOUR HAND WITH LEFT MOUSE BUTTON.", "MOVE TOWARDS MY HAND.", "COME ON. JUST HIT MY HAND."};
	private string[] _goodHitTexts = {"NICE ONE!", "NAILED IT!"};
	private string _curName;
	private int _curId;
	private int _curRightHitCount;
	private int _totalHitCount;
	private int _curHitCount;
	private bool _isStartText;
	private bool _isTutorial;
	private bool _isPlaying;
	private bool _isTalking;
	private WaitForSeconds _dialogPauseWait;
	private float _dialogPauseTime = 2f;
	private Vector3 _defFoeHandPos = new Vector3(-1.1f, 4.81f, 1.41f);

	private void Awake () {
		// This is set in Awake so that Hand and GUIHandlerGame can reach the handler through
		// instance by the time any Start or Init runs.
		instance = this;
		_dialogPauseWait = new WaitForSeconds(_dialogPauseTime);
		_shakeCam = GameCamera.GetComponent<ShakeCamera>();
	}

	private void Start () {
		Initialize();
	}

	private void Initialize () {
		LobbyHandler.instance.DeactivateForeground();

		AudioManager.instance.SetBPM(110f);
		_isTutorial = LobbyHandler.instance.GetTutorialState();
		_curName = LobbyHandler.instance.GetCurName();
		_curId = LobbyHandler.instance.GetCurId();
		_totalHitCount = LobbyHandler.instance.GetTotalHitCount();
		Debug.Log("TOTAL HIT COUNT: " + _totalHitCount);
		// Backgrounds are numbered from 1, so character id 0 loads the path
		// "Textures/_Backgrounds/bg_0" + "1".
		_background.material.SetTexture("_MainTex", Resources.Load<Texture2D>(_gameBgPath + (_curId + 1)));

		// The robot and cat ids get their own prefabs, and any other id uses the human hand.
		if (_curId == LobbyHandler.instance.RobotCharId) {
			_foeHand = Instantiate(Resources.Load<GameObject>(_handPath + _robotHandName)).GetComponent<FoeHand>();
		} else if (_curId == LobbyHandler.instance.CatCharId) {
			_foeHand = Instantiate(Resources.Load<GameObject>(_handPath + _catHandName)).GetComponent<FoeHand>();
		} else {
			_foeHand = Instantiate(Resources.Load<GameObject>(_handPath + _humanHandName)).GetComponent<FoeHand>();
		}

		_guiHandler.Init();
		_hand.Init(LobbyHandler.instance.GetPlayerSkinId());
		_foeHand.Init(_sceneT, _defFoeHandPos, LobbyHandler.instance.GetHitTime(), LobbyHandler.instance.GetOpponentSkinId());
		_shakeCam.Init();
		_foreground.Init();
		_foreground.SetClosed();

		// Holds the foe's finger pattern, one flag per finger, which OnHit compares against the
		// player's flags index by index.
		_curBendedFingers = new bool[4];
		_curHitCount = 0;
		_isCursorLocked = true;
		Cursor.visible = false;
		Cursor.lockState = CursorLockMode.Locked;

		// StartGame runs only after the foreground has finished opening.
		_foreground.Open(StartGame);
		AudioManager.instance.PlayMusic(1, 144);
	}

	private void Update () {
		CheckControls();
	}

	private void CheckControls () {
		// The first Escape press unlocks and shows the cursor, and any later press quits.
		if (Input.GetKeyDown (KeyCode.Escape)) {
			if (_isCursorLocked) {
				_isCursorLocked = false;
				Cursor.visible = true;
				Cursor.lockState = CursorLockMode.Confined;
			} else {
				Application.Quit();
			}
		}
	}

	private void MakeMove () {
		// Random.Range with int bounds excludes the upper bound, so the direction is 0 to 3, the
		// rotation is 0 or 1, and each finger is bent with a one in two chance.
		_curDir = (HandDirection)Random.Range(0, 4);
		_curRot = (HandRotation)Random.Range(0, 2);
		for (int i = 0; i < _curBendedFingers.Length; i++) {
			_curBendedFingers[i] = Random.Range(0, 2) == 1;
		}
		_foeHand.Move (_curDir, _curRot, _curBendedFingers);
	}

	private void StartGame () {
		// Outside the tutorial, play starts at once. In the tutorial, the foe hand shows only
		// after the opening text ends in OnDialogEnd.
		if (!_isTutorial) {
			_isPlaying = true;
			_foeHand.Show();
			_hand.Show(_isTutorial);
		} else {
			_isStartText = true;
			_hand.Show(_isTutorial);
			_guiHandler.StartDialog(_startText, _curName);
			AudioManager.instance.PlayVoice(0);
		}
	}

	public void OnHandsShown () {
		if (_isTutorial) {
			_hand.Unpause();
		}
		MakeMove();
	}

	public void OnDialogEnd () {
		// Only the opening text starts play here. Short hint and praise lines are closed by
		// _onEndDialog instead.
		if (_isStartText) {
			AudioManager.instance.StopVoiceFull();
			_isStartText = false;
			_isTalking = false;
			_guiHandler.EndDialog();
			_isPlaying = true;
			_foeHand.Show();
		}
	}

	public void OnTextLineEnd () {
		AudioManager.instance.StopVoice();
		StartCoroutine(_onEndDialog());
	}

	/// <summary>
	/// After a 2 second pause, the opening text moves on to its next line with voice. Any other
	/// dialog is closed and _isTalking is cleared so the next hint can play.
	/// </summary>
	private IEnumerator _onEndDialog () {
		yield return _dialogPauseWait;
		if (_isStartText) {
			AudioManager.instance.PlayVoice(0);
			_guiHandler.ShowNextTextLine();
		} else {
			_isTalking = false;
			_guiHandler.EndDialog();
		}
	}

	public void OnFoeHandBack () {
		if (_isPlaying) {
			MakeMove();
		}
	}

	public void OnHit (Vector3 pos, HandDirection dir, HandRotation rot, bool[] bendedFingers) {
		// Against the cat, every hit counts as right, whatever the rotation or fingers.
		if (_curId == LobbyHandler.instance.CatCharId) {
			AudioManager.instance.PlaySFX(SFX.HAND_HIT_RIGHT);
			_particleManager.PlayHitParticle(pos);
			_curRightHitCount++;
			// With 3 right hits out of a total of 10, the bar fills to 0.3.
			_guiHandler.SetStats((float)_curRightHitCount / _totalHitCount);
			_guiHandler.ShowReaction(true);
		} else {
			bool isFingersRight = true;
			// This loops over the player's array, which Hand sizes at 4, the same as
			// _curBendedFingers.
			for (int i = 0; i < bendedFingers.Length; i++) {
				if (bendedFingers[i] != _curBendedFingers[i]) {
					isFingersRight = false;
					break;
				}
			}

			// The reported hit direction takes no part in the check; only rotation and fingers
			// decide.
			if (_curRot == rot && isFingersRight) {
				AudioManager.instance.PlaySFX(SFX.HAND_HIT_RIGHT);
				_particleManager.PlayHitParticle(pos);
				if (_isTutorial) {
					_curHitCount++;
					// The praise line is indexed by the right-hit count before it is raised, so
					// praise can appear only while fewer than two right hits have been made, and
					// only when no line is showing.
					if (_curRightHitCount < _goodHitTexts.Length && !_isTalking) {
						_isTalking = true;
						_guiHandler.StartDialog (new string[]{_goodHitTexts[_curRightHitCount]}, _curName);
						AudioManager.instance.PlayVoice(0);
					}
				}
				_curRightHitCount++;
				_guiHandler.SetStats((float)_curRightHitCount / _totalHitCount);
				_guiHandler.ShowReaction(true);
			} else {
				AudioManager.instance.PlaySFX(SFX.HAND_HIT_WRONG);
				_guiHandler.ShowReaction(false);
				_particleManager.PlayMissParticle(pos);
				if (_isTutorial) {
					if (!_isTalking) {
						_isTalking = true;
						// Fingers are checked first, so a hand that is wrong in both gets the
						// finger hint.
						if (!isFingersRight) {
							_guiHandler.StartDialog(new string[] { _tutorialTexts[0] }, _curName);
						} else if (_curRot != rot) {
							_guiHandler.StartDialog(new string[] { _tutorialTexts[1] }, _curName);
						}

						AudioManager.instance.PlayVoice(0);
					}
				}
			}
		}

		_shakeCam.Shake();
		_hand.MoveBack();
		_foeHand.MoveBack();
		// In the tutorial, _curHitCount rises only on right hits, so the round ends after
		// _totalHitCount right hits. Outside it, every hit counts toward the end.
		if (_isTutorial) {
			if (_curHitCount == _totalHitCount) {
				EndGame();
			}
		} else {
			_curHitCount++;
			if (_curHitCount == _totalHitCount) {
				EndGame();
			}
		}
	}

	public void OnMiss () {
		AudioManager.instance.PlaySFX(SFX.HAND_HIT_WRONG);
		_guiHandler.ShowReaction(false);
		_hand.MoveBack();
		_foeHand.MoveBack();

		// In the tutorial a miss is never counted; it gets a hint unless a line is shown.
		if (_isTutorial && !_isTalking) {
			_isTalking = true;
			_guiHandler.StartDialog (new string[]{_tutorialTexts[3]}, _curName);
			AudioManager.instance.PlayVoice(0);
		} else if (!_isTutorial) {
			_curHitCount++;
			if (_curHitCount == _totalHitCount) {
				EndGame();
			}
		}
	}

	private void EndGame () {
		_isPlaying = false;
		AudioManager.instance.StopMusic(0.75f);
		// Mood is the share of right hits; for example, 6 right out of 10 gives 0.6.
		LobbyHandler.instance.SetMood((float)_curRightHitCount / _totalHitCount);

		_foreground.Close(UnloadScene);
	}

	private void UnloadScene () {
		// The scene is unloaded by name only after the foreground close has finished.
		UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync("ShakeScene");
	}
}
