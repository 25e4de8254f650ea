using System.Text.Json;
using TheDarknessLauncher.Models;

namespace TheDarknessLauncher.Services;

/// <summary>Reads the launcher's JSON files under config/ and the install manifest in GameData.</summary>
public sealed class ConfigService
{
    private readonly PortPaths _paths;
    private readonly LoggingService _log;

    public ConfigService(PortPaths paths, LoggingService log)
    {
        _paths = paths;
        _log = log;
    }

    public SupportedGamesFile LoadSupportedGames()
    {
        var path = _paths.SupportedGames;
        if (!File.Exists(path))
            throw new FileNotFoundException("No se encontró la lista de versiones compatibles:\n" + path + "\n\nVuelve a copiar la carpeta config junto al launcher.", path);
        return JsonSerializer.Deserialize<SupportedGamesFile>(File.ReadAllText(path)) ?? new SupportedGamesFile();
    }

    /// <summary>Null when GameData has no manifest or it cannot be read.</summary>
    public InstallationManifest? TryReadManifest()
    {
        if (!File.Exists(_paths.Manifest))
            return null;
        try
        {
            return JsonSerializer.Deserialize<InstallationManifest>(File.ReadAllText(_paths.Manifest));
        }
        catch (Exception ex)
        {
            _log.Warn(_paths.Manifest + ": " + ex.Message);
            return null;
        }
    }

    /// <summary>Writes under the name PortPaths.Manifest reads once dir becomes GameData.</summary>
    public void WriteManifest(string dir, InstallationManifest manifest)
    {
        Directory.CreateDirectory(dir);
        var json = JsonSerializer.Serialize(manifest, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(Path.Combine(dir, Path.GetFileName(_paths.Manifest)), json);
    }

    /// <summary>Extra host flags from config/launch_args.json; empty when the file is absent.</summary>
    public IReadOnlyList<string> LoadLaunchArgs()
    {
        if (!File.Exists(_paths.LaunchArgs))
            return Array.Empty<string>();
        return JsonSerializer.Deserialize<List<string>>(File.ReadAllText(_paths.LaunchArgs)) ?? new List<string>();
    }
}
