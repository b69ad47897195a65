/// <summary>
/// Requests sent from a table; each shares the value of the message that answers it.
/// </summary>
public enum PacketTypes : byte
{
    FOLD = MessageType.Fold,
    CHECK = MessageType.Check,
    CALL = MessageType.Call,
    RAISE = MessageType.Raise,
    BET = MessageType.Bet,
    TIMEBANK = MessageType.Timebank,
    POLLHANDID = MessageType.PollHandID,
    RESYNC = MessageType.ResyncTable,
    TOGGLERIT = MessageType.RunItTwiceToggle,
    SITOUT = MessageType.SitOutToggle,
    TOGGLESHOWHAND = MessageType.ShowHandToggle,
    TOGGLEPOSTBB = MessageType.PostBBToggle,
    TOGGLEFOLDCHECK = MessageType.FoldCheckToggle,
    REQUESTTABLEHANDHISTORY = MessageType.HandHistoryRequest
}
