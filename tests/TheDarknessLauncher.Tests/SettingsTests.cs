/*
 * Round-trips settings through the launcher's JSON and TOML files, including a host-side edit to
 * the TOML, and checks the desktop shortcut written for the launcher.
 */
using TheDarknessLauncher.Models;
using TheDarknessLauncher.Services;

namespace TheDarknessLauncher.Tests;

public sealed class SettingsTests
{
    [Fact]
    public void SaveThenLoadKeepsChangesAndReadsBackWhatTheHostSaved()
    {
        using var root = new TempRoot();
        var app = root.Create();
        var settings = app.Settings.Load();
        settings.Resolution = "1440p";
        settings.InputDevice = "controller";
        settings.Sensitivity = 0.35;
        // Sets the bind through id "A"; the match ignores case, so default "a" is the one changed.
        settings.TrySetBind("A", "Return");

        var toml = app.Settings.Save(settings);

        Assert.True(File.Exists(app.Paths.LauncherSettings));
        Assert.Equal(app.Paths.LauncherToml, toml);
        Assert.Contains("keybind_a = \"Return\"", File.ReadAllText(toml));
        // The host rewrites the file on F4 > Save to config.
        File.WriteAllText(toml, File.ReadAllText(toml).Replace("fullscreen = true", "fullscreen = false"));

        // A fresh Create gives new services, so nothing cached from the save can answer the load.
        var loaded = root.Create().Settings.Load();
        Assert.Equal("1440p", loaded.Resolution);
        // The "controller" input device makes IsMouse false.
        Assert.False(loaded.IsMouse);
        Assert.Equal(0.35, loaded.Sensitivity);
        Assert.Equal("Return", loaded.Keybinds.Single(b => b.Id == "a").Key);
        Assert.False(loaded.Fullscreen);
        Assert.Equal(KeyBind.Defaults.Count, loaded.Keybinds.Count);
    }

    [Fact]
    public void DesktopShortcutNamesTheExeAndTheIcon()
    {
        // A GUID in "N" form keeps the shortcut name unique, so the test cannot clash with an
        // existing desktop file.
        var name = "darkness-test-" + Guid.NewGuid().ToString("N");
        var path = ShortcutService.CreateDesktopShortcut("/opt/port/Launcher.exe", "/opt/port/Assets/icon.ico", name);
        try
        {
            // DoNotVerify returns the desktop path even if that folder does not exist yet.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolderOption.DoNotVerify), Path.GetDirectoryName(path));
            var text = File.ReadAllText(path);
            Assert.Contains("URL=file:///opt/port/Launcher.exe", text);
            Assert.Contains("IconFile=/opt/port/Assets/icon.ico", text);
        }
        finally
        {
            // Deletes the shortcut even when an assertion fails, so the desktop keeps no test
            // files.
            File.Delete(path);
        }
    }
}
