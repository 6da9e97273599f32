/*
 * A held item that applies its configured local rotation on Init. CheckControls starts a charge
 * when the mouse is pressed; on release, it throws from the item's position, removes the item and
 * destroys it.
 */
using UnityEngine;

public class ThrowableHeldItem : HeldItem {

    [SerializeField]
    Vector3 _rotation;

    bool _isActive;

    public override void Init() {
        base.Init();
        transform.localEulerAngles = _rotation;
        _isActive = true;
    }

    void Update() {
    }

    void CheckControls() {
        if(Input.GetMouseButtonDown(0)) {
            LobbyHandler.instance.ChargeHeldItem();
        }
        if(Input.GetMouseButtonUp(0)) {
            LobbyHandler.instance.ThrowHeldItem(transform.position);
            LobbyHandler.instance.RemoveItem();
            Destroy(gameObject);
        }
    }
}
