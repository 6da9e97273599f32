/*
 * Drives one enemy hand. Init places it, picks a skin and a move time, and lifts it above its
 * resting spot. Show lowers it along a curve and notifies GameHandler when done. Each Move slides
 * the palm one unit from rest in a direction over the move time, sets its roll and finger bends,
 * and resizes its 2D collider to match. If the palm finishes that move before MoveBack is called,
 * GameHandler is told of a miss. MoveBack returns the palm to rest over half a second.
 */
using UnityEngine;
using System.Collections;

public class FoeHand : MonoBehaviour {
    /// <summary>
    /// Bounds for a random move time, used when Init receives a negative hitTime.
    /// </summary>
    private float _minMoveTime = 1.5f;
    private float _maxMoveTime = 3.5f;
    /// <summary>
    /// Show lowers the hand by _showDist units over _showTime seconds.
    /// </summary>
    private float _showTime = 1.0f;
    private float _showDist = 5.0f;
    private float _moveBackTime = 0.5f;
    private float _moveDist = 1.0f;

    /// <summary>
    /// Indexed by (int)HandDirection in Move. Each move offsets the palm by one of these vectors
    /// times _moveDist.
    /// </summary>
    private Vector3[] _directions = new Vector3[]
    {
        new Vector3(1.0f, 0, 0),
        new Vector3(-1.0f, 0, 0),
        new Vector3(0, 1.0f, 0),
        new Vector3(0, -1.0f, 0)
    };
    /// <summary>
    /// Index 0 holds the collider size for the default rotation and index 1 for a rotated palm. The
    /// bended set replaces this one when any finger is bent.
    /// </summary>
    private Vector2[] _defSizes = new Vector2[]
    {
        new Vector2(0.4f, 0.5f),
        new Vector2(1.3f, 0.15f)
    };
    private Vector2[] _bendedSizes = new Vector2[]
    {
        new Vector2(0.4f, 0.5f),
        new Vector2(1.0f, 0.25f)
    };
    /// <summary>
    /// X offset of the collider from its anchor point while any finger is bent.
    /// </summary>
    private float _bendedColZDelta = 0.05f;

    [SerializeField]
    private SkinnedMeshRenderer _armRenderer;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private Transform _palm;
    [SerializeField]
    private Transform _colliderT;
    [SerializeField]
    private Transform _colliderPoint;
    [SerializeField]
    private AnimationCurve _showCurve;

    [SerializeField]
    private Material[] _mats;

    private Vector3 _showFromPos;
    private Vector3 _showToPos;

    private Transform _transform;
    private BoxCollider2D _collider;

    private HandRotation _curHandRotation;
    private HandDirection _curHandDir;

    /// <summary>
    /// The last bend state sent to the animator for each finger, so only changes trigger a
    /// crossfade.
    /// </summary>
    private bool[] _bendedFingers = new bool[4];

    private bool _isMoving;
    private bool _isMovingBack;
    private Vector3 _movePos;
    private float _moveT;
    private Vector3 _defPos;
    private Vector3 _defRot;

    private float _moveTime;

    private Vector2[] _curSizes;

    private float _curColZDelta;

    private bool _isRandomMoveTime;

    /// <summary>
    /// A negative hitTime makes each Move draw a new random duration. skinId 0 to 4 selects a fifth
    /// of the first material's texture at offset 0.2 times the id (3 gives 0.6). An id of 5 or more
    /// uses the second material, and a negative id keeps the current material.
    /// </summary>
    public void Init(Transform parent, Vector3 pos, float hitTime, int skinId = -1)
    {
        _transform = transform;
        _transform.parent = parent;
        _transform.localPosition = pos;

        _collider = _colliderT.GetComponent<BoxCollider2D>();

        if (skinId >= 0)
        {
            if (skinId < 5)
            {
                _armRenderer.material = _mats[0];
                _armRenderer.material.mainTextureOffset = new Vector2(0.2f * skinId, 0);
            }
            else
            {
                _armRenderer.material = _mats[1];
                _armRenderer.material.mainTextureOffset = Vector2.zero;
            }
        }

        if (hitTime < 0)
        {
            _isRandomMoveTime = true;
            _moveTime = Random.Range(_minMoveTime, _maxMoveTime);
        }
        else _moveTime = hitTime;

        // The rest pose is captured before the hand is lifted, so _defPos is the palm's world
        // position at its final placement. Show must bring the hand back there for Move to line
        // up.
        _defPos = _palm.position;
        _defRot = _palm.localEulerAngles;
        _curHandRotation = HandRotation.DEFAULT;
        _showToPos = _transform.position;
        _showFromPos = _transform.position + Vector3.up * _showDist;
        _transform.position = _showFromPos;
    }

    private void Update()
    {
        CheckMovement();
    }

