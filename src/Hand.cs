/*
 * Drives the player's hand: mouse movement slides the palm inside a clamped box, Q, W, E and Space
 * bend fingers, and holding the left mouse button turns the hand down. Each physics step casts a
 * 2D box from the collider's previous position along the last frame's movement. A contact is
 * reported to GameHandler.OnHit with the hit point, side, rotation and finger flags. After
 * MoveBack, the palm eases back to its rest spot, pauses, and then calls
 * GameHandler.OnFoeHandBack. Init must run before Show, which slides the hand in and then enables
 * input.
 */
using UnityEngine;
using System.Collections;

public class Hand : MonoBehaviour {
	[SerializeField]
	private Transform _palm;
	[SerializeField]
	private ArmBend _armBend;
	[SerializeField]
	private SkinnedMeshRenderer _armRenderer;
	[SerializeField]
	private Animator _animator;
	[SerializeField]
	private LayerMask _collisionLayer;
	[SerializeField]
	private Transform _collider;
	[SerializeField]
	private AnimationCurve _showCurve;
	[SerializeField]
	private Material[] _mats;

	private Vector3[] _defVertDirs;
	private Vector3[] _turnedVertDirs;
	private Transform _transform;
	private HandRotation _curHandRotation;
	private Vector3 _showFromPos;
	private Vector3 _showToPos;
	private Ray _ray;
	/// <summary>
	/// This is a one-slot buffer, so BoxCast stores at most one contact, which OnHit reads.
	/// </summary>
	private RaycastHit2D[] _hits;
	private ContactFilter2D _filter;
	private Vector3 _pos;
	private Vector3 _prevPos;
	private Vector3 _prevColPos;
	private Vector3 _dir;
	private float _dist;
	private Vector3 _touchDir;
	private Vector3 _curHalfExtents;
	private Vector2[] _curSizes;
	private Vector3 _throwbackDir;
	private float _curThrowbackForce;
	private bool _isThrowbacking;
	private float _throwbackT;
	private Vector3 _throwbackStartPos;
	private Vector3 _defPalmPos;
	private Vector3 _defPalmRot;
	private bool _isActive;
	private bool _isPaused;
	private bool _isTutorial;
	private WaitForSeconds _movePauseWait;

	private float _showTime = 1f;
	private float _showDist = 5f;
	private float _movePauseTime = 0.5f;
	private float _throwbackTime = 0.5f;
	private float _rayDist = 0.03f;
	
	private float XSensitivity = 0.02f;
	private float YSensitivity = 0.02f;
	/// <summary>
	/// Box sizes for the upright hand (index 0) and the turned-down hand (index 1). Bending any
	/// finger widens the short side from 0.15 to 0.3.
	/// </summary>
	private Vector2[] _defSizes = {new Vector2(0.15f, 0.5f), new Vector2(0.5f, 0.15f)};
	private Vector2[] _bendedSizes = {new Vector2(0.3f, 0.5f), new Vector2(0.5f, 0.3f)};
	/// <summary>
	/// Half-width and half-height of the area the palm may move in.
	/// </summary>
	private Vector2 _screenCorner = new Vector2(4f, 2f);
	private float _bendedColZ = 0.08f;
	private bool[] _bendedFingers = new bool[4];

	public void Init (int skinId) {
		_transform = transform;
		_movePauseWait = new WaitForSeconds(_movePauseTime);
		_hits = new RaycastHit2D[1];
		_filter = new ContactFilter2D();
		_filter.SetLayerMask(_collisionLayer);
		_armBend.SetZRotation (0f);
		_defPalmPos = _palm.localPosition;
		_defPalmRot = _palm.localEulerAngles;

		// Skins 0 to 4 share one texture strip with slots 0.2 wide, so skin 3 uses offset 0.6.
		// Higher ids use the second material without an offset.
		if (skinId < 5) {
			_armRenderer.material = _mats[0];
			_armRenderer.material.mainTextureOffset = new Vector2(0.2f * skinId, 0f);
		} else {
			_armRenderer.material = _mats[1];
			_armRenderer.material.mainTextureOffset = Vector2.zero;
		}

		_curHandRotation = HandRotation.DEFAULT;
		_curSizes = _defSizes;
		_prevPos = _palm.position;
		_prevColPos = _collider.position;
		_showToPos = _transform.position;
		// The hand starts 5 units to the right and slides to its placed position in _onShow.
		_showFromPos = _transform.position + Vector3.right * _showDist;
		_transform.position = _showFromPos;
	}

