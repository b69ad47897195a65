/// <summary>
/// Stages of a hand in dealing order, plus Pause, in one byte.
/// </summary>
public enum TableState : byte
{
    Pause,
    PreFlop,
    Flop,
    Turn,
    River,
    Showdown
}
