using System.Buffers.Binary;
using System.Text;
using TheDarknessLauncher.Models;

namespace TheDarknessLauncher.Tests;

public sealed class InstallTests
{
    private static readonly IProgress<InstallProgress> NoProgress = new Progress<InstallProgress>();

    [Fact]
    public async Task InstallFromExtractedFolder()
    {
        using var root = new TempRoot();
        var source = WriteGameFolder(root.Combine("extracted"), xexSize: 300);
        var app = root.Create();

        await app.Install.InstallFromDirectoryAsync(source, NoProgress, CancellationToken.None);

        Assert.True(File.Exists(Path.Combine(app.Paths.GameData, "media", "intro.bik")));
        Assert.True(File.Exists(app.Paths.Manifest));
        var result = app.Detect.Detect();
        Assert.True(result.IsInstalled);
        Assert.Equal(300, result.Manifest?.XexSize);
        Assert.False(Directory.Exists(app.Paths.InstallTemp));
    }

    [Fact]
    public async Task InstallFromDiscImage()
    {
        using var root = new TempRoot();
        var xex = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
        var iso = root.Combine("game.iso");
        WriteXiso(iso, xex, Encoding.ASCII.GetBytes("pak"));
        // The image's hash is the second version's, not the first's.
        var isoHash = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(iso)));
        File.WriteAllText(root.Combine("config", "supported_games.json"),
            $$"""{ "versions": [ { "id": "v1", "xex_size": 1, "iso_sha256": "00ff" }, { "id": "v2", "essential_files": ["default.xex"], "iso_sha256": "{{isoHash}}" } ] }""");
        TempRoot.UseExtractXisoReplacement();
        var app = root.Create();

        await app.Install.InstallFromIsoAsync(iso, NoProgress, CancellationToken.None);

        Assert.Equal(xex, File.ReadAllBytes(Path.Combine(app.Paths.GameData, "default.xex")));
        Assert.Equal("pak", File.ReadAllText(Path.Combine(app.Paths.GameData, "data.pak")));
        var result = app.Detect.Detect();
        Assert.True(result.IsInstalled);
        Assert.Equal("v2", result.Manifest?.SourceVersionId);
    }

    [Fact]
    public async Task XexOfNoSupportedVersionIsRefusedAndGameDataStays()
    {
        using var root = new TempRoot();
        File.WriteAllText(root.Combine("config", "supported_games.json"),
            """{ "versions": [ { "id": "v1", "essential_files": ["default.xex"], "xex_size": 100, "xex_sha256": "00ff" } ] }""");
        var earlier = WriteGameFolder(root.Combine("GameData"), xexSize: 100);
        var app = root.Create();

        var wrongSize = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            app.Install.InstallFromDirectoryAsync(WriteGameFolder(root.Combine("a"), xexSize: 99), NoProgress, CancellationToken.None));
        var wrongHash = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            app.Install.InstallFromDirectoryAsync(WriteGameFolder(root.Combine("b"), xexSize: 100), NoProgress, CancellationToken.None));

        Assert.Contains("no coincide con ninguna versión", wrongSize.Message);
        Assert.Contains("hash", wrongHash.Message);
        Assert.True(File.Exists(Path.Combine(earlier, "media", "intro.bik")));
        Assert.False(File.Exists(Path.Combine(earlier, "install_manifest.json")));
    }

    [Fact]
    public async Task CancelledInstallKeepsEarlierGameDataAndRemovesTemp()
    {
        using var root = new TempRoot();
        var app = root.Create();
        await app.Install.InstallFromDirectoryAsync(WriteGameFolder(root.Combine("first"), xexSize: 10), NoProgress, CancellationToken.None);

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
            app.Install.InstallFromDirectoryAsync(WriteGameFolder(root.Combine("second"), xexSize: 20), NoProgress, new CancellationToken(canceled: true)));
        // As MainViewModel.RunInstallAsync does on cancel.
        app.Install.CancelCleanup();

        Assert.Equal(10, new FileInfo(Path.Combine(app.Paths.GameData, "default.xex")).Length);
        Assert.False(Directory.Exists(app.Paths.InstallTemp));
    }

    [Fact]
    public void GameDataWithoutAnEssentialFileOrWithAnotherXexIsIncomplete()
    {
        using var missing = new TempRoot();
        File.Delete(Path.Combine(WriteGameFolder(missing.Combine("GameData"), xexSize: 10), "default.xex"));
        using var other = new TempRoot();
        File.WriteAllText(other.Combine("config", "supported_games.json"),
            """{ "versions": [ { "id": "v1", "essential_files": ["default.xex"], "xex_size": 100 } ] }""");
        WriteGameFolder(other.Combine("GameData"), xexSize: 10);

        var withoutXex = missing.Create().Detect.Detect();
        var otherXex = other.Create().Detect.Detect();

        Assert.False(withoutXex.IsInstalled);
        Assert.Equal(["default.xex"], withoutXex.MissingEssential);
        Assert.False(otherXex.IsInstalled);
        Assert.Contains("se esperaba 100", Assert.Single(otherXex.MissingEssential));
    }

    private static string WriteGameFolder(string dir, int xexSize)
    {
        Directory.CreateDirectory(Path.Combine(dir, "media"));
        File.WriteAllBytes(Path.Combine(dir, "default.xex"), new byte[xexSize]);
        File.WriteAllText(Path.Combine(dir, "media", "intro.bik"), "video");
        return dir;
    }

    /// <summary>
    /// A plain XDVDFS image: the root table holds the folder "Disc", whose table holds default.xex
    /// with data.pak as its right child.
    /// </summary>
    private static void WriteXiso(string path, byte[] xex, byte[] pak)
    {
        const int sector = 2048;
        var image = new byte[40 * sector];
        Encoding.ASCII.GetBytes("MICROSOFT*XBOX*MEDIA").CopyTo(image, 32 * sector);
        BinaryPrimitives.WriteUInt32LittleEndian(image.AsSpan(32 * sector + 20), 33);
        BinaryPrimitives.WriteUInt32LittleEndian(image.AsSpan(32 * sector + 24), sector);
        image.AsSpan(33 * sector, 2 * sector).Fill(0xFF);
        WriteEntry(image.AsSpan(33 * sector), 0, 34, sector, 0x10, "Disc");
        WriteEntry(image.AsSpan(34 * sector), 32 / 4, 35, xex.Length, 0x20, "default.xex");
        WriteEntry(image.AsSpan(34 * sector + 32), 0, 37, pak.Length, 0x20, "data.pak");
        xex.CopyTo(image, 35 * sector);
        pak.CopyTo(image, 37 * sector);
        File.WriteAllBytes(path, image);
    }

    private static void WriteEntry(Span<byte> at, ushort right, uint start, int size, byte attributes, string name)
    {
        BinaryPrimitives.WriteUInt16LittleEndian(at, 0);
        BinaryPrimitives.WriteUInt16LittleEndian(at[2..], right);
        BinaryPrimitives.WriteUInt32LittleEndian(at[4..], start);
        BinaryPrimitives.WriteUInt32LittleEndian(at[8..], (uint)size);
        at[12] = attributes;
        at[13] = (byte)name.Length;
        Encoding.ASCII.GetBytes(name).CopyTo(at[14..]);
    }
}