	private void FixedUpdate () {
		// No casts run while the hand is returning, so the same contact is not reported again.
		if (!_isThrowbacking) {
			CheckCollision();
		}
	}

	private void Update () {
		if (_isActive) {
			if (!_isPaused) {
				CheckMovement ();
			}
			// Finger keys and rotation stay live while paused; only movement stops.
			CheckControls();
		}
	}

	private void CheckMovement () {
		_prevPos = _palm.position;
		_prevColPos = _collider.position;

		if (_isThrowbacking) {
			// With a 0.5 s throwback, t grows by twice deltaTime and reaches 1 after about half a
			// second. The hand then pauses, and _onMovePause resumes it.
			_throwbackT += Time.deltaTime / _throwbackTime;
			if (_throwbackT > 1f) {
				_throwbackT = 1f;
				_isThrowbacking = false;
				_isPaused = true;
				StartCoroutine(_onMovePause());
			}
			_palm.localPosition = Vector3.Lerp (_throwbackStartPos, _defPalmPos, _throwbackT);
		} else {
			// Mouse deltas are scaled by 0.02, so an axis value of 10 moves the palm 0.2 units.
			float xInput = Input.GetAxis("Mouse X") * XSensitivity;
			float yInput = Input.GetAxis("Mouse Y") * YSensitivity;
			_pos = _prevPos + new Vector3(xInput, yInput);
			_pos.z = _palm.position.z;

			// The horizontal range is centred on x = 1000, keeping the palm between 996 and 1004;
			// vertically it stays between -2 and 2.
			if (_pos.x > 1000f + _screenCorner.x) {
				_pos.x = 1000f + _screenCorner.x;
			} else if (_pos.x < 1000f - _screenCorner.x) {
				_pos.x = 1000f - _screenCorner.x;
			}

			if (_pos.y > _screenCorner.y) {
				_pos.y = _screenCorner.y;
			} else if (_pos.y < -_screenCorner.y) {
				_pos.y = -_screenCorner.y;
			}

			_palm.position = _pos;
		}

		// The distance and direction of this frame's step feed the next FixedUpdate box cast and
		// MoveBack.
		_dist = Vector3.Distance(_palm.position, _prevPos);
		_dir = (_palm.position - _prevPos).normalized;
	}

	private void CheckControls () {
		if (Input.GetKeyDown (KeyCode.Space)) {
			// Each finger animates on its own animator layer, whose number matches its index in
			// _bendedFingers.
			_animator.CrossFade("Finger0@Bend", 0.1f, 0);
			_bendedFingers[0] = true;
			SetBendedCollider(true);
		}
		if (Input.GetKeyUp (KeyCode.Space)) {
			_animator.CrossFade("Finger0@Unbend", 0.1f, 0);
			_bendedFingers[0] = false;
			SetBendedCollider(false);
		}

		if (Input.GetKeyDown (KeyCode.E)) {
			_animator.CrossFade("Finger1@Bend", 0.1f, 1);
			_bendedFingers[1] = true;
			SetBendedCollider(true);
		}
		if (Input.GetKeyUp (KeyCode.E)) {
			_animator.CrossFade("Finger1@Unbend", 0.1f, 1);
			_bendedFingers[1] = false;
			SetBendedCollider(false);
		}

		if (Input.GetKeyDown (KeyCode.W)) {
			_animator.CrossFade("Finger2@Bend", 0.1f, 2);
			_bendedFingers[2] = true;
			SetBendedCollider(true);
		}
		if (Input.GetKeyUp (KeyCode.W)) {
			_animator.CrossFade("Finger2@Unbend", 0.1f, 2);
			_bendedFingers[2] = false;
			SetBendedCollider(false);
		}

		if (Input.GetKeyDown (KeyCode.Q)) {
			_animator.CrossFade("Finger3@Bend", 0.1f, 3);
			_bendedFingers[3] = true;
			SetBendedCollider(true);
		}
		if (Input.GetKeyUp (KeyCode.Q)) {
			_animator.CrossFade("Finger3@Unbend", 0.1f, 3);
			_bendedFingers[3] = false;
			SetBendedCollider(false);
		}

		// Holding the left button turns the palm 90 degrees down and rotates the arm bend to
		// match; releasing it restores both.
		if (_curHandRotation == HandRotation.DEFAULT) {
			if (Input.GetMouseButtonDown (0)) {
				_curHandRotation = HandRotation.DOWN;
				_palm.localEulerAngles = _defPalmRot + Vector3.right * 90f;
				_armBend.SetZRotation (90f);
			}
		}

		if (_curHandRotation != HandRotation.DEFAULT) {
			if (Input.GetMouseButtonUp(0) && _curHandRotation == HandRotation.DOWN || Input.GetMouseButtonUp(1) && _curHandRotation == HandRotation.UP) {
				_curHandRotation = HandRotation.DEFAULT;
				_palm.localEulerAngles = _defPalmRot;
				_armBend.SetZRotation (0f);
			}
		}
	}

