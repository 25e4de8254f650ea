/*
 * Turns LauncherSettings into two outputs for the game host: a command-line argument list
 * (BuildArgs) and a the_darkness.toml file written beside the game executable (WriteGameToml). It
 * also writes a JSON input sidecar into the user data folder. ApplyToml works the other way,
 * reading a saved TOML back into the same settings object. The TOML writer and reader share one
 * flat key/value parser (ReadAllKeys). ManagedKeys separates keys the launcher regenerates on
 * every write from foreign keys that are carried over verbatim. The GPU helpers derive the
 * render-target path and stencil flag from the iGPU options, so arguments, file and log
 * description agree.
 */
using System.Linq;
using System.Text;
using TheDarknessLauncher.Models;

namespace TheDarknessLauncher.Services;

public static class GameConfigWriter
{
    /// <summary>
    /// Builds the argument list in a fixed order: GPU flags, iGPU overrides, video, mouse options
    /// (only when mouse input is selected), keybinds, post-processing, data roots, the extra args
    /// from settings, and finally the extras read from a file. Numbers use invariant culture, so a
    /// comma-decimal locale still emits 1.5 and not 1,5.
    /// </summary>
    public static List<string> BuildArgs(
        LauncherSettings settings,
        string gameData,
        string userData,
        string cache,
        IEnumerable<string>? extraFromFile)
    {
        var args = new List<string>
        {
            "--gpu_plugin=xenos",
            "--render_target_path_d3d12=" + RenderTargetPath(settings),
            "--native_stencil_value_output_d3d12_intel=" + (UseIntelRtv(settings) ? "true" : "false")
        };

        // When safe mode is off, these three flags are left out entirely rather than passed as
        // true.
        if (settings.IgpuSafeMode)
        {
            args.Add("--vsync=false");
            args.Add("--d3d12_bindless=false");
            args.Add("--gamma_render_target_as_srgb=false");
        }

        if (settings.Fullscreen)
            args.Add("--fullscreen");
        if (settings.OcclusionQuery)
            args.Add("--occlusion_query_enable");

        args.Add("--resolution=" + settings.Resolution);
        // Unlike the TOML writer, which formats 60 as 60.0, the argument uses the default numeric
        // format, so 60 gives --video_mode_refresh_rate=60.
        args.Add("--video_mode_refresh_rate=" + settings.RefreshHz.ToString(System.Globalization.CultureInfo.InvariantCulture));

        if (settings.IsMouse)
        {
            args.Add("--mnk_mode");
            args.Add("--mnk_mouse");
            args.Add("--mnk_native_mouse");
            args.Add("--mnk_native_carrier");
            if (settings.InvertY)
                args.Add("--mnk_native_invert_y");
            args.Add("--mnk_native_sensitivity=" + LauncherSettings.FormatFloat(settings.Sensitivity));
            // Vertical scale is formatted with one decimal place, so 1 becomes 1.0.
            args.Add("--mnk_vertical_scale=" + settings.VerticalScale.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
            if (settings.DisableAutoAim)
                args.Add("--mnk_disable_auto_aim");
            args.Add("--mnk_mouse_hold_ms=" + settings.MouseHoldMs.ToString(System.Globalization.CultureInfo.InvariantCulture));
            args.Add("--mnk_mouse_min_stick=" + settings.MouseMinStick.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        // Each keybind with a non-blank TomlKey becomes --key=value, with the value inserted
        // unquoted, as it stands.
        foreach (var kb in settings.Keybinds)
        {
            var key = kb.TomlKey;
            if (string.IsNullOrWhiteSpace(key))
                continue;
            args.Add($"--{key}={kb.Key}");
        }

        if (settings.Bloom)
        {
            args.Add("--pp_bloom=true");
            args.Add("--pp_bloom_threshold=" + LauncherSettings.FormatFloat(settings.BloomThreshold));
            args.Add("--pp_bloom_strength=" + LauncherSettings.FormatFloat(settings.BloomStrength));
        }
        else
            args.Add("--pp_bloom=false");

        if (settings.Wetness)
        {
            args.Add("--pp_wetness=true");
            args.Add("--pp_wetness_amount=" + LauncherSettings.FormatFloat(settings.WetnessAmount));
        }
        else
            args.Add("--pp_wetness=false");
        // The debug flags are always emitted, while the bloom threshold and strength follow only
        // when bloom is on; the lens dirt parameters are sent even when lens dirt is off.
        args.Add(settings.WetnessDebug ? "--pp_wetness_debug=true" : "--pp_wetness_debug=false");

        args.Add(settings.LensDirt ? "--pp_lens_dirt=true" : "--pp_lens_dirt=false");
        args.Add("--pp_lens_dirt_intensity=" + LauncherSettings.FormatFloat(settings.LensDirtIntensity));
        args.Add("--pp_lens_dirt_threshold=" + LauncherSettings.FormatFloat(settings.LensDirtThreshold));
        args.Add("--pp_lens_dirt_gain=" + LauncherSettings.FormatFloat(settings.LensDirtGain));
        args.Add(settings.LensDirtDebug ? "--pp_lens_dirt_debug=true" : "--pp_lens_dirt_debug=false");
        args.Add("--log_level=" + settings.LogLevel);
        // Language is passed only when it is neither blank nor "auto" in any letter case, so
        // "Auto" or an empty value produces no --language flag.
        if (!string.Equals(settings.GameLanguage, "auto", StringComparison.OrdinalIgnoreCase)
            && !string.IsNullOrWhiteSpace(settings.GameLanguage))
            args.Add("--language=" + settings.GameLanguage);

        args.Add("--game_data_root=" + gameData);
        args.Add("--user_data_root=" + userData);
        args.Add("--cache_root=" + cache);

        // Extra args typed in settings are appended unfiltered, after all managed ones.
        foreach (var extra in settings.ParseExtraArgs())
            args.Add(extra);

        // File extras are filtered by key: surrounding spaces and leading dashes are stripped and
        // the part before the first '=' is compared. So "--vsync=true" yields vsync and is dropped
        // as managed, while "--hid_foo=1" is kept. Anything starting with keybind_ is dropped too,
        // leaving keybinds to the settings.
        if (extraFromFile != null)
        {
            foreach (var a in extraFromFile)
            {
                var k = a.Trim().TrimStart('-').Split('=')[0];
                if (!ManagedKeys.Contains(k) && !k.StartsWith("keybind_", StringComparison.OrdinalIgnoreCase))
                    args.Add(a);
            }
        }

        return args;
    }

    /// <summary>Write to every game directory so Save always applies.</summary>
    public static string WriteGameToml(
        IEnumerable<string> directories,
        LauncherSettings settings,
        string gameData,
        string userData,
        string cache)
    {
        string? last = null;
        // Directories are deduplicated ignoring case, so C:\Game and c:\game are written once.
        // Blank entries are skipped, and each directory is created if needed before writing. An
        // empty or all-blank list returns an empty string.
        foreach (var dir in directories.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            if (string.IsNullOrWhiteSpace(dir))
                continue;
            Directory.CreateDirectory(dir);
            // The returned path is from the last directory written, not the first.
            last = WriteGameToml(dir, settings, gameData, userData, cache);
        }

        return last ?? "";
    }

    /// <summary>
    /// The host reads the_darkness.toml from the game exe directory on every start.
    /// The launcher must be the only writer.
    /// </summary>
    public static string WriteGameToml(
        string exeDirectory,
        LauncherSettings settings,
        string gameData,
        string userData,
        string cache)
    {
        // The keys to preserve must be read before the file is overwritten, or they would be lost;
        // a missing file yields no preserved keys.
        var path = Path.Combine(exeDirectory, "the_darkness.toml");
        var preserved = ReadPreservedKeys(path);

        // The file is rebuilt from scratch on each call, section by section, so managed keys
        // always reflect the current settings and hand edits to them are discarded.
        var sb = new StringBuilder();
        sb.AppendLine("# THE DARKNESS GWRECOMP — escrito por el launcher.");
        sb.AppendLine("# El host lee ESTE archivo al arrancar (F4 > Save to config).");
        sb.AppendLine("# Guardar / JUGAR lo reescribe. Las claves hid_ extra se conservan.");
        sb.AppendLine();

        sb.AppendLine("# Perfil (partidas). Siempre la misma carpeta.");
        // Paths are switched to forward slashes and then quoted, e.g. C:\Games\TD becomes
        // "C:/Games/TD".
        Append(sb, "user_data_root", Quote(ToTomlPath(userData)));
        Append(sb, "game_data_root", Quote(ToTomlPath(gameData)));
        Append(sb, "cache_root", Quote(ToTomlPath(cache)));
        Append(sb, "log_level", Quote(settings.LogLevel));
        if (!string.Equals(settings.GameLanguage, "auto", StringComparison.OrdinalIgnoreCase)
            && !string.IsNullOrWhiteSpace(settings.GameLanguage))
            Append(sb, "language", Quote(settings.GameLanguage));
        sb.AppendLine();

        sb.AppendLine("# GPU");
        // This comment line only documents which iGPU path was chosen; the actual choice comes
        // from RenderTargetPath and UseIntelRtv.
        if (settings.IgpuSafeMode)
            sb.AppendLine(UseIntelRtv(settings)
                ? "# iGPU Priorizar FPS: RTV + native_stencil (mas FPS; pueden volver manchas negras)."
                : "# iGPU: ROV sin native_stencil (luces OK). UHD 630 ~10 FPS; el blend va en el pixel shader.");
        Append(sb, "gpu_plugin", Quote("xenos"));
        Append(sb, "render_target_path_d3d12", Quote(RenderTargetPath(settings)));
        Append(sb, "native_stencil_value_output_d3d12_intel", Bool(UseIntelRtv(settings)));
        Append(sb, "occlusion_query_enable", Bool(settings.OcclusionQuery));
        // As in BuildArgs, these keys are written only in safe mode. If the mode is later turned
        // off, they vanish from the file, and as managed keys they are not preserved from the old
        // file either.
        if (settings.IgpuSafeMode)
        {
            Append(sb, "vsync", "false");
            Append(sb, "d3d12_bindless", "false");
            Append(sb, "gamma_render_target_as_srgb", "false");
        }
        sb.AppendLine();

        sb.AppendLine("# Video");
        Append(sb, "resolution", Quote(settings.Resolution));
        Append(sb, "fullscreen", Bool(settings.Fullscreen));
        // Refresh rate is written with one decimal, e.g. 60 as 60.0.
        Append(sb, "video_mode_refresh_rate", settings.RefreshHz.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
        sb.AppendLine();

        sb.AppendLine("# Entrada (mapa teclado optimo para The Darkness)");
        // Unlike BuildArgs, the mouse keys are always written, as false when input is not mouse,
        // so switching to controller explicitly turns them off in the file. Invert Y and auto-aim
        // are combined with IsMouse for the same reason, while the numeric mouse values are
        // written regardless.
        Append(sb, "mnk_mode", Bool(settings.IsMouse));
        Append(sb, "mnk_mouse", Bool(settings.IsMouse));
        Append(sb, "mnk_native_mouse", Bool(settings.IsMouse));
        Append(sb, "mnk_native_carrier", Bool(settings.IsMouse));
        Append(sb, "mnk_native_invert_y", Bool(settings.IsMouse && settings.InvertY));
        Append(sb, "mnk_native_sensitivity", LauncherSettings.FormatFloat(settings.Sensitivity));
        Append(sb, "mnk_vertical_scale", settings.VerticalScale.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
        Append(sb, "mnk_disable_auto_aim", Bool(settings.IsMouse && settings.DisableAutoAim));
        Append(sb, "mnk_mouse_hold_ms", settings.MouseHoldMs.ToString(System.Globalization.CultureInfo.InvariantCulture));
        Append(sb, "mnk_mouse_min_stick", settings.MouseMinStick.ToString(System.Globalization.CultureInfo.InvariantCulture));
        sb.AppendLine();

        sb.AppendLine("# Keybinds F4 / Input / Keybinds (el host usa estas claves)");
        foreach (var kb in settings.Keybinds)
        {
            var key = kb.TomlKey;
            if (string.IsNullOrWhiteSpace(key))
                continue;
            // A null key value is written as an empty quoted string.
            Append(sb, key, Quote(kb.Key ?? ""));
        }
        sb.AppendLine();

        sb.AppendLine("# Postproceso");
        Append(sb, "pp_bloom", Bool(settings.Bloom));
        Append(sb, "pp_bloom_threshold", LauncherSettings.FormatFloat(settings.BloomThreshold));
        Append(sb, "pp_bloom_strength", LauncherSettings.FormatFloat(settings.BloomStrength));
        Append(sb, "pp_wetness", Bool(settings.Wetness));
        Append(sb, "pp_wetness_amount", LauncherSettings.FormatFloat(settings.WetnessAmount));
        Append(sb, "pp_wetness_debug", Bool(settings.WetnessDebug));
        Append(sb, "pp_lens_dirt", Bool(settings.LensDirt));
        Append(sb, "pp_lens_dirt_intensity", LauncherSettings.FormatFloat(settings.LensDirtIntensity));
        Append(sb, "pp_lens_dirt_threshold", LauncherSettings.FormatFloat(settings.LensDirtThreshold));
        Append(sb, "pp_lens_dirt_gain", LauncherSettings.FormatFloat(settings.LensDirtGain));
        Append(sb, "pp_lens_dirt_debug", Bool(settings.LensDirtDebug));

        // Preserved foreign keys go last, sorted by key ignoring case. Their values are copied
        // exactly as read, quotes included, so nothing is re-quoted.
        if (preserved.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine("# Conservado del toml anterior (hid / extras, no keybind_).");
            foreach (var kv in preserved.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase))
                sb.Append(kv.Key).Append(" = ").AppendLine(kv.Value);
        }

        // Written as UTF-8 without a byte order mark, replacing any existing file.
        File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        return path;
    }

    /// <summary>Update UI fields after host/manual saves config file (read-only into settings).</summary>
    public static void ApplyToml(string path, LauncherSettings settings)
    {
        // A missing or unreadable file leaves settings untouched; read errors are swallowed.
        if (!File.Exists(path))
            return;
        Dictionary<string, string> map;
        try
        {
            map = ReadAllKeys(path);
        }
        catch
        {
            return;
        }

        // Each key is applied only if it is present and non-blank, so absent keys keep the current
        // setting values.
        ApplyScalar(map, "resolution", v => settings.Resolution = Unquote(v));
        ApplyScalar(map, "fullscreen", v => settings.Fullscreen = IsTrue(v));
        // Refresh rate is snapped to 30 or 60: 50 or 59.94 gives 60, and 44.9 gives 30. An
        // unparsable value changes nothing.
        ApplyScalar(map, "video_mode_refresh_rate", v =>
        {
            if (double.TryParse(Unquote(v), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var hz))
                settings.RefreshHz = hz < 45 ? 30 : 60;
        });
        ApplyScalar(map, "log_level", v => settings.LogLevel = Unquote(v));
        ApplyScalar(map, "language", v => settings.GameLanguage = Unquote(v));
        ApplyScalar(map, "occlusion_query_enable", v => settings.OcclusionQuery = IsTrue(v));
        // Only mnk_mode decides the input device; mnk_mouse and the other mouse flags written
        // alongside it are not read back.
        ApplyScalar(map, "mnk_mode", v => settings.InputDevice = IsTrue(v) ? "mouse" : "controller");
        ApplyScalar(map, "mnk_native_invert_y", v => settings.InvertY = IsTrue(v));
        ApplyScalar(map, "mnk_disable_auto_aim", v => settings.DisableAutoAim = IsTrue(v));
        // Numbers parse with invariant culture, and a value that fails to parse is ignored rather
        // than reset.
        ApplyScalar(map, "mnk_native_sensitivity", v =>
        {
            if (double.TryParse(Unquote(v), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s))
                settings.Sensitivity = s;
        });
        ApplyScalar(map, "mnk_vertical_scale", v =>
        {
            if (double.TryParse(Unquote(v), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var s))
                settings.VerticalScale = s;
        });
        ApplyScalar(map, "mnk_mouse_hold_ms", v =>
        {
            if (int.TryParse(Unquote(v), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var n))
                settings.MouseHoldMs = n;
        });
        ApplyScalar(map, "mnk_mouse_min_stick", v =>
        {
            if (int.TryParse(Unquote(v), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var n))
                settings.MouseMinStick = n;
        });
        ApplyScalar(map, "pp_bloom", v => settings.Bloom = IsTrue(v));
        ApplyScalar(map, "pp_wetness", v => settings.Wetness = IsTrue(v));
        ApplyScalar(map, "pp_wetness_debug", v => settings.WetnessDebug = IsTrue(v));
        ApplyScalar(map, "pp_lens_dirt", v => settings.LensDirt = IsTrue(v));
        ApplyScalar(map, "pp_lens_dirt_intensity", v =>
        {
            if (double.TryParse(Unquote(v), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x))
                settings.LensDirtIntensity = x;
        });
        ApplyScalar(map, "pp_lens_dirt_threshold", v =>
        {
            if (double.TryParse(Unquote(v), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x))
                settings.LensDirtThreshold = x;
        });
        ApplyScalar(map, "pp_lens_dirt_gain", v =>
        {
            if (double.TryParse(Unquote(v), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x))
                settings.LensDirtGain = x;
        });
        ApplyScalar(map, "pp_lens_dirt_debug", v => settings.LensDirtDebug = IsTrue(v));

        // Keybinds are indexed by TomlKey ignoring case, so two keybinds sharing a TomlKey would
        // make ToDictionary throw. Only file keys starting with keybind_ are matched, and ones
        // with no matching keybind are ignored.
        var binds = settings.Keybinds
            .Where(b => !string.IsNullOrWhiteSpace(b.TomlKey))
            .ToDictionary(b => b.TomlKey!, b => b, StringComparer.OrdinalIgnoreCase);
        foreach (var kv in map)
        {
            if (!kv.Key.StartsWith("keybind_", StringComparison.OrdinalIgnoreCase))
                continue;
            if (binds.TryGetValue(kv.Key, out var bind))
                bind.Key = Unquote(kv.Value);
        }

        // Raised once, after every field and keybind has been updated.
        settings.NotifyInputChanged();
    }

    private static void ApplyScalar(Dictionary<string, string> map, string key, Action<string> apply)
    {
        if (map.TryGetValue(key, out var raw) && !string.IsNullOrWhiteSpace(raw))
            apply(raw);
    }

    /// <summary>
    /// Accepts true, True or 1, quoted or not; any other text, including TRUE, counts as false.
    /// </summary>
    private static bool IsTrue(string raw)
    {
        var t = Unquote(raw).Trim();
        return t == "true" || t == "True" || t == "1";
    }

    /// <summary>
    /// Writes launcher_input.json in the user data folder, creating the folder if needed. The file
    /// holds the input device, invert Y, sensitivity and one entry per keybind as indented JSON,
    /// and it is replaced on each call.
    /// </summary>
    public static void WriteInputSidecar(string userData, LauncherSettings settings)
    {
        Directory.CreateDirectory(userData);
        var path = Path.Combine(userData, "launcher_input.json");
        var records = new
        {
            inputDevice = settings.InputDevice,
            invertY = settings.InvertY,
            sensitivity = settings.Sensitivity,
            keybinds = settings.Keybinds.Select(b => new { id = b.Id, toml = b.TomlKey, xbox = b.Xbox, action = b.Action, key = b.Key }).ToList()
        };
        File.WriteAllText(path, System.Text.Json.JsonSerializer.Serialize(records, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>
    /// Keeps every key that is neither managed nor a keybind_ key, so entries such as hid_ settings
    /// survive a rewrite.
    /// </summary>
    private static Dictionary<string, string> ReadPreservedKeys(string path)
    {
        var preserved = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var kv in ReadAllKeys(path))
        {
            if (ManagedKeys.Contains(kv.Key))
                continue;
            if (kv.Key.StartsWith("keybind_", StringComparison.OrdinalIgnoreCase))
                continue;
            preserved[kv.Key] = kv.Value;
        }

        return preserved;
    }

    /// <summary>
    /// Flat line parser: blank lines, # comments and [table] headers are skipped, and lines with no
    /// key before '=' are ignored. Key and value are split at the first '=' and trimmed, so a =
    /// "x=y" keeps "x=y" as the value. A later duplicate key overwrites an earlier one, and a
    /// missing file gives an empty map.
    /// </summary>
    private static Dictionary<string, string> ReadAllKeys(string path)
    {
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        if (!File.Exists(path))
            return map;
        foreach (var line in File.ReadAllLines(path))
        {
            var t = line.Trim();
            if (t.Length == 0 || t.StartsWith('#') || t.StartsWith('['))
                continue;
            var eq = t.IndexOf('=');
            if (eq <= 0)
                continue;
            var key = t[..eq].Trim();
            var val = t[(eq + 1)..].Trim();
            if (key.Length > 0)
                map[key] = val;
        }

        return map;
    }

    /// <summary>
    /// Keys the launcher regenerates on every write. They are never preserved from an old file, and
    /// BuildArgs drops file extras that use them; keybind_ keys are excluded separately by prefix.
    /// </summary>
    private static readonly HashSet<string> ManagedKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        "user_data_root", "game_data_root", "cache_root",
        "log_level",
        "gpu_plugin", "render_target_path_d3d12", "native_stencil_value_output_d3d12_intel",
        "vsync", "d3d12_bindless", "gamma_render_target_as_srgb",
        "occlusion_query_enable",
        "resolution", "fullscreen", "video_mode_refresh_rate",
        "mnk_mode", "mnk_mouse", "mnk_native_mouse", "mnk_native_carrier",
        "mnk_native_invert_y", "mnk_native_sensitivity", "mnk_vertical_scale",
        "mnk_disable_auto_aim", "mnk_mouse_hold_ms", "mnk_mouse_min_stick",
        "pp_bloom", "pp_bloom_threshold", "pp_bloom_strength",
        "pp_wetness", "pp_wetness_amount", "pp_wetness_debug",
        "pp_lens_dirt", "pp_lens_dirt_intensity", "pp_lens_dirt_threshold", "pp_lens_dirt_gain", "pp_lens_dirt_debug",
        "language",
    };

    private static void Append(StringBuilder sb, string key, string value) =>
        sb.Append(key).Append(" = ").AppendLine(value);

    private static string Bool(bool value) => value ? "true" : "false";

    /// <summary>
    /// Strips one pair of surrounding double quotes and undoes Quote's escapes; an unquoted value
    /// is returned trimmed but otherwise unchanged.
    /// </summary>
    private static string Unquote(string value)
    {
        value = value.Trim();
        if (value.Length >= 2 && value[0] == '"' && value[^1] == '"')
            return value[1..^1].Replace("\\\"", "\"", StringComparison.Ordinal).Replace("\\\\", "\\", StringComparison.Ordinal);
        return value;
    }

    // TOML-escapa: las rutas de Windows llevan `\`, que en un basic-string
    // `"..."` es un escape (`\U`, `\r`... -> TOML lo rechaza).
    private static string Quote(string value) =>
        "\"" + value.Replace("\\", "\\\\", StringComparison.Ordinal).Replace("\"", "\\\"", StringComparison.Ordinal) + "\"";

    // Las rutas van con barras `/`: Windows acepta ambas como separador y quedan sin escapes.
    private static string ToTomlPath(string path) => path.Replace('\\', '/');

    /// <summary>
    /// True only when iGPU safe mode and prefer-FPS are both on; this selects the RTV path with
    /// native stencil output.
    /// </summary>
    private static bool UseIntelRtv(LauncherSettings settings) =>
        settings.IgpuSafeMode && settings.IgpuPreferFps;

    /// <summary>
    /// One-line summary of the GPU choice; with safe mode on and prefer-FPS off it gives rt=rov
    /// native_stencil=false igpu=True preferFps=False.
    /// </summary>
    public static string DescribeGpuPath(LauncherSettings settings) =>
        "rt=" + RenderTargetPath(settings) +
        " native_stencil=" + (UseIntelRtv(settings) ? "true" : "false") +
        " igpu=" + settings.IgpuSafeMode +
        " preferFps=" + settings.IgpuPreferFps;

    /// <summary>
    /// Three cases: safe mode off gives rtv, safe mode with prefer-FPS gives rtv, and safe mode
    /// alone gives rov. So rov is used only in iGPU safe mode without prefer-FPS.
    /// </summary>
    private static string RenderTargetPath(LauncherSettings settings)
    {
        if (!settings.IgpuSafeMode)
            return "rtv";
        return UseIntelRtv(settings) ? "rtv" : "rov";
    }
}
