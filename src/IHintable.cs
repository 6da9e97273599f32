/*
 * Contract for objects that report whether a hint applies and where the hint should appear.
 */
using UnityEngine;

public interface IHintable {
    bool CheckHintable();
    Vector3 GetHintPosition();
}
