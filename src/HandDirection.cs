/// <summary>
/// The four directions a hand can point: right, left, up and down.
/// </summary>
public enum HandDirection {
    RIGHT,
    LEFT,
    UP,
    DOWN
}
