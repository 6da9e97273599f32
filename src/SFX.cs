/// <summary>
/// Names of the sound effects: item hit, right or wrong hand hit, and goal.
/// </summary>
public enum SFX {
    ITEM_HIT,
    HAND_HIT_RIGHT,
    HAND_HIT_WRONG,
    GOAL
}
