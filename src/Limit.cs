/// <summary>
/// Betting limit of a table, one byte: no limit or pot limit.
/// </summary>
public enum Limit : byte
{
    NoLimit = 0,
    PotLimit = 1
}
