/*
 * Lists the kinds of item that can be held, with NONE set to -1. The base component's Init moves
 * the item to its parent's origin.
 */
using UnityEngine;

public enum HeldItemType {
    NONE=-1,
    PIZZA,
    APPLE,
    BANANA,
    BOOK_RED,
    BOOK_BLUE,
    BOOK_YELLOW,
    TEAPOT,
    TEACUP,
    PEAR,
    CELL,
    MUG,
    DONUT,
}

public class HeldItem : MonoBehaviour {

    public virtual void Init() {
        var tr = transform;
        tr.localPosition = Vector3.zero;
        tr.localRotation = tr.rotation;
    }
}
