/*
 * Checks the shipped Resources data and the aim thumbstick. Decrypted runs a file beside the test
 * assembly through CompressionManager.Decrypt and reads the bytes as ASCII JSON, which LitJson
 * maps into the award and level lists the panels read: ids 0 to 25, and levels 1 to 40 with only
 * level 1 unlocked. The touch test drags the stick and steps, then expects a piece to be fired
 * only on release, with the stick back at zero.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameDataTests : EngineTest
{
    static string Decrypted(string file)
    {
        byte[] bytes = CompressionManager.Decrypt(File.ReadAllBytes(Path.Combine(System.AppContext.BaseDirectory, "Resources", file)));
        return System.Text.Encoding.ASCII.GetString(bytes);
    }

    [Fact]
    public void ShippedFilesDecryptIntoTheAwardsAndLevelsThePanelsRead()
    {
        AwardsJSON awards = LitJson.JsonMapper.ToObject<AwardsJSON>(Decrypted("Awards.bytes"));
        Assert.Equal(Enumerable.Range(0, 26), awards.AwardElements.Select(a => a.Id));
        Assert.All(awards.AwardElements, a => Assert.False(string.IsNullOrEmpty(a.Header + a.Text + a.Icon)));

        Levels levels = LitJson.JsonMapper.ToObject<Levels>(Decrypted("Levels.bytes"));
        Assert.Equal(Enumerable.Range(1, 40), levels.LevelElements.Select(l => l.Level));
        Assert.Equal(new[] { 1 }, levels.LevelElements.Where(l => !l.Locked).Select(l => l.Level));
        Assert.Equal("Level01", levels.LevelElements[0].Name);
    }

    [Fact]
    public void DecryptGivesNullOrEmptyOnBadInput()
    {
        Assert.Null(CompressionManager.Decrypt(new byte[] { 1, 2, 3 }));
        Assert.Null(CompressionManager.Decrypt(System.Text.Encoding.ASCII.GetBytes("bm90IGJ6aXA=")));
        // The string overload answers unreadable text with an empty string, where the byte
        // overload gives null.
        Assert.Equal(string.Empty, CompressionManager.Decrypt("%%%"));
    }

    [Fact]
    public void AimStickShootsWhereItAimedOnRelease()
    {
        Host.Start("android", null, null, TextWriter.Null);
        Engine.Load(2);
        Engine.Step(3);
        GameObject aim = GameObject.Find("AimThumbStick");
        UICamera.Drag(aim, new Vector2(100, 0));
        Engine.Step(2);
        Assert.Empty(GameLogic.Singleton.playerEntity.PieceList);
        UICamera.Release(aim);
        Assert.Single(GameLogic.Singleton.playerEntity.PieceList);
        Assert.Equal(Vector2.zero, aim.GetComponent<UIJoystick>().position);
    }
}
