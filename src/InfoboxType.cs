/// <summary>
/// Kinds of notice an info box shows: success, error or information.
/// </summary>
public enum InfoboxType
{
    Success,
    Error,
    Information
}
