/*
 * Starts the game executable after checking that it and rexruntime.dll exist, creating the
 * user-data and cache folders, and moving an old profile across once. It then saves the settings,
 * writes the game config and input files through GameConfigWriter, and builds the command line
 * from the settings plus optional extra arguments. The process is started without waiting for it.
 */
using System.Diagnostics;
using TheDarknessLauncher.Models;

namespace TheDarknessLauncher.Services;

public sealed class LaunchService
{
    private readonly PortPaths _paths;
    private readonly ConfigService _config;
    private readonly SettingsService _settings;
    private readonly LoggingService _log;

    public LaunchService(PortPaths paths, ConfigService config, SettingsService settings, LoggingService log)
    {
        _paths = paths;
        _config = config;
        _settings = settings;
        _log = log;
    }

    public void Launch(LauncherSettings settings)
    {
        // Both file checks run before anything is written, so a missing build leaves the settings
        // and config untouched.
        if (!File.Exists(_paths.GameExe))
            throw new FileNotFoundException("No está the_darkness.exe. Copia la carpeta win-amd64-release (exe + DLLs) o deja el build bak_lto en PORT.", _paths.GameExe);

        var exeDir = Path.GetDirectoryName(_paths.GameExe)!;
        var rexruntime = Path.Combine(exeDir, "rexruntime.dll");
        if (!File.Exists(rexruntime))
            throw new FileNotFoundException(
                "Falta rexruntime.dll junto a the_darkness.exe. No copies solo el .exe: hace falta toda la carpeta de build (win-amd64-release), igual que jugar-darkness-release.ps1.",
                rexruntime);
        Directory.CreateDirectory(_paths.UserData);
        Directory.CreateDirectory(_paths.Cache);
        // Migration runs after the folders exist and before any config is written into UserData.
        MigrateProfileIfNeeded();

        _settings.Save(settings);
        GameConfigWriter.WriteGameToml(
            exeDir, settings, _paths.GameData, _paths.UserData, _paths.Cache);
        GameConfigWriter.WriteInputSidecar(_paths.UserData, settings);
        // A broken extra-args file only logs a warning and yields null, so the game still
        // launches.
        var extra = SafeLoadExtraArgs();
        var args = GameConfigWriter.BuildArgs(settings, _paths.GameData, _paths.UserData, _paths.Cache, extra);

        var psi = new ProcessStartInfo
        {
            FileName = _paths.GameExe,
            WorkingDirectory = exeDir,
            UseShellExecute = false
        };
        // ArgumentList quotes each entry separately, so paths containing spaces need no manual
        // quoting.
        foreach (var arg in args)
            psi.ArgumentList.Add(arg);

        _log.Info($"launch exe={_paths.GameExe} user={_paths.UserData} device={settings.InputDevice} res={settings.Resolution} {GameConfigWriter.DescribeGpuPath(settings)} hz={settings.RefreshHz} args={args.Count}");
        // Releases only the handle; the game keeps running.
        Process.Start(psi)?.Dispose();
    }

    private IEnumerable<string>? SafeLoadExtraArgs()
    {
        try { return _config.LoadLaunchArgs(); }
        catch (Exception ex)
        {
            _log.Warn("launch_args.json: " + ex.Message);
            return null;
        }
    }

    /// <summary>
    /// Copies the legacy runtime/user profile into UserData only when the two are different
    /// folders, the legacy one has files and the target has none. Once the target has files, later
    /// calls skip the copy.
    /// </summary>
    private void MigrateProfileIfNeeded()
    {
        var target = _paths.UserData;
        var legacy = Path.Combine(_paths.Root, "runtime", "user");
        if (PathsEqual(target, legacy) || !Directory.Exists(legacy) || !HasFiles(legacy) || HasFiles(target))
            return;
        CopyDirectory(legacy, target);
        _log.Info("migrated profile " + legacy + " -> " + target);
    }

    private static bool PathsEqual(string a, string b)
    {
        // Trailing separators are trimmed so that "C:\a\" and "C:\a" compare equal, ignoring case.
        static string Norm(string p) => PortPaths.Normalize(p).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return string.Equals(Norm(a), Norm(b), StringComparison.OrdinalIgnoreCase);
    }

    private static bool HasFiles(string dir)
    {
        // A missing or unreadable folder counts as having no files.
        try { return Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).Any(); }
        catch { return false; }
    }

    private static void CopyDirectory(string source, string dest)
    {
        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            var rel = Path.GetRelativePath(source, file);
            var target = Path.Combine(dest, rel);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            // With overwrite set to false, an existing target file raises an IOException instead
            // of being replaced.
            File.Copy(file, target, overwrite: false);
        }
    }
}
