/*
 * XML-serialized pair of remembered login strings.
 */
using System;

[Serializable]
public class GameData
{
    public string Username, Password;
}
