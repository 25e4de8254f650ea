/*
 * Each test checks one rule on its own: float formatting, extra-argument parsing, case-insensitive
 * bind matching, fallback on broken or missing files, TOML merging that keeps host-written keys,
 * and an extraction failure that leaves installed data untouched.
 */
using TheDarknessLauncher.Models;
using TheDarknessLauncher.Services;

namespace TheDarknessLauncher.Tests;

/// <summary>The rules under the settings, config and extraction jobs.</summary>
public sealed class RulesTests
{
    [Fact]
    public void FloatsAlwaysCarryADecimalPointForToml()
    {
        Assert.Equal("0.2", LauncherSettings.FormatFloat(0.2));
        // Whole numbers still get ".0", so 1 becomes "1.0" and TOML reads it as a float.
        Assert.Equal("1.0", LauncherSettings.FormatFloat(1));
    }

    [Fact]
    public void ExtraArgsAreOneTrimmedFlagPerLine()
    {
        // Carriage returns, the blank line and the whitespace-only last line all drop out, leaving
        // two trimmed flags.
        var settings = new LauncherSettings { ExtraArgs = "  --a \r\n\n--b=1\n   " };

        Assert.Equal(["--a", "--b=1"], settings.ParseExtraArgs());
    }

    [Fact]
    public void BindsMatchTheirIdInAnyCase()
    {
        var settings = new LauncherSettings();
        // Stored with id "A" while the defaults use "a", so the merge has to match ids ignoring
        // case.
        settings.Keybinds.Add(new KeyBind { Id = "A", TomlKey = "keybind_a", Key = "J" });

        settings.MergeDefaultBinds();

        // No duplicate is added for the upper-case id; the count stays at the default count.
        Assert.Equal(KeyBind.Defaults.Count, settings.Keybinds.Count);
        // The stored entry keeps its own id casing and key "J".
        Assert.Equal("J", settings.Keybinds.Single(b => b.Id == "A").Key);
        Assert.True(settings.TrySetBind("a", "K"));
        Assert.Equal("K", settings.Keybinds.Single(b => b.Id == "A").Key);
        // An id absent from the list returns false instead of adding a bind.
        Assert.False(settings.TrySetBind("turbo", "K"));
    }

    [Fact]
    public void UnreadableSettingsFallBackToDefaults()
    {
        using var root = new TempRoot();
        var app = root.Create();
        // Invalid JSON makes Load fall back to defaults such as 1080p instead of throwing.
        File.WriteAllText(app.Paths.LauncherSettings, "{ not json");

        var settings = app.Settings.Load();

        Assert.Equal("1080p", settings.Resolution);
        Assert.Equal(KeyBind.Defaults.Count, settings.Keybinds.Count);
    }

    [Fact]
    public void SavingKeepsTheHostsOwnKeysButRewritesManagedOnes()
    {
        using var root = new TempRoot();
        var app = root.Create();
        var settings = app.Settings.Load();
        var toml = app.Settings.Save(settings);
        // Simulates the host appending its own key plus a second resolution line after the
        // launcher's save.
        File.AppendAllText(toml, "hid_deadzone = 5\nresolution = \"4k\"\n");

        app.Settings.Save(settings);

        var lines = File.ReadAllLines(toml);
        Assert.Contains("hid_deadzone = 5", lines);
        // Exactly one resolution line remains, and it holds the launcher's "1080p", while the
        // unmanaged hid_deadzone line is kept.
        Assert.Single(lines, line => line.StartsWith("resolution ="));
        Assert.Contains("resolution = \"1080p\"", lines);
    }

    [Fact]
    public void MissingSupportedGamesListIsNamed()
    {
        using var root = new TempRoot();
        var app = root.Create();
        File.Delete(app.Paths.SupportedGames);

        var error = Assert.Throws<FileNotFoundException>(() => app.Detect.Detect());

        // The exception message must carry the full path of the missing list.
        Assert.Contains(app.Paths.SupportedGames, error.Message);
    }

    [Fact]
    public void ConfigFilesThatAreAbsentOrBrokenGiveNothing()
    {
        using var root = new TempRoot();
        var app = root.Create();
        Directory.CreateDirectory(app.Paths.GameData);
        File.WriteAllText(app.Paths.Manifest, "{ broken");

        Assert.Null(app.Config.TryReadManifest());
        // launch_args.json was never written, so LoadLaunchArgs returns an empty list.
        Assert.Empty(app.Config.LoadLaunchArgs());
    }

    [Fact]
    public async Task ExtractorFailureReportsItsErrorAndLeavesGameDataAlone()
    {
        using var root = new TempRoot();
        // Sets EXTRACT_XISO for the whole process, so the extraction uses the binary built beside
        // the tests.
        TempRoot.UseExtractXisoReplacement();
        var app = root.Create();
        Directory.CreateDirectory(app.Paths.GameData);
        File.WriteAllText(Path.Combine(app.Paths.GameData, "default.xex"), "earlier");
        var iso = root.Combine("not-a-disc.iso");
        // 40 sectors of 2048 bytes, 81,920 zero bytes, which extraction has to reject.
        File.WriteAllBytes(iso, new byte[40 * 2048]);

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() =>
            app.Install.InstallFromIsoAsync(iso, new Progress<InstallProgress>(), CancellationToken.None));

        Assert.Contains("XDVDFS", error.Message);
        // The earlier default.xex must still hold "earlier", so a failed extraction did not touch
        // game data.
        Assert.Equal("earlier", File.ReadAllText(Path.Combine(app.Paths.GameData, "default.xex")));
    }
}
