using System.IO;
using NUnit.Framework;

public class UtilityTests : GameTest
{
    [Test]
    public void SerializerRoundTripsAndRejectsBadBytes()
    {
        var bytes = new[] { 1, 2 }.ToByteArray();

        Assert.That(bytes.FromByteArray<int[]>(), Is.EqualTo(new[] { 1, 2 }));
        Assert.That(((byte[])null).FromByteArray<string>(), Is.Null);
        Assert.That(() => new byte[] { 9, 9 }.FromByteArray<string>(), Throws.Exception.With.Message.StartsWith("Failed deserialization"));
    }

    [Test]
    public void DirectoryHackMakesTheFolderAndWarns()
    {
        var path = Path.Combine(Folder, "made", "here");

        DirectoryHack.CreateDirectory(path);

        Assert.That(Directory.Exists(path), Is.True);
        Assert.That(Output, Does.Contain("ZZZ Creating dir! Path:" + path));
    }
}
