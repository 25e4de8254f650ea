using System.Text.Json;
using TheDarknessLauncher.Models;

namespace TheDarknessLauncher.Services;

/// <summary>Loads and saves launcher_settings.json, and keeps the_darkness.toml in step with it.</summary>
public sealed class SettingsService
{
    private readonly PortPaths _paths;
    private readonly LoggingService _log;

    public SettingsService(PortPaths paths, LoggingService log)
    {
        _paths = paths;
        _log = log;
    }

    public LauncherSettings Load()
    {
        var settings = ReadSettingsFile();
        // Values the host saved into the_darkness.toml (F4 > Save to config) come back here.
        if (_paths.ExistingToml is { } toml)
            GameConfigWriter.ApplyToml(toml, settings);
        return settings;
    }

    /// <summary>Returns the path of the_darkness.toml written with the settings.</summary>
    public string Save(LauncherSettings settings)
    {
        // Into config/, not UserData: LaunchService migrates a legacy profile only into an empty one.
        Directory.CreateDirectory(_paths.ConfigDir);
        var json = JsonSerializer.Serialize(SettingsFile.From(settings), new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(_paths.LauncherSettings, json);
        _log.Info("ajustes guardados en " + _paths.LauncherSettings);
        return WriteGameToml(settings);
    }

    public string WriteGameToml(LauncherSettings settings) =>
        GameConfigWriter.WriteGameToml(_paths.TomlDirectories, settings, _paths.GameData, _paths.UserData, _paths.Cache);

    private LauncherSettings ReadSettingsFile()
    {
        var path = new[] { _paths.LauncherSettings, _paths.ProfileSettings, _paths.AppDataSettings }.FirstOrDefault(File.Exists);
        if (path is null)
        {
            _log.Info("sin ajustes guardados; se usan los valores por defecto");
            return DefaultSettings();
        }

        try
        {
            var file = JsonSerializer.Deserialize<SettingsFile>(File.ReadAllText(path)) ?? throw new JsonException("archivo vacío");
            return file.ToSettings();
        }
        catch (Exception ex)
        {
            _log.Warn("no se pudieron leer los ajustes " + path + ": " + ex.Message);
            return DefaultSettings();
        }
    }

    private static LauncherSettings DefaultSettings()
    {
        var settings = new LauncherSettings();
        settings.MergeDefaultBinds();
        return settings;
    }
}
