/*
 * Checks that MYdes round-trips strings, including Chinese text, and files, and that its file
 * methods throw FileNotFoundException for a missing source.
 */
using System;
using System.IO;
using countdown;
using Xunit;

public class MYdesTests
{
    [Fact]
    public void EncryptThenDecryptGivesTheStringBack()
    {
        string secret = new MYdes().Encrypt("select * from t where b = '中文'");
        Assert.NotEqual("select * from t where b = '中文'", secret);
        Assert.Equal("select * from t where b = '中文'", new MYdes().Decrypt(secret));
    }

    [Fact]
    public void FilesRoundTripToADestinationAndInPlace()
    {
        string plain = Path.GetTempFileName(), coded = Path.GetTempFileName();
        File.WriteAllText(plain, "zjk");
        var des = new MYdes();
        // With two paths the result is written to the second; with one path the file is rewritten
        // in place. The steps cross these forms, so each must read what the other writes.
        des.EncryptFile(plain, coded);
        Assert.NotEqual("zjk", File.ReadAllText(coded));
        des.DecryptFile(coded);
        Assert.Equal("zjk", File.ReadAllText(coded));
        des.EncryptFile(plain);
        des.DecryptFile(plain, coded);
        Assert.Equal("zjk", File.ReadAllText(coded));
    }

    [Fact]
    public void AMissingSourceFileIsNotFound()
    {
        string missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Assert.Throws<FileNotFoundException>(() => new MYdes().EncryptFile(missing));
        Assert.Throws<FileNotFoundException>(() => new MYdes().DecryptFile(missing, missing + ".out"));
    }
}
