/*
 * Tests DataManager's save and load round trip and its string encryption. persistentDataPath
 * points at a temporary folder that each test creates and Dispose deletes.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class DataManagerTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "pokerapp-" + Guid.NewGuid().ToString("N"));

    public DataManagerTests()
    {
        Engine.Reset();
        Directory.CreateDirectory(folder);
        Application.persistentDataPath = folder;
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    [Fact]
    public void SavedDataLoadsBack()
    {
        DataManager.SaveData(new GameData { Username = "alice", Password = "secret1" }, "session.dat");

        GameData data = DataManager.LoadData("session.dat");

        Assert.Equal("alice", data.Username);
        Assert.Equal("secret1", data.Password);
    }

    [Fact]
    public void MissingOrCorruptFileGivesNull()
    {
        Assert.Null(DataManager.LoadData("session.dat"));

        // A truncated XML file, like a missing one, loads as null rather than throwing.
        File.WriteAllText(Path.Combine(folder, "session.dat"), "<GameData><Username>al");
        Assert.Null(DataManager.LoadData("session.dat"));
    }

    [Fact]
    public void EncryptThenDecryptGivesTheTextBack()
    {
        // With true, the output differs from the input, and each flag value must decrypt back to
        // the input with the same key.
        string hashed = DataManager.Encrypt("player one", "ENCRYPTION_KEY_PLACEHOLDER", true);
        Assert.NotEqual("player one", hashed);
        Assert.Equal("player one", DataManager.Decrypt(hashed, "ENCRYPTION_KEY_PLACEHOLDER", true));

        string plainKey = DataManager.Encrypt("player one", "0123456789abcdefghijklmn", false);
        Assert.Equal("player one", DataManager.Decrypt(plainKey, "0123456789abcdefghijklmn", false));
    }
}
