/*
 * A singleton that runs the lobby flow. After the title input and a 1 s wait, character 0 speaks
 * and the player can roam, pick up and throw items, and talk. GUI dialog callbacks drive character
 * animation and voice. A dialog ending with an ungreeted character fades out and additively loads
 * the handshake scene; its unload restores the lobby and notifies that character. Once every
 * regular guest is greeted, a delayed pre-final dialog, the final dialog and the balloon finale
 * follow in that order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LobbyHandler : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so other objects can reach the handler from their Start; it holds the last
    /// instance that woke.
    /// </summary>
    public static LobbyHandler instance;

    #region Fields

    [SerializeField] private GUIHandlerLobby _guiHandler;
    [SerializeField] private InventoryHandler _inventoryHandler;
    [SerializeField] private Player _player;
    [SerializeField] private Character[] _chars;
    [SerializeField] private Foreground _foreground;
    [SerializeField] private ParticleSystem _balloons;

    [SerializeField] private BasketballRing _ring;
    [SerializeField] private ParticleSystem _goal;

    /// <summary>
    /// _curItem is the world object parked while it is held; _curHeldItem is the separate copy in
    /// the player's hands, which is destroyed on throw.
    /// </summary>
    private InventoryItem _curItem;

    private ThrowableHeldItem _curHeldItem;

    private bool _isTitle;

    private bool _isActive;
    private bool _isTalking;
    private bool _isDialogShown;
    private bool _isHolding;

    /// <summary>
    /// Set the first time all regular guests are found greeted, so the pre-final sequence starts
    /// only once.
    /// </summary>
    private bool _isLastShakeEnd;

    /// <summary>
    /// _isPreFinal covers the pre-final dialog, and its end sets _isFinal. After that, character 0
    /// says the final words, and ending that dialog starts the finale.
    /// </summary>
    private bool _isPreFinal;
    private bool _isFinal;

    private int _curCharId;
    /// <summary>
    /// Counts the regular guests already shaken (ids other than 0, cat and robot). It indexes
    /// _hitCounts and _hitTimes, so it is valid only below five.
    /// </summary>
    private int _curCharCount;

    private int _playerSkinId;

    private int _curRobotLevel;
    private int _curRobotHitCount;

    private float _curRobotHitTime;

    private float _curGoalPitch;

    private WaitForSeconds _startWait;
    private WaitForSeconds _lastShakeEndWait;
    #endregion

    #region Constants

    /// <summary>
    /// Marked NonSerialized so Unity never serializes these ids and inspector values cannot replace
    /// them.
    /// </summary>
    [System.NonSerialized] public int RobotCharId = 6;
    [System.NonSerialized] public int CatCharId = 7;

    private float _throwForce = 5.0f;

    /// <summary>
    /// Entry n of each table is the hit count and the hit time for the n-th regular guest shaken.
    /// Initialize also shuffles both tables across characters 1 to 5.
    /// </summary>
    private int[] _hitCounts = new int[] { 4, 6, 7, 8, 10 };
    private float[] _hitTimes = new float[] { 5.5f, 5.0f, 4.5f, 4.0f, 3.5f };

    /// <summary>
    /// The robot starts at 4 hits in 6.0 s. Each perfect result adds a hit and removes 0.25 s,
    /// never going below 1.5 s.
    /// </summary>
    private int _robotStartHitCount = 4;
    private float _robotStartHitTime = 6.0f;

    private float _robotEndHitTime = 1.5f;

    private float _robotHitTimeStep = 0.25f;

    private float _timeToEnd = 5.0f;

    private float _minGoalPitch = 0.5f;
    private float _maxGoalPitch = 2.0f;
    private float _goalPitchStep = 0.1f;

    private string[] _preFinalWords = new string[] { "OKAY, FOLKS!", "I'VE PREPARED EVERYTHING!", "COME HERE WHEN YOU'RE FINISHED!" };
    private string[] _finalWords = new string[] { "LET'S START THE PARTY!" };
    #endregion

    private void Awake()
    {
        instance = this;

        // Created once and reused by the coroutines.
        _startWait = new WaitForSeconds(1.0f);
        _lastShakeEndWait = new WaitForSeconds(_timeToEnd);

        _curGoalPitch = _minGoalPitch;
    }

    private void Start()
    {
        Initialize();
    }

    private void Initialize()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        AudioManager.instance.Init();
        AudioManager.instance.SetBPM(100);

        _ring.Init();

        _guiHandler.Init();
        _inventoryHandler.Init();

        _foreground.Init();
        _foreground.SetOpened();

        _player.Init();

        _curRobotLevel = 1;
        _curCharCount = 0;

        _curRobotHitCount = _robotStartHitCount;
        _curRobotHitTime = _robotStartHitTime;

        // Integer Random.Range excludes its maximum, so the skin id is 0 to 5.
        _playerSkinId = Random.Range(0, 6);

        int c;

        List<int> tempList = new List<int>();
        tempList.Add(0);
        tempList.Add(1);
        tempList.Add(2);
        tempList.Add(3);
        tempList.Add(4);

        //shuffle hit counts between characters
        // Each pass removes the index it picked from tempList, so characters 1 to 5 receive a
        // permutation of the five entries. E.g. picks 3, 0, 4, 1, 2 give hit counts 8, 4, 10, 6, 7.
        // _chars needs at least six entries.
        for(int i = 1; i < 6; i++)
        {
            c = tempList[Random.Range(0, tempList.Count)];
            tempList.Remove(c);

            _chars[i].SetHitCount(_hitCounts[c]);
        }

        // A fresh list is needed because the previous loop emptied it.
        tempList = new List<int>();
        tempList.Add(0);
        tempList.Add(1);
        tempList.Add(2);
        tempList.Add(3);
        tempList.Add(4);

        //shuffle hit times between characters
        for (int i = 1; i < 6; i++)
        {
            c = tempList[Random.Range(0, tempList.Count)];
            tempList.Remove(c);

            _chars[i].SetHitTime(_hitTimes[c]);
        }

        // This fires for every scene unload, not only the handshake scene, because the handler
        // does not check which scene was unloaded.
        SceneManager.sceneUnloaded += OnShakeSceneUnloaded;

        _isTitle = true;

        AudioManager.instance.PlayMusic(0, 144);
    }

    private void Update()
    {
        if(_isTitle)
        {
            CheckTitle();
        }
        else if (_isActive)
        {
            CheckControls();
        }

        // Escape quits in the lobby, including the title screen and dialogs; during a handshake
        // round GameHandler takes it.
        if(Input.GetKeyDown(KeyCode.Escape) && (_isTitle || _isActive))
        {
            Application.Quit(); 
        }
    }

    private void CheckControls()
    {
        // During a dialog, use input only advances text after OnTextStarted has set
        // _isDialogShown.
        if (_isTalking)
        {
            if (Input.GetKeyDown(KeyCode.E) || Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Return))
            {
                if (_isDialogShown)
                {
                    _guiHandler.ShowNextTextLine();
                }
            }
        }
        else
        {
            // Empty-handed, a use press goes to the player. While holding, a press charges and a
            // release throws.
            if (!_isHolding && (Input.GetKeyDown(KeyCode.E) || Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Return)))
            {
                _player.OnUseKeyPressed();
            }
            else if (_isHolding)
            {
                if (Input.GetKeyDown(KeyCode.E) || Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Return))
                {
                    ChargeHeldItem();
                }
                else if (Input.GetKeyUp(KeyCode.E) || Input.GetMouseButtonUp(0) || Input.GetKeyUp(KeyCode.Return))
                {
                    // The throw reads the held copy's position, so it must run before that copy is
                    // destroyed.
                    ThrowHeldItem(_curHeldItem.transform.position);
                    RemoveItem();

                    Destroy(_curHeldItem.gameObject);
                }
            }
        }
    }

    private void CheckTitle()
    {
        if (Input.GetKeyDown(KeyCode.E) || Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Return))
        {
            StartGame();
        }
    }

    private void StartGame()
    {
        _isTitle = false;

        _player.CloseTitleCard();

        StartCoroutine(_onStartWait());
    }

    public void ShowHintUse(int id, Vector3 pos)
    {
        // WorldToScreenPoint returns pixels, and dividing by screen size gives 0–1 coordinates;
        // e.g. pixel (960, 540) on 1920×1080 becomes (0.5, 0.5).
        Vector2 scrPos = _player.Camera.WorldToScreenPoint(pos);
        _guiHandler.ShowHintUse(id, new Vector2(scrPos.x / Screen.width, scrPos.y / Screen.height));
    }

    public void HideHintUse()
    {
        _guiHandler.HideHintUse();
    }

    public void TakeItem(InventoryItem item)
    {        
        // The world item is parked by Disable, and a held copy of the same type is instantiated
        // and attached to the player.
        _isHolding = true;

        _curItem = item;
        _curItem.Disable();

        _inventoryHandler.SetCurrentHeldItem(item.Type);
        _curHeldItem = _inventoryHandler.InstantiateHeldItem(item.Type).GetComponent<ThrowableHeldItem>();

        _player.SetHeldItem(_curHeldItem.gameObject);
    }

    public void RemoveItem()
    {
        _inventoryHandler.SetCurrentHeldItem(HeldItemType.NONE);
        _player.RemoveHeldItem();
    }

    public void ChargeHeldItem()
    {
        _player.ChargeHeldItem();
    }

    public void ThrowHeldItem(Vector3 pos)
    {
        _isHolding = false;

        _curItem.Enable();
        // Enable runs before OnThrow so the impulse acts on a dynamic body; the force is 5 times
        // the look direction.
        _curItem.OnThrow(pos, _throwForce * _player.GetLookDirection());
    }

    public void StartDialog(int charId, Vector3 facePos, string[] text)
    {
        _curCharId = charId;

        _isTalking = true;

        // Once the finale is armed, character 0 says the final words instead of the text it passed
        // in.
        if(_isFinal && charId == 0)
        {
            _guiHandler.StartDialog(_curCharId, _finalWords, _chars[_curCharId].Name);
        }
        else
        {
            _guiHandler.StartDialog(_curCharId, text, _chars[_curCharId].Name);
        }

        _player.LockCameraOnPoint(facePos);
    }

    public void StartDialog(int charId, string[] text)
    {
        _curCharId = charId;

        _isTalking = true;

        _guiHandler.StartDialog(_curCharId, text, _chars[_curCharId].Name);

        _player.LockCamera();
    }

    public void OnTextStarted()
    {
        // Lets CheckControls advance lines; OnDialogEnded clears it again.
        _isDialogShown = true;
        _chars[_curCharId].StartTalk();

        AudioManager.instance.PlayVoice(_chars[_curCharId].VoiceId);
    }

    public void OnTextLineEnd()
    {
        _chars[_curCharId].StopTalk();

        AudioManager.instance.StopVoice();
    }

    public void OnDialogEnded()
    {
        _isDialogShown = false;

        // A greeted character simply ends the dialog; an ungreeted one leads into the handshake
        // scene in the else branch.
        if(_chars[_curCharId].IsGreeted)
        {
            _isTalking = false;

            _player.UnlockCamera();
            _guiHandler.EndDialog();
            _chars[_curCharId].EndTalk();
            _chars[_curCharId].StopTalk();

            AudioManager.instance.StopVoice();

            bool isShakeEnd = true;

            // Checks ids 1 to Length − 3, which leaves out character 0 and the last two entries.
            for(int i = 1; i < _chars.Length - 2; i++)
            {
                if(!_chars[i].IsGreeted)
                {
                    isShakeEnd = false;
                    break;
                }
            }

            // This is checked before _isPreFinal flips to _isFinal, so ending the pre-final dialog
            // itself never starts the finale.
            if (_isFinal && _curCharId == 0)
            {
                StartCoroutine(_onFinalScene());
            }

            if (_isPreFinal)
            {
                _isPreFinal = false;
                _isFinal = true;
            }
            else if (!_isLastShakeEnd && isShakeEnd)
            {
                _isLastShakeEnd = true;
                StartCoroutine(_onLastShakeEnded());
            }
        }
        else
        {
            // Input stops and the music fades over 0.75 s. LoadGameScene is passed to Close and
            // runs from there.
            _isActive = false;

            _chars[_curCharId].StopTalk();

            AudioManager.instance.StopVoice();

            _guiHandler.HideGUI();
            AudioManager.instance.StopMusic(0.75f);
            _foreground.Close(LoadGameScene);
        }
    }

    public int GetOpponentSkinId()
    {
        return _chars[_curCharId].SkinId;
    }

    public int GetPlayerSkinId()
    {
        return _playerSkinId;
    }

    public bool GetTutorialState()
    {
        return _chars[_curCharId].IsTutorial;
    }

    public string GetCurName()
    {
        return _chars[_curCharId].Name;
    }

    public int GetCurId()
    {
        return _curCharId;
    }

    public int GetTotalHitCount()
    {
        // The robot uses its running value, and cat and character 0 use their own HitCount.
        // Regular guests use the table entry for how many guests were shaken before them; e.g. the
        // third regular guest gets 7 hits.
        if (_curCharId == RobotCharId)
        {
            return _curRobotHitCount;
        }
        else if (_curCharId == CatCharId || _curCharId == 0)
        {
            //starting char currently
            return _chars[_curCharId].HitCount;
        }
        else
        {
            return _hitCounts[_curCharCount];
        }
    }

    public float GetHitTime()
    {
        // Uses the same selection as GetTotalHitCount; e.g. the third regular guest gets 4.5 s.
        if (_curCharId == RobotCharId)
        {
            return _curRobotHitTime;
        }
        else if (_curCharId == CatCharId || _curCharId == 0)
        {
            //starting char currently
            return _chars[_curCharId].HitTime;
        }
        else
        {
            return _hitTimes[_curCharCount];
        }
    }

    public int GetCurRobotLevel()
    {
        return _curRobotLevel;
    }

    public void DeactivateForeground()
    {
        _foreground.Deactivate();
    }

    public void SetMood(float result)
    {
        // Only an exact 1.0 counts as perfect. E.g. three perfect robot rounds give level 4, 7
        // hits and 5.25 s, and the time reaches the 1.5 s floor after 18.
        if(_curCharId == RobotCharId && result == 1.0f)
        {
            _curRobotLevel++;
            _curRobotHitCount++;

            _curRobotHitTime -= _robotHitTimeStep;

            if (_curRobotHitTime < _robotEndHitTime)
                _curRobotHitTime = _robotEndHitTime;
        }

        // Below 0.5 is sad, 0.5 up to just under 1.0 is neutral, and 1.0 or more is happy; e.g.
        // 0.75 gives NEUTRAL.
        if (result < 0.50f)
        {
            _chars[_curCharId].SetMood(Mood.SAD);
        }
        else if (result < 1.0f)
        {
            _chars[_curCharId].SetMood(Mood.NEUTRAL);
        }
        else
        {
            _chars[_curCharId].SetMood(Mood.HAPPY);
        }
    }

    public void OnBasketballGoal()
    {
        // Plays at the current pitch, then raises it by 0.1 up to 2.0. Goals 1, 2 and 3 play at
        // 0.5, 0.6 and 0.7, and later goals stop rising at 2.0.
        AudioManager.instance.PlaySFX(SFX.GOAL, _curGoalPitch);
        _goal.Play();

        _curGoalPitch += _goalPitchStep;

        if (_curGoalPitch > _maxGoalPitch)
            _curGoalPitch = _maxGoalPitch;
    }

    private void LoadGameScene()
    {
        _player.Deactivate();

        // Loaded additively so the lobby stays loaded and resumes when the handshake scene
        // unloads.
        SceneManager.LoadScene("ShakeScene", LoadSceneMode.Additive);
    }

    private void OnShakeSceneUnloaded(Scene scene)
    {
        Debug.Log("SHAKE SCENE UNLOADED!");

        Resources.UnloadUnusedAssets();

        AudioManager.instance.SetBPM(100);
        AudioManager.instance.PlayMusic(0, 144);

        _foreground.Activate();
        _foreground.Open();

        // Only regular guests advance the difficulty tables; character 0, cat and robot leave the
        // count unchanged.
        if (_curCharId > 0 && _curCharId != CatCharId && _curCharId != RobotCharId)
            _curCharCount++;

        _player.Activate();

        _isActive = true;

        _guiHandler.ShowGUI();

        // Tells the character its handshake is over; the robot, for example, then marks itself
        // greeted and shows its mood line.
        _chars[_curCharId].OnShaken();
    }

    private IEnumerator _onStartWait()
    {
        yield return _startWait;

        _isActive = true;

        _chars[0].StartDialog();
    }

    private IEnumerator _onLastShakeEnded()
    {
        yield return _lastShakeEndWait;

        // After the 5 s delay, this also waits out any dialog still running, so the pre-final
        // words never interrupt one.
        while(_isTalking)
        {
            yield return null;
        }

        //show final dialog with unlock
        _isPreFinal = true;
        _chars[0].StartDialogNoLock(_preFinalWords);
    }
    
    private IEnumerator _onFinalScene()
    {
        // Turns the camera to a fixed point and starts the balloons, then shows the end panel 5 s
        // later.
        _player.LockCameraOnPoint(new Vector3(10.0f, 10.0f, 0.0f), 3.0f);

        _balloons.Play();

        yield return new WaitForSeconds(5.0f);

        _guiHandler.ShowEndPanel();
    }
}
