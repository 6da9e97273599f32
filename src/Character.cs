/*
 * A non-player character that turns its head toward a nearby player, blinks on a random timer and
 * flaps its mouth by swapping texture offsets while speaking. Start calls Init, which selects the
 * before-greeting lines and starts the blink coroutine. FixedUpdate runs the attention check only
 * while _isTalking is false. The dialog entry points set _isTalking and pass the current lines to
 * LobbyHandler, and EndTalk clears it. SetMood swaps the mouth and blink offsets and the line set.
 * Once the character is greeted, EndTalk cycles through AfterGreetingTexts.
 */
using UnityEngine;

public class Character : MonoBehaviour, IHintable
{
    public bool IsHintBlocked;
    
    [SerializeField] protected int _id;

    public bool IsMultipleGreeted;
    public bool IsGreeted;

    public int SkinId;
    public string Name;
    public bool IsTutorial;
    public int VoiceId;
    public bool IsMouthMoving;
    public string[] BeforeGreetingText;
    public string[] NeutralText;
    public string[] HappyText;
    public string[] SadText;
    public TextArray[] AfterGreetingTexts;

    public int HitCount = 3;
    public float HitTime = 5f;

    [SerializeField] private Transform _head;
    [SerializeField] protected Transform _eyesPoint;

    [SerializeField] private LayerMask _attentionLayer;
    [SerializeField] protected Transform _hintPoint;
    [SerializeField] private MeshRenderer _mouthRenderer;
    [SerializeField] protected MeshRenderer _eyesRenderer;

    /// <summary>
    /// Radius of the overlap sphere around the character's position that detects an attention
    /// target.
    /// </summary>
    private static float _attentionRadius = 1.5f;
    /// <summary>
    /// Lerp factor applied once per physics step, so the head closes 15% of the remaining gap to
    /// its target direction each FixedUpdate.
    /// </summary>
    private static float _headTurnSpeed = 0.15f;
    /// <summary>
    /// Limit in degrees for the head's local yaw in either direction.
    /// </summary>
    private static float _lookAngle = 80f;

    /// <summary>
    /// Mouth toggle intervals in seconds; a new random interval is picked after every open or
    /// close.
    /// </summary>
    private static float _minMouthTime = 0.05f;
    private static float _maxMouthTime = 0.15f;

    /// <summary>
    /// Time in seconds between blinks, re-rolled after each blink.
    /// </summary>
    private static float _minBlinkTime = 0.5f;
    private static float _maxBlinkTime = 2f;

    /// <summary>
    /// How long in seconds the eyes stay closed during a blink.
    /// </summary>
    private static float _blinkTime = 0.1f;

    /// <summary>
    /// Mouth offsets hold the rest frame at index 0 and the open frame at index 1. Blink offsets
    /// hold open eyes at index 0 and closed eyes at index 1.
    /// </summary>
    private static Vector2[] _happyMouthTalkOffset =
    {
        new Vector2(0f, 0.5f),
        new Vector2(0f, 0.75f)
    };

    private static Vector2[] _neutralMouthTalkOffset =
    {
        new Vector2(0f, 1f),
        new Vector2(0f, 0.75f)
    };

    private static Vector2[] _sadMouthTalkOffset =
    {
        new Vector2(0f, 0.25f),
        new Vector2(0f, 0.75f)
    };

    private static Vector2[] _happyBlinkOffset =
    {
        new Vector2(0f, 1f),
        new Vector2(0f, 0.75f)
    };

    private static Vector2[] _sadBlinkOffset =
    {
        new Vector2(0f, 0.5f),
        new Vector2(0f, 0.25f)
    };

    private Vector2[] _curMouthOffset;
    private Vector2[] _curBlinkOffset;

    protected string[] _curText;
    protected bool _isTalking;

    private Transform _transform;

    /// <summary>
    /// One-slot buffer, so the overlap query stores at most one collider and only that one is
    /// followed.
    /// </summary>
    private Collider[] _attentionCols;

    private Vector3 _defLookDir;
    private float _angleDelta;
    private Vector3 _eyesDir;
    private Vector3 _nextLookDir;
    private Vector3 _rotation;

    private float _curMouthTime;
    private float _curBlinkTime;

