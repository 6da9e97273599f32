/*
 * Wraps a string array so Unity can serialize lists of text lines nested inside another array.
 */
using UnityEngine;

[System.Serializable]
public class TextArray {
    public string[] Text;
}
