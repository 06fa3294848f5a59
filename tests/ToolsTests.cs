/*
 * Unit tests of helpers that need no running scene: SSTools dictionary reads and encryption, the
 * MiniJSONSS Json round trip, achievement progress, and SSChunkList storage.
 */
using System.Collections;
using System.Collections.Generic;
using MiniJSONSS;
using Xunit;

public class ToolsTests {
    [Fact]
    public void DictReadsTakeAnyNumberAndDefaultWhenMissing() {
        Dictionary<string, object> d = new Dictionary<string, object> {
            { "long", 5L }, { "double", 2.5 }, { "int", 3 }, { "true", true }, { "one", 1L }, { "text", "x" }
        };
        // Integer reads accept both long and int, and bools accept 1L; missing keys give 0, false
        // or an empty string.
        Assert.Equal(5, SSTools.GetDictInt("long", d));
        Assert.Equal(3, SSTools.GetDictInt("int", d));
        Assert.Equal(2.5f, SSTools.GetDictFloat("double", d));
        Assert.True(SSTools.GetDictBool("true", d));
        Assert.True(SSTools.GetDictBool("one", d));
        Assert.Equal("x", SSTools.GetDictString("text", d));
        Assert.Equal(0, SSTools.GetDictInt("missing", d));
        Assert.Equal(0f, SSTools.GetDictFloat("missing", d));
        Assert.False(SSTools.GetDictBool("missing", d));
        Assert.Equal(string.Empty, SSTools.GetDictString("missing", d));
        // The reads also take a typed Dictionary<string, int>.
        Assert.Equal(4, SSTools.GetDictInt("a", new Dictionary<string, int> { { "a", 4 } }));
    }

    [Fact]
    public void DecryptNeedsTheSameKeyAndIv() {
        // The IV is an MD5 digest of 16 bytes; a wrong key must not give the plain text back, bad
        // base64 gives null, and a 3-byte IV makes Encrypt return null.
        byte[] iv = SSTools.GetMD5("serial");
        string secret = SSTools.Encrypt("{\"XP\":1}", "SSdevice", iv);
        Assert.Equal("{\"XP\":1}", SSTools.Decrypt(secret, "SSdevice", iv));
        Assert.NotEqual("{\"XP\":1}", SSTools.Decrypt(secret, "SSother", iv));
        Assert.Null(SSTools.Decrypt("not base64!", "SSdevice", iv));
        Assert.Null(SSTools.Encrypt("x", "SSdevice", new byte[3]));
        Assert.Null(SSTools.GetBytes("not base64!"));
    }

    [Fact]
    public void JsonGivesLongDoubleAndNestedCollections() {
        Dictionary<string, object> save = new Dictionary<string, object> {
            { "f", 0.4f }, { "i", 7 }, { "s", "a\"b\\c 加载" }, { "b", false }, { "n", null },
            { "ints", new Dictionary<string, int> { { "TJ", 3 } } }, { "list", new List<int> { 1, -1 } }
        };
        // Numbers come back as long and double, so 0.4f is compared only to 5 places; nested
        // dictionaries hold longs, lists become List<object>, and malformed input gives null.
        Dictionary<string, object> back = (Dictionary<string, object>)Json.Deserialize(Json.Serialize(save));
        Assert.Equal(0.4, (double)back["f"], 5);
        Assert.Equal(7L, back["i"]);
        Assert.Equal("a\"b\\c 加载", back["s"]);
        Assert.Equal(false, back["b"]);
        Assert.Null(back["n"]);
        Assert.Equal(3L, ((IDictionary)back["ints"])["TJ"]);
        Assert.Equal(new List<object> { 1L, -1L }, back["list"]);
        Assert.Null(Json.Deserialize("{broken"));
    }

    [Fact]
    public void AchievementProgressOnlyGrowsAndLoadReplacesIt() {
        AchievementManager a = new AchievementManager();
        a.SetProgress("xp", 50);
        // Progress only rises, so 20 leaves 50, and false stores nothing; DeSerialize replaces the
        // progress rather than merging it.
        a.SetProgress("xp", 20);
        a.SetProgress("done", false);
        Assert.Equal(new Dictionary<string, int> { { "xp", 50 } }, a.Serialize());

        a.DeSerialize(new Dictionary<string, object> { { "photo", 1L } });
        Assert.Equal(new Dictionary<string, int> { { "photo", 1 } }, a.Serialize());
        a.Clear();
        Assert.Empty((IDictionary)a.Serialize());
    }

    [Fact]
    public void ChunkListKeepsRunsAndDropsTheFarthestChunk() {
        // The test treats chunks as spans of ten indices, at most two kept: indices 5 to 19 fill
        // chunks 0 and 10, and from 12 the run spans 5 to 19.
        SSChunkList<string> rows = new SSChunkList<string>(2, 10);
        for (int i = 5; i < 20; i++) rows[i] = "r" + i;
        Assert.Equal(5, rows.GetMinIndex(12));
        Assert.Equal(19, rows.GetMaxIndex(12));
        Assert.Null(rows[4]);
        rows[24] = "r24";  // a third chunk drops the first, the farthest
        // Writing 24 opens chunk 20 and drops chunk 0, the farthest, so index 5 is empty and the
        // run from 12 starts at 10.
        Assert.Null(rows[5]);
        Assert.Equal(10, rows.GetMinIndex(12));
        Assert.Equal("r24", rows[24]);
    }
}