    private void CheckMovement()
    {
        // Moving back takes precedence over moving. Both advance _moveT from 0 to 1 and snap to
        // the end point when finished.
        if (_isMovingBack)
        {
            _moveT += Time.deltaTime / _moveBackTime;

            if (_moveT > 1)
            {
                _moveT = 1;
                _isMovingBack = false;
                _palm.position = _defPos;
                return;
            }
            else
            {
                _palm.position = Vector3.Lerp(_movePos, _defPos, _moveT);
            }
        }
        else if (_isMoving)
        {
            // If the palm completes this move before MoveBack is called, GameHandler.OnMiss is
            // reported once and movement stops.
            _moveT += Time.deltaTime / _moveTime;

            if (_moveT > 1)
            {
                _moveT = 1;
                _isMoving = false;
                _palm.position = _movePos;
                GameHandler.instance.OnMiss();
                // The early return skips the collider update for this frame.
                return;
            }
            else
            {
                _palm.position = Vector3.Lerp(_defPos, _movePos, _moveT);
            }
        }
        // Runs every frame, even when idle, keeping the collider on the palm point plus the
        // bent-finger offset.
        _colliderT.position = _colliderPoint.position + Vector3.right * _curColZDelta;
    }

    /// <summary>
    /// Passing true forces the bent sizes. Passing false picks them only if some finger is bent;
    /// otherwise it uses the default sizes and no offset.
    /// </summary>
    private void SetBendedCollider(bool state)
    {
        if (state)
        {
            _curColZDelta = _bendedColZDelta;
            _curSizes = _bendedSizes;
        }
        else
        {
            for(int i = 0; i < _bendedFingers.Length; i++)
            {
                if(_bendedFingers[i])
                {
                    _curColZDelta = _bendedColZDelta;
                    _curSizes = _bendedSizes;
                    return;
                }
            }
            _curColZDelta = 0;
            _curSizes = _defSizes;
        }
    }

    public void Show()
    {
        StartCoroutine(_onShow());
    }    

    public void Move(HandDirection dir, HandRotation rot, bool[] bfingers)
    {
        _isMoving = true;
        _curHandDir = dir;
        _curHandRotation = rot;
        // The target is fixed relative to the rest position. For example, direction index 2 gives
        // one unit up.
        _movePos = _defPos + _directions[(int)dir] * _moveDist;
        _moveT = 0;

        if(_isRandomMoveTime)
        {
            _moveTime = Random.Range(_minMoveTime, _maxMoveTime);
        }

        // Fingers update only when an animator is assigned, and bfingers must have at most four
        // entries. Finger i crossfades on animator layer i.
        if(_animator != null)
        {
            for (int i = 0; i < bfingers.Length; i++)
            {
                if (_bendedFingers[i] != bfingers[i])
                {
                    _bendedFingers[i] = bfingers[i];
                    if (_bendedFingers[i])
                    {
                        _animator.CrossFade("Finger" + i + "@Bend", 0.1f, i);
                    }
                    else
                    {
                        _animator.CrossFade("Finger" + i + "@Unbend", 0.1f, i);
                    }                    
                }
            }
        }

        // Called after the finger states are stored so the collider sizes reflect the new bends.
        SetBendedCollider(false);
        if(rot == HandRotation.DEFAULT)
        {
            _palm.localEulerAngles = _defRot;
            _collider.size = _curSizes[0];
        }
        else
        {
            // Vertical and horizontal moves use opposite signs for the same rotation. DOWN pitches
            // the palm by -90 degrees on an up or down move but by +90 degrees on a left or right
            // move.
            if(dir == HandDirection.DOWN || dir == HandDirection.UP)
            {
                if(rot == HandRotation.DOWN)
                {
                    _palm.localEulerAngles = _defRot + Vector3.right * -90;
                    _collider.size = _curSizes[1];
                }
                else
                {
                    _palm.localEulerAngles = _defRot + Vector3.right * 90;
                    _collider.size = _curSizes[1];
                }
            }
            else
            {
                if (rot == HandRotation.DOWN)
                {
                    _palm.localEulerAngles = _defRot + Vector3.right * 90;
                    _collider.size = _curSizes[1];
                }
                else
                {
                    _palm.localEulerAngles = _defRot + Vector3.right * -90;
                    _collider.size = _curSizes[1];
                }
            }
        }
    }

    public void MoveBack()
    {
        _isMoving = false;
        _isMovingBack = true;
        // Starts from wherever the palm is now, so calling MoveBack mid-move returns from the
        // partial position.
        _movePos = _palm.position;
        _moveT = 0;
    }

    public HandRotation GetRotation()
    {
        return _curHandRotation;
    }

    private IEnumerator _onShow()
    {
        float t = 0;
        while(t < 1)
        {
            yield return null;
            t += Time.deltaTime / _showTime;

            // Clamping keeps the curve from being evaluated past 1 on the last frame.
            if (t > 1) t = 1;

            _transform.position = _showFromPos + (_showToPos - _showFromPos) * _showCurve.Evaluate(t);
        }

        GameHandler.instance.OnHandsShown();
    }
}
