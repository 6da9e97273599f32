/// <summary>
/// The three hand rotation states: default, down and up.
/// </summary>
public enum HandRotation {
    DEFAULT,
    DOWN,
    UP
}
