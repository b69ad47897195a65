/*
 * One hand-history line. The first constructor sets GameTime and leaves Hand null, and the second
 * sets Hand and leaves GameTime default.
 */
using System;

public class HandEvent
{
    public HandEvent(string issuer, string action, DateTime gameTime)
    {
        Issuer = issuer;
        Event = action;
        GameTime = gameTime;
    }

    public HandEvent(string issuer, string hand, string description)
    {
        Issuer = issuer;
        Hand = hand;
        Event = description;
    }

    public string Issuer { get; set; }
    public string Event { get; set; }
    public string Hand { get; set; }
    public DateTime GameTime { get; set; }
}
