/*
 * Each frame after animation, in edit mode too, swings every bone's negative right axis toward the
 * target by the matching weight, then rewrites its Euler angles.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ArmBend : MonoBehaviour {
    [SerializeField]
    private Transform _target;
    [SerializeField]
    private Transform[] _bones;
    [SerializeField]
    private float[] _weights;

    private Vector3 _targetDir;
    private Vector3 _curDir;
    private Vector3 _rot;

    private float _zAngle;    

    private void LateUpdate()
    {
        SetBoneDirections();
    }

    private void SetBoneDirections()
    {
        for (int i = 0; i < _bones.Length; i++)
        {
            _targetDir = (_target.position - _bones[i].position).normalized;
            // A weight of 0 keeps the current axis and 1 aims fully at the target. Because the
            // lerp is unclamped, other weights overshoot.
            _curDir = Vector3.LerpUnclamped(-_bones[i].right, _targetDir, _weights[i]);
            _bones[i].right = -_curDir;
            _rot = _bones[i].eulerAngles;
            _rot.x += 180;
            _rot.z = -_rot.z;
            _bones[i].eulerAngles = _rot;
        }
    }

    public void SetZRotation(float zAngle)
    {
        _zAngle = zAngle;
    }
}
