/*
 * Animates a background each frame. It scrolls the main texture diagonally at 1.7 units per second
 * and rocks the object about z within plus or minus 10 degrees, completing one full swing about
 * every 3.1 seconds.
 */
using UnityEngine;

public class GameBackground : MonoBehaviour {
    private float _rotationSpeed = 1.0f;
    private float _shakeSpeed = 2.0f;
    private float _shakeAngle = 10.0f;
    private float _speed = 1.7f;

    private Transform _transform;
    private MeshRenderer _renderer;

    private float _angle;
    private float _shakeRotation;
    private float _curOffset;
    
    private void Start()
    {
        _transform = transform;
        _renderer = GetComponent<MeshRenderer>();
        _angle = 0;
        _shakeRotation = 0;
        _curOffset = 0;
    }

    private void Update()
    {
        Animate();
    }

    private void Animate()
    {
        _curOffset += Time.deltaTime * _speed;
        _angle += _rotationSpeed * Time.deltaTime;
        // Reading renderer.material gives this object its own material instance, so the scroll
        // does not affect other objects sharing it.
        _renderer.material.SetTextureOffset("_MainTex", new Vector2(_curOffset, _curOffset));


        _shakeRotation += _shakeSpeed * Time.deltaTime;
        _transform.localEulerAngles = new Vector3(0, 0, _shakeAngle * Mathf.Sin(_shakeRotation));
    }
}
