/*
 * The first-person player of the lobby. The mouse turns the body and tilts the camera, the movement
 * keys walk it, and a ray from the camera finds the character or item in reach for the use hint.
 * Dialogs lock the camera, turning it to a point first where one is given; the copy of a held item
 * sits under the hold point.
 */
using System.Collections;
using UnityEngine;

public class Player : MonoBehaviour
{
    public Camera Camera;

    [SerializeField] private GameObject _titleCard;
    [SerializeField] private Transform _holdPoint;
    [SerializeField] private LayerMask _useLayer;

    private Transform _transform;
    private Transform _cameraT;

    private Character _lookChar;
    private Item _lookItem;

    private Coroutine _turnCtine;

    private Vector3 _defHoldPos;

    private bool _isTitle;
    private bool _isCameraLocked;

    private float _yaw;
    private float _pitch;

    private float _moveSpeed = 2.0f;
    private float _lookSpeed = 1.0f;
    private float _maxPitch = 80.0f;
    private float _useDistance = 2.5f;
    private float _turnTime = 0.5f;
    private float _chargeDist = 0.2f;

    public void Init()
    {
        _transform = transform;
        _cameraT = Camera.transform;

        _defHoldPos = _holdPoint.localPosition;

        _yaw = _transform.eulerAngles.y;
        _pitch = 0;

        _isTitle = true;
    }

    private void Update()
    {
        if (!_isTitle && !_isCameraLocked)
        {
            CheckMovement();
        }

        CheckLook();
    }

    private void CheckMovement()
    {
        _yaw += Input.GetAxis("Mouse X") * _lookSpeed;
        // Moving the mouse up looks up, which is a negative pitch.
        _pitch = Mathf.Clamp(_pitch - Input.GetAxis("Mouse Y") * _lookSpeed, -_maxPitch, _maxPitch);
        ApplyLook();

        // The body only turns about y, so its forward and right stay on the ground.
        Vector3 move = _transform.forward * Input.GetAxis("Vertical") + _transform.right * Input.GetAxis("Horizontal");
        _transform.position += move * _moveSpeed * Time.deltaTime;
    }

    private void ApplyLook()
    {
        _transform.localEulerAngles = new Vector3(0, _yaw, 0);
        _cameraT.localEulerAngles = new Vector3(_pitch, 0, 0);
    }

    private void CheckLook()
    {
        _lookChar = null;
        _lookItem = null;

        RaycastHit hit;
        if (Physics.Raycast(_cameraT.position, _cameraT.forward, out hit, _useDistance, _useLayer))
        {
            _lookChar = hit.collider.GetComponent<Character>();
            _lookItem = hit.collider.GetComponent<Item>();
        }

        // Icon 0 is the talk hint for a character, icon 1 the take hint for an item.
        if (_lookChar != null && _lookChar.CheckHintable())
        {
            LobbyHandler.instance.ShowHintUse(0, _lookChar.GetHintPosition());
        }
        else if (_lookItem != null && _lookItem.CheckHintable())
        {
            LobbyHandler.instance.ShowHintUse(1, _lookItem.GetHintPosition());
        }
        else
        {
            LobbyHandler.instance.HideHintUse();
        }
    }

    public void OnUseKeyPressed()
    {
        if (_lookChar != null)
        {
            _lookChar.Use();
        }
        else if (_lookItem != null)
        {
            _lookItem.Use();
        }
    }

    public void CloseTitleCard()
    {
        _isTitle = false;
        _titleCard.SetActive(false);
    }

    public void Activate()
    {
        gameObject.SetActive(true);
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);
    }

    public void SetHeldItem(GameObject item)
    {
        item.transform.parent = _holdPoint;
        item.GetComponent<HeldItem>().Init();
    }

    /// <summary>
    /// Pulls the hold point back as a wind-up; RemoveHeldItem puts it back.
    /// </summary>
    public void ChargeHeldItem()
    {
        _holdPoint.localPosition = _defHoldPos - Vector3.forward * _chargeDist;
    }

    public void RemoveHeldItem()
    {
        _holdPoint.localPosition = _defHoldPos;
    }

    public Vector3 GetLookDirection()
    {
        return _cameraT.forward;
    }

    public Vector3 GetCameraPosition()
    {
        return _cameraT.position;
    }

    public void LockCameraOnPoint(Vector3 point)
    {
        LockCameraOnPoint(point, _turnTime);
    }

    public void LockCameraOnPoint(Vector3 point, float time)
    {
        LockCamera();

        _turnCtine = StartCoroutine(_onTurn(point, time));
    }

    public void LockCamera()
    {
        StopTurn();

        _isCameraLocked = true;
    }

    /// <summary>
    /// Looking goes on from wherever the camera faces now.
    /// </summary>
    public void UnlockCamera()
    {
        StopTurn();

        _isCameraLocked = false;
    }

    private void StopTurn()
    {
        if (_turnCtine != null)
        {
            StopCoroutine(_turnCtine);
        }
    }

    private IEnumerator _onTurn(Vector3 point, float time)
    {
        Vector3 dir = (point - _cameraT.position).normalized;

        float fromYaw = _yaw;
        float fromPitch = _pitch;
        float toYaw = Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg;
        float toPitch = -Mathf.Asin(dir.y) * Mathf.Rad2Deg;

        float t = 0;
        while (t < 1)
        {
            yield return null;
            t += Time.deltaTime / time;

            // LerpAngle takes the shorter way round, e.g. from 350 to 10 through 0.
            _yaw = Mathf.LerpAngle(fromYaw, toYaw, t);
            _pitch = Mathf.Lerp(fromPitch, toPitch, t);
            ApplyLook();
        }
    }
}
