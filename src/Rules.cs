/// <summary>
/// Game rules by byte value; SeatController deals 2, 4 or 5 cards for them.
/// </summary>
public enum Rules : byte
{
    Holdem = 0,
    Omaha4 = 1,
    Omaha5 = 2
}
