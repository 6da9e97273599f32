/*
 * Base hintable object whose Use does nothing and whose hint position is the world origin unless a
 * subclass overrides them.
 */
using UnityEngine;

public class Item : MonoBehaviour, IHintable
{
    bool IsHintBlocked;

    public virtual void Use()
    {
        
    }

    public virtual Vector3 GetHintPosition()
    {
        return Vector3.zero;
    }

    public bool CheckHintable()
    {
        return !IsHintBlocked;
    }
}