    private Coroutine _mouthCtine;
    protected Coroutine _eyesCtine;

    private int _agTextId;

    private void Start()
    {
        Init();
    }

    private void Init()
    {
        _transform = transform;

        // Allocated once so the physics query in CheckAttention does not allocate every step.
        _attentionCols = new Collider[1];

        _curBlinkOffset = _happyBlinkOffset;
        _curMouthOffset = _neutralMouthTalkOffset;

        _curText = BeforeGreetingText;

        _curBlinkTime = Random.Range(_minBlinkTime, _maxBlinkTime);

        // Started once. After each blink the coroutine resets its timer and waits for the next
        // one.
        _eyesCtine = StartCoroutine(_onBlink());

        // World-space direction the head eases back to when no target is in view.
        _defLookDir = _head.forward;

        _agTextId = 0;
    }

    private void FixedUpdate()
    {
        if (!_isTalking)
        {
            CheckAttention();
        }
    }

    private void CheckAttention()
    {
        if (Physics.OverlapSphereNonAlloc(_transform.position, _attentionRadius,
                _attentionCols, _attentionLayer) > 0)
        {
            // The first overlapping collider is expected to carry a Player component. The
            // direction runs from the eyes to the player's camera.
            _nextLookDir = (_attentionCols[0].GetComponent<Player>().GetCameraPosition() 
                            - _eyesPoint.position).normalized;

            // The head only tracks targets within 90° of where it already faces. A target behind
            // it makes the head drift back to the default direction.
            if (Vector3.Angle(_head.forward, _nextLookDir) < 90f)
            {
                _head.forward = Vector3.Lerp(_head.forward, _nextLookDir, _headTurnSpeed);

                // localEulerAngles.y is reported in 0..360, so values of 180 or more are shifted
                // into -180..180 before clamping. For example, 350 becomes -10 and is kept, while
                // 270 becomes -90 and is clamped to -80.
                _rotation = _head.localEulerAngles;

                if (_rotation.y >= 180f)
                {
                    _rotation.y -= 360f;
                }

                if (_rotation.y > _lookAngle)
                {
                    _rotation.y = _lookAngle;
                }
                else if (_rotation.y < -_lookAngle)
                {
                    _rotation.y = -_lookAngle;
                }

                // Writes back all three angles, with only the yaw limited.
                _head.localEulerAngles = _rotation;
            }
            else
            {
                _head.forward = Vector3.Lerp(_head.forward, _defLookDir, _headTurnSpeed);
            }
        }
        else
        {
            _head.forward = Vector3.Lerp(_head.forward, _defLookDir, _headTurnSpeed);
        }
    }

    public void SetHitCount(int c)
    {
        HitCount = c;
    }

    public void SetHitTime(float t)
    {
        HitTime = t;
    }

    /// <summary>
    /// Any mood other than NEUTRAL or HAPPY falls through to the sad offsets and lines.
    /// </summary>
    public virtual void SetMood(Mood mood)
    {
        IsGreeted = true;
        
        if (mood == Mood.NEUTRAL)
        {
            _curBlinkOffset = _happyBlinkOffset;
            _curMouthOffset = _neutralMouthTalkOffset;

            _curText = NeutralText;
        }
        else if (mood == Mood.HAPPY)
        {
            _curBlinkOffset = _happyBlinkOffset;
            _curMouthOffset = _happyMouthTalkOffset;

            _curText = HappyText;
        }
        else
        {
            _curBlinkOffset = _sadBlinkOffset;
            _curMouthOffset = _sadMouthTalkOffset;
            
            _curText = SadText;
        }
    }

    /// <summary>
    /// An explicit text array overrides the current lines for this dialog only. _curText is not
    /// changed.
    /// </summary>
    public void StartDialog(string[] text = null)
    {
        _isTalking = true;

        if (text != null)
        {
            LobbyHandler.instance.StartDialog(_id, _head.position, text);
        }
        else
        {
            LobbyHandler.instance.StartDialog(_id, _head.position, _curText);
        }
    }

    /// <summary>
    /// Same as StartDialog, but calls the LobbyHandler overload that takes no head position.
    /// </summary>
    public void StartDialogNoLock(string[] text = null)
    {
        _isTalking = true;

        if (text != null)
        {
            LobbyHandler.instance.StartDialog(_id, text);
        }
        else
        {
            LobbyHandler.instance.StartDialog(_id, _curText);
        }
    }

