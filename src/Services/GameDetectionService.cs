/*
 * Decides whether the extracted game data matches one of the supported versions. Detect locates
 * the folder holding default.xex, then tries each supported version in turn. Each try checks the
 * version's essential and optional files and, if a size is set, the exact default.xex size. The
 * first version that passes yields an installed result with the manifest; otherwise the game is
 * reported as incomplete, with its missing files.
 */
using TheDarknessLauncher.Models;

namespace TheDarknessLauncher.Services;

public sealed class GameDetectionService
{
    private readonly PortPaths _paths;
    private readonly ConfigService _config;
    private readonly LoggingService _log;

    public GameDetectionService(PortPaths paths, ConfigService config, LoggingService log)
    {
        _paths = paths;
        _config = config;
        _log = log;
    }

    public DetectionResult Detect()
    {
        var supported = _config.LoadSupportedGames();
        if (!Directory.Exists(_paths.GameData))
        {
            _log.Info("GameData ausente");
            return new DetectionResult { IsInstalled = false, StatusText = "Juego no instalado" };
        }

        var contentRoot = FindContentRoot(_paths.GameData);
        var missingEssential = new List<string>();
        var missingOptional = new List<string>();

        // Both lists are cleared per version, so when no version matches, the reported missing
        // files belong to the last version tried. With no versions at all, the list is empty.
        foreach (var v in supported.Versions)
        {
            missingEssential.Clear();
            missingOptional.Clear();

            foreach (var rel in v.EssentialFiles)
            {
                var full = Path.Combine(contentRoot, rel);
                if (!File.Exists(full))
                    missingEssential.Add(rel);
            }

            foreach (var rel in v.OptionalMarkers)
            {
                var full = Path.Combine(contentRoot, rel);
                if (!File.Exists(full))
                    missingOptional.Add(rel);
            }

            // Un default.xex que no es el esperado se detecta por su tamaño.
            if (missingEssential.Count == 0)
            {
                var xexSize = new FileInfo(Path.Combine(contentRoot, "default.xex")).Length;
                // A size mismatch is recorded as a missing essential, and the loop moves on to the
                // next version instead of failing at once.
                if (v.XexSize is { } expected && xexSize != expected)
                {
                    _log.Warn($"default.xex size={xexSize} esperado={expected} (versión {v.Id})");
                    missingEssential.Add($"default.xex (tamaño {xexSize}, se esperaba {expected})");
                    continue;
                }

                var manifest = _config.TryReadManifest();
                // Missing optional markers only log a warning; the game still counts as installed.
                if (missingOptional.Count > 0)
                    _log.Warn("marcadores opcionales ausentes: " + string.Join(", ", missingOptional));

                _log.Info($"GameData válido version={v.Id} xex_size={xexSize}");
                return new DetectionResult
                {
                    IsInstalled = true,
                    StatusText = "Juego instalado",
                    Manifest = manifest,
                    MissingOptional = missingOptional,
                    ContentRoot = contentRoot
                };
            }
        }

        _log.Warn("GameData presente pero incompleto: " + string.Join(", ", missingEssential));
        return new DetectionResult
        {
            IsInstalled = false,
            StatusText = "Instalación incompleta — usa Reparar",
            MissingEssential = missingEssential,
            ContentRoot = contentRoot
        };
    }

    /// <summary>
    /// Returns extractRoot when default.xex sits directly in it. Otherwise it returns the folder of
    /// the first default.xex found in subfolders whose path lacks $SystemUpdate, and falls back to
    /// extractRoot if none is found.
    /// </summary>
    public static string FindContentRoot(string extractRoot)
    {
        if (File.Exists(Path.Combine(extractRoot, "default.xex")))
            return extractRoot;

        foreach (var file in Directory.EnumerateFiles(extractRoot, "default.xex", SearchOption.AllDirectories))
        {
            if (file.Contains("$SystemUpdate", StringComparison.OrdinalIgnoreCase))
                continue;
            return Path.GetDirectoryName(file)!;
        }

        return extractRoot;
    }
}
