/*
 * Records the currently held item type and spawns prefabs by the item type's integer value, so the
 * array order must match the HeldItemType values.
 */
using UnityEngine;

public class InventoryHandler : MonoBehaviour
{
    [SerializeField] private GameObject[] _heldItemPrefabs;

    private HeldItemType _curHeldItem;

    public void Init()
    {
        _curHeldItem = HeldItemType.NONE;
    }

    public void SetCurrentHeldItem(HeldItemType item)
    {
        _curHeldItem = item;
    }

    public GameObject InstantiateHeldItem(HeldItemType item)
    {
        return Instantiate(_heldItemPrefabs[(int)item]);
    }
}
