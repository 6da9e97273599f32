/// <summary>
/// The three mood values: neutral, happy and sad.
/// </summary>
public enum Mood {
    NEUTRAL,
    HAPPY,
    SAD
}