	private void CheckCollision () {
		// The cast starts from last frame's collider position and follows the movement, so a fast
		// move cannot skip past the foe hand. The box size follows both the rotation and the bent
		// fingers.
		int res = Physics2D.BoxCast(_prevColPos, _curHandRotation == HandRotation.DEFAULT ? _curSizes[0] : _curSizes[1], 0f, _dir, _filter, _hits, _dist);
		if (res > 0) {
			OnHit ();
		}
	}

	private void SetBendedCollider (bool state) {
		Vector3 col;
		// Releasing one finger keeps the bent collider while any other finger is still bent. Only
		// when all four are straight does the collider return to z = 0 and the default sizes.
		if (state) {
			col = _collider.localPosition;
			col.z = _bendedColZ;
			_collider.localPosition = col;
			_curSizes = _bendedSizes;
		} else {
			for (int i = 0; i < _bendedFingers.Length; i++) {
				if (_bendedFingers[i]) {
					col = _collider.localPosition;
					col.z = _bendedColZ;
					_collider.localPosition = col;
					_curSizes = _bendedSizes;
					return;
				}
			}

			col = _collider.localPosition;
			col.z = 0;
			_collider.localPosition = col;
			_curSizes = _defSizes;
		}
	}

	private void OnHit () {
		HandDirection dir = HandDirection.DOWN;
		// The surface normal of the contact is mapped to a side; a normal that matches none of
		// them is logged and reported as DOWN.
		if (_hits[0].normal.x == 1 && _hits[0].normal.y == 0) {
			dir = HandDirection.RIGHT;
		} else if (_hits[0].normal.x == 0 && _hits[0].normal.y == -1) {
			dir = HandDirection.DOWN;
		} else if (_hits[0].normal.x == -1 && _hits[0].normal.y == -0) {
			dir = HandDirection.LEFT;
		} else if (_hits[0].normal.x == 0 && _hits[0].normal.y == 1) {
			dir = HandDirection.UP;
		} else {
			Debug.Log("ERROR!");
		}
		// The hit point keeps the palm's depth, because the 2D cast has no z.
		GameHandler.instance.OnHit (new Vector3(_hits[0].point.x, _hits[0].point.y, _palm.position.z), dir, _curHandRotation, _bendedFingers);
	}

	public void Unpause () {
		_isPaused = false;
	}

	public void Show (bool isTutorial) {
		_isActive = false;
		_isTutorial = isTutorial;
		StartCoroutine(_onShow());
	}

	/// <summary>
	/// Input is off during the slide, and in the tutorial the hand stays paused after it until
	/// Unpause.
	/// </summary>
	private IEnumerator _onShow () {
		float t = 0f;
		while (t < 1f) {
			yield return null;
			t += Time.deltaTime / _showTime;
			if (t > 1f) {
				t = 1f;
			}
			_transform.position = _showFromPos + (_showToPos - _showFromPos) * _showCurve.Evaluate(t);
		}
		_isActive = true;
		if (_isTutorial) {
			_isPaused = true;
		}
	}

	public void MoveBack () {
		_isThrowbacking = true;
		_throwbackT = 0f;
		// This snaps the palm to where it was before the last step. _throwbackStartPos then
		// records that spot in local space as the start of the lerp back.
		_palm.position = _prevPos;
		_throwbackDir = -_dir;
		_throwbackStartPos = _palm.localPosition;
	}

	/// <summary>
	/// Half a second after returning, movement resumes and the foe gets its next move.
	/// </summary>
	private IEnumerator _onMovePause () {
		yield return _movePauseWait;
		_isPaused = false;
		GameHandler.instance.OnFoeHandBack();
	}
}
