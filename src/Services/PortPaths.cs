/*
 * Works out, once at construction, where four folders live: the launcher root, the game
 * executable's folder, the portable user profile and the cache. An environment variable can
 * override each of them. Most other paths are plain Path.Combine results built from those four.
 * The constructor has to resolve them in order, because GameDirectory needs Root, UserData needs
 * GameDirectory, and Cache needs all three. Folders pass through Normalize, so they are absolute
 * and end in a separator. ExtractXiso, ExtractXisoCandidates, TomlDirectories and ExistingToml
 * re-read the disk or environment on every access.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TheDarknessLauncher.Services;

/// <summary>
/// Port folder layout for the WPF launcher.
/// </summary>
public sealed class PortPaths
{
    /// <summary>
    /// LoggingService writes this value into its first log line.
    /// </summary>
    public const string LauncherVersion = "1.1.14";

    /// <param name="rootOverride">For tests or dev; normally pass null to use the exe folder.</param>
    public PortPaths(string? rootOverride = null)
    {
        // The environment root is used only when no override is passed. The exe folder is the last
        // resort.
        var rootFromEnv = Environment.GetEnvironmentVariable("THE_DARKNESS_PORT_ROOT");
        Root = Normalize(rootOverride ?? rootFromEnv ?? AppContext.BaseDirectory);
        GameDirectory = ResolveGameDirectory(Root);
        UserData = ResolveUserData(Root, GameDirectory);
        Cache = ResolveCache(Root, GameDirectory, UserData);
    }

    public string Root { get; }

    /// <summary>Folder containing the_darkness.exe.</summary>
    public string GameDirectory { get; }

    public string GameExe => Path.Combine(GameDirectory, "the_darkness.exe");

    /// <summary>Extracted XISO: &lt;root&gt;/GameData.</summary>
    public string GameData => Path.Combine(Root, "GameData");

    public string Manifest => Path.Combine(GameData, "install_manifest.json");
    public string InstallTemp => Path.Combine(Root, "_install_temp");

    /// <summary>Optional helper for XISO extraction; add its folder to PATH or set EXTRACT_XISO.</summary>
    public string ExtractXiso
    {
        get
        {
            // Returns the first candidate that exists as a file, as an absolute path. A candidate
            // that makes the path APIs throw is skipped.
            foreach (var candidate in ExtractXisoCandidates)
            {
                try
                {
                    if (File.Exists(candidate))
                        return Path.GetFullPath(candidate);
                }
                catch
                {
                    // Ignore invalid candidates.
                }
            }

            // When no candidate exists, this still returns the tools path under Root, which may
            // not exist. Callers must check the file before running it.
            return Path.Combine(Root, "tools", "extract-xiso.exe");
        }
    }

    /// <summary>
    /// The list is rebuilt on each read, in priority order: EXTRACT_XISO, then Root's tools folder
    /// and Root, then the exe folder's tools folder and the exe folder, then GameDirectory's tools
    /// folder and GameDirectory, then each PATH entry. Entries repeat when these folders coincide,
    /// which does no harm because the first existing one wins.
    /// </summary>
    public IReadOnlyList<string> ExtractXisoCandidates
    {
        get
        {
            var list = new List<string>();
            var fromEnv = Environment.GetEnvironmentVariable("EXTRACT_XISO");
            if (!string.IsNullOrWhiteSpace(fromEnv))
                list.Add(fromEnv);
            list.Add(Path.Combine(Root, "tools", "extract-xiso.exe"));
            list.Add(Path.Combine(Root, "extract-xiso.exe"));
            list.Add(Path.Combine(AppContext.BaseDirectory, "tools", "extract-xiso.exe"));
            list.Add(Path.Combine(AppContext.BaseDirectory, "extract-xiso.exe"));
            list.Add(Path.Combine(GameDirectory, "tools", "extract-xiso.exe"));
            list.Add(Path.Combine(GameDirectory, "extract-xiso.exe"));
            var path = Environment.GetEnvironmentVariable("PATH") ?? "";
            foreach (var dir in path.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
            {
                // PATH segments may carry spaces or surrounding quotes. A quoted segment such as
                // "C:\Tools" becomes C:\Tools before the exe name is joined on.
                var trimmed = dir.Trim().Trim('"');
                if (trimmed.Length == 0)
                    continue;
                try
                {
                    list.Add(Path.Combine(trimmed, "extract-xiso.exe"));
                }
                catch
                {
                    // Ignore malformed PATH segments.
                }
            }

            return list;
        }
    }

    public string ConfigDir => Path.Combine(Root, "config");
    public string SupportedGames => Path.Combine(ConfigDir, "supported_games.json");
    public string LaunchArgs => Path.Combine(ConfigDir, "launch_args.json");
    public string LauncherSettings => Path.Combine(ConfigDir, "launcher_settings.json");

    /// <summary>Port config in the launcher root folder.</summary>
    public string LauncherToml => Path.Combine(Root, "the_darkness.toml");

    public string HostToml => Path.Combine(GameDirectory, "the_darkness.toml");

    /// <summary>
    /// Root always comes first. GameDirectory is added only when it is a different folder, compared
    /// case-insensitively after normalising, so a single-folder install yields one entry.
    /// </summary>
    public IReadOnlyList<string> TomlDirectories
    {
        get
        {
            var dirs = new List<string> { Root };
            if (!string.Equals(Normalize(GameDirectory), Normalize(Root), StringComparison.OrdinalIgnoreCase))
                dirs.Add(GameDirectory);
            return dirs;
        }
    }

    /// <summary>
    /// The copy in Root wins over the one beside the game exe. Null means neither file exists.
    /// </summary>
    public string? ExistingToml =>
        File.Exists(LauncherToml) ? LauncherToml
        : File.Exists(HostToml) ? HostToml
        : null;

    public string AppDataSettings => Path.Combine(
        Environment.GetFolderPath(
            Environment.SpecialFolder.LocalApplicationData),
        "TheDarknessPort",
        "launcher_settings.json");

    public string ProfileSettings => Path.Combine(
        UserData.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
        "launcher_settings.json");

    /// <summary>Portable profile, usually &lt;dist&gt;/runtime/user.</summary>
    public string UserData { get; }

    /// <summary>Cache next to runtime/user: &lt;dist&gt;/runtime/cache.</summary>
    public string Cache { get; }

    public string LogsDir => Path.Combine(Root, "logs");
    public string LauncherLog => Path.Combine(LogsDir, "launcher.log");
    public string AssetsDir => Path.Combine(AppContext.BaseDirectory, "Assets");
    public string BannerPng => Path.Combine(AssetsDir, "banner.png");
    public string LogoPng => Path.Combine(AssetsDir, "logo.png");
    public string IconIco => Path.Combine(AssetsDir, "icon.ico");

    /// <summary>
    /// Trims trailing separators, adds exactly one back, and resolves the result to an absolute
    /// path. So "C:\port\\" and "C:\port" both become "C:\port\". A relative input resolves against
    /// the current directory.
    /// </summary>
    public static string Normalize(string path)
    {
        var trimmed = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        return Path.GetFullPath(trimmed + Path.DirectorySeparatorChar);
    }

    private static string ResolveGameDirectory(string root)
    {
        var fromDir = Environment.GetEnvironmentVariable("THE_DARKNESS_GAME_DIR");
        // The directory variable is honoured only if the_darkness.exe is actually inside it;
        // otherwise the search moves on.
        if (!string.IsNullOrWhiteSpace(fromDir)
            && File.Exists(Path.Combine(fromDir, "the_darkness.exe")))
        {
            return Normalize(fromDir);
        }

        var fromExe = Environment.GetEnvironmentVariable("THE_DARKNESS_GAME_EXE");
        if (!string.IsNullOrWhiteSpace(fromExe) && File.Exists(fromExe))
            return Normalize(Path.GetDirectoryName(fromExe)!);

        // Root counts as the game folder only when both the exe and rexruntime.dll are there.
        if (File.Exists(Path.Combine(root, "the_darkness.exe"))
            && File.Exists(Path.Combine(root, "rexruntime.dll")))
        {
            return root;
        }

        // Looks four levels above root for a
        // the_darkness_recomp_bak_lto\out\build\win-amd64-release folder that holds both files.
        var sibling = Path.GetFullPath(Path.Combine(root, "..", "..", "..", ".."));
        var dist = Path.Combine(sibling, "the_darkness_recomp_bak_lto", "out", "build", "win-amd64-release");
        if (File.Exists(Path.Combine(dist, "the_darkness.exe"))
            && File.Exists(Path.Combine(dist, "rexruntime.dll")))
        {
            return Normalize(dist);
        }

        // Falls back to root even when no exe is there, so GameExe may name a missing file.
        return root;
    }

    private static string ResolveUserData(string root, string gameDirectory)
    {
        var fromEnv = Environment.GetEnvironmentVariable("THE_DARKNESS_USER_DATA");
        if (!string.IsNullOrWhiteSpace(fromEnv))
            return Normalize(fromEnv);

        var cur = gameDirectory;
        for (int i = 0; i < 8 && !string.IsNullOrEmpty(cur); ++i)
        {
            var cand = Path.Combine(cur, "runtime", "user");
            if (Directory.Exists(cand))
                return Normalize(cand);
            cur = Path.GetDirectoryName(cur);
        }

        cur = gameDirectory;
        for (int i = 0; i < 8 && !string.IsNullOrEmpty(cur); ++i)
        {
            if (string.Equals(Path.GetFileName(cur), "the_darkness_recomp_bak_lto", StringComparison.OrdinalIgnoreCase))
                return Normalize(Path.Combine(cur, "runtime", "user"));
            cur = Path.GetDirectoryName(cur);
        }

        return Normalize(Path.Combine(root, "runtime", "user"));
    }

    private static string ResolveCache(string root, string gameDirectory, string userData)
    {
        var fromEnv = Environment.GetEnvironmentVariable("THE_DARKNESS_CACHE");
        if (!string.IsNullOrWhiteSpace(fromEnv))
            return Normalize(fromEnv);

        var userParent = Path.GetDirectoryName(
            userData.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        if (!string.IsNullOrEmpty(userParent)
            && string.Equals(Path.GetFileName(userParent), "runtime", StringComparison.OrdinalIgnoreCase))
        {
            return Normalize(Path.Combine(userParent, "cache"));
        }

        var cur = gameDirectory;
        for (int i = 0; i < 8 && !string.IsNullOrEmpty(cur); ++i)
        {
            var cand = Path.Combine(cur, "runtime", "cache");
            if (Directory.Exists(cand))
                return Normalize(cand);
            cur = Path.GetDirectoryName(cur);
        }

        return Normalize(Path.Combine(root, "runtime", "cache"));
    }
}