    /// <summary>
    /// With IsMultipleGreeted, each use clears the greeting and replays the before-greeting lines.
    /// EndTalk then does not advance the after-greeting lines until SetMood or OnShaken greets the
    /// character again.
    /// </summary>
    public virtual void Use()
    {
        _isTalking = true;

        if (IsMultipleGreeted)
        {
            IsGreeted = false;

            _curText = BeforeGreetingText;
        }
        
        LobbyHandler.instance.StartDialog(_id, _head.position, _curText);
    }

    public Vector3 GetHintPosition()
    {
        return _hintPoint.position;
    }

    public bool CheckHintable()
    {
        return !IsHintBlocked;
    }

    /// <summary>
    /// Picks the lines for the next conversation. With three entries, _agTextId goes 0, 1, 2, 0 and
    /// so on.
    /// </summary>
    public virtual void EndTalk()
    {
        _isTalking = false;

        if (IsGreeted && AfterGreetingTexts.Length > 0)
        {
            _curText = AfterGreetingTexts[_agTextId].Text;

            _agTextId = (_agTextId + 1) % AfterGreetingTexts.Length;
        }
    }
    
    /// <summary>
    /// Any running mouth coroutine is stopped first so only one coroutine drives the mouth texture.
    /// </summary>
    public virtual void StartTalk()
    {
        if (IsMouthMoving)
        {
            StopTalk();

            _curMouthTime = Random.Range(_minMouthTime, _maxMouthTime);

            _mouthCtine = StartCoroutine(_onTalk());
        }
    }

    public virtual void StopTalk()
    {
        if (IsMouthMoving)
        {
            if (_mouthCtine != null)
            {
                StopCoroutine(_mouthCtine);
            }
            // Returns the mouth to the rest frame so it is not left open when speech stops.
            _mouthRenderer.material.mainTextureOffset = _curMouthOffset[0];
        }
    }

    /// <summary>
    /// Marks the character as greeted without changing _curText. The current lines play now, and
    /// after-greeting lines follow from the next EndTalk.
    /// </summary>
    public virtual void OnShaken()
    {
        if (!IsGreeted)
        {
            IsGreeted = true;
        }

        LobbyHandler.instance.StartDialog(_id, _head.position, _curText);
    }

    private System.Collections.IEnumerator _onTalk()
    {
        var t = 0f;
        var isOpened = false;

        while (t < 1f)
        {
            yield return null;

            // t is normalised progress through the current interval. With a 0.1 s interval at 60
            // fps, the mouth toggles about every 6 frames.
            t += Time.deltaTime / _curMouthTime;

            if (t > 1f)
            {
                t = 0f;

                _curMouthTime = Random.Range(_minMouthTime, _maxMouthTime);

                // isOpened starts false, so the first toggle shows the open frame at index 1.
                _mouthRenderer.material.mainTextureOffset = isOpened ?
                    _curMouthOffset[0] : _curMouthOffset[1];

                isOpened = !isOpened;
            }
        }
    }

    private System.Collections.IEnumerator _onBlink()
    {
        var t = 0f;
        var isOpened = false;

        while (t < 1f)
        {
            yield return null;

            t += Time.deltaTime / _curBlinkTime;

            if (t > 1f)
            {
                t = 0f;

                // Closes the eyes, then runs the nested iterator inline until they reopen. The
                // next interval is rolled only after the blink finishes.
                _eyesRenderer.material.mainTextureOffset = _curBlinkOffset[1];

                yield return _onBlinkBlink();

                _curBlinkTime = Random.Range(_minBlinkTime, _maxBlinkTime);
            }
        }
    }

    private System.Collections.IEnumerator _onBlinkBlink()
    {
        var t = 0f;

        while (t < 1f)
        {
            yield return null;

            t += Time.deltaTime / _blinkTime;

            // Restores the open-eye frame once the closed time has elapsed, which also ends the
            // loop.
            if (t >= 1f)
            {
                _eyesRenderer.material.mainTextureOffset = _curBlinkOffset[0];
            }
        }
    }
}
