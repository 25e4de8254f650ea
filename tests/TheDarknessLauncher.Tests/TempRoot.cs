/*
 * Gives each test its own temporary port root containing only config/supported_games.json, and
 * builds the same service graph over it that the application uses. Tests write files with Combine,
 * call Create as often as they need fresh services over the same root, and dispose to delete the
 * whole tree.
 */
using TheDarknessLauncher.Services;

namespace TheDarknessLauncher.Tests;

/// <summary>A throw-away port root holding config/supported_games.json, removed on dispose.</summary>
internal sealed class TempRoot : IDisposable
{
    public TempRoot()
    {
        // Each call makes a new, uniquely named folder under the system temp path.
        Path = Directory.CreateTempSubdirectory("darkness-launcher-").FullName;
        Directory.CreateDirectory(System.IO.Path.Combine(Path, "config"));
        // Game detection reads this list, so every root starts with it; a test deletes it to check
        // the missing-file case.
        File.Copy(System.IO.Path.Combine(AppContext.BaseDirectory, "config", "supported_games.json"),
            System.IO.Path.Combine(Path, "config", "supported_games.json"));
    }

    public string Path { get; }

    public string Combine(params string[] parts) => System.IO.Path.Combine([Path, .. parts]);

    /// <summary>The services wired as MainViewModel wires them.</summary>
    public Launcher Create()
    {
        // One PortPaths, log, config and settings service are shared, so every service below reads
        // and writes the same files.
        var paths = new PortPaths(Path);
        var log = new LoggingService(paths);
        var config = new ConfigService(paths, log);
        var settings = new SettingsService(paths, log);
        return new Launcher(paths, config, settings,
            new GameDetectionService(paths, config, log),
            new InstallationService(paths, config, new HashService(), new ExtractionService(paths, log), log),
            new LaunchService(paths, config, settings, log));
    }

    /// <summary>Points PortPaths.ExtractXiso at the replacement built beside the tests.</summary>
    public static void UseExtractXisoReplacement() =>
        Environment.SetEnvironmentVariable("EXTRACT_XISO", System.IO.Path.Combine(AppContext.BaseDirectory,
            OperatingSystem.IsWindows() ? "extract-xiso.exe" : "extract-xiso"));

    /// <summary>
    /// Removes the root and everything tests or the launched host wrote into it.
    /// </summary>
    public void Dispose() => Directory.Delete(Path, recursive: true);

    public sealed record Launcher(PortPaths Paths, ConfigService Config, SettingsService Settings,
        GameDetectionService Detect, InstallationService Install, LaunchService Launch);
}
