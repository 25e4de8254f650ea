/*
 * Maps launcher settings to and from a flat JSON shape with snake_case keys. From copies every
 * LauncherSettings value, and each keybind, into a new SettingsFile ready to be serialized.
 * ToSettings goes the other way after deserialization: it maps schema 0 to 2, turns a null
 * extra_args into an empty string and drops keybinds with a blank id. It then calls
 * MergeDefaultBinds on the result. The property initializers are the values a loaded file keeps
 * when its JSON omits a key, because System.Text.Json leaves unmatched properties untouched.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace TheDarknessLauncher.Models;

/// <summary>Representación persistida del JSON (schema 2), en snake_case.</summary>
internal sealed class SettingsFile
{
    /// <summary>
    /// Both this default and ToSettings give schema 2, so a missing key and an explicit "schema": 0
    /// are read the same way.
    /// </summary>
    [JsonPropertyName("schema")] public int Schema { get; set; } = 2;
    [JsonPropertyName("resolution")] public string Resolution { get; set; } = "1080p";
    [JsonPropertyName("fullscreen")] public bool Fullscreen { get; set; } = true;
    [JsonPropertyName("refresh_hz")] public int RefreshHz { get; set; } = 60;
    [JsonPropertyName("input_device")] public string InputDevice { get; set; } = "mouse";
    [JsonPropertyName("invert_y")] public bool InvertY { get; set; } = true;
    [JsonPropertyName("sensitivity")] public double Sensitivity { get; set; } = 0.2;
    [JsonPropertyName("vertical_scale")] public double VerticalScale { get; set; } = 1.0;
    [JsonPropertyName("disable_auto_aim")] public bool DisableAutoAim { get; set; } = true;
    /// <summary>
    /// Properties without an initializer, such as this one, fall back to false when their key is
    /// absent.
    /// </summary>
    [JsonPropertyName("bloom")] public bool Bloom { get; set; }
    [JsonPropertyName("bloom_threshold")] public double BloomThreshold { get; set; } = 0.08;
    [JsonPropertyName("bloom_strength")] public double BloomStrength { get; set; } = 0.85;
    [JsonPropertyName("wetness")] public bool Wetness { get; set; }
    [JsonPropertyName("wetness_amount")] public double WetnessAmount { get; set; } = 0.7;
    [JsonPropertyName("wetness_debug")] public bool WetnessDebug { get; set; }
    [JsonPropertyName("lens_dirt")] public bool LensDirt { get; set; } = true;
    [JsonPropertyName("lens_dirt_intensity")] public double LensDirtIntensity { get; set; } = 0.95;
    [JsonPropertyName("lens_dirt_threshold")] public double LensDirtThreshold { get; set; } = 0.18;
    [JsonPropertyName("lens_dirt_gain")] public double LensDirtGain { get; set; } = 2.4;
    [JsonPropertyName("lens_dirt_debug")] public bool LensDirtDebug { get; set; }
    [JsonPropertyName("occlusion_query")] public bool OcclusionQuery { get; set; } = true;
    [JsonPropertyName("log_level")] public string LogLevel { get; set; } = "warning";
    /// <summary>
    /// A "extra_args": null in the file is turned back into "" by ToSettings, so callers of the
    /// loaded settings never see null here.
    /// </summary>
    [JsonPropertyName("extra_args")] public string ExtraArgs { get; set; } = "";
    [JsonPropertyName("ui_language")] public string UiLanguage { get; set; } = "es";
    [JsonPropertyName("game_language")] public string GameLanguage { get; set; } = "auto";
    /// <summary>
    /// The JSON key carries an mnk_ prefix that the property name lacks. Renaming the property is
    /// harmless, but changing the attribute string would stop existing files from loading this
    /// value.
    /// </summary>
    [JsonPropertyName("mnk_mouse_hold_ms")] public int MouseHoldMs { get; set; } = 35;
    [JsonPropertyName("mnk_mouse_min_stick")] public int MouseMinStick { get; set; } = 9000;
    [JsonPropertyName("igpu_safe_mode")] public bool IgpuSafeMode { get; set; }
    [JsonPropertyName("igpu_safe_auto_applied")] public bool IgpuSafeAutoApplied { get; set; }
    [JsonPropertyName("igpu_prefer_fps")] public bool IgpuPreferFps { get; set; }
    /// <summary>
    /// Always created non-null when the JSON omits "keybinds"; a "keybinds": null in the file
    /// leaves it null, and ToSettings reads that as an empty list.
    /// </summary>
    [JsonPropertyName("keybinds")] public List<BindFile> Keybinds { get; set; } = new();

    /// <summary>
    /// Schema is always written as 2, whatever s.Schema holds. Each keybind becomes a new BindFile,
    /// so the file's list shares no objects with s.Keybinds. Select needs s.Keybinds to be
    /// non-null.
    /// </summary>
    public static SettingsFile From(LauncherSettings s) => new()
    {
        Schema = 2,
        Resolution = s.Resolution, Fullscreen = s.Fullscreen, RefreshHz = s.RefreshHz,
        InputDevice = s.InputDevice, InvertY = s.InvertY, Sensitivity = s.Sensitivity,
        VerticalScale = s.VerticalScale, DisableAutoAim = s.DisableAutoAim,
        Bloom = s.Bloom, BloomThreshold = s.BloomThreshold, BloomStrength = s.BloomStrength,
        Wetness = s.Wetness, WetnessAmount = s.WetnessAmount, WetnessDebug = s.WetnessDebug,
        LensDirt = s.LensDirt, LensDirtIntensity = s.LensDirtIntensity,
        LensDirtThreshold = s.LensDirtThreshold, LensDirtGain = s.LensDirtGain, LensDirtDebug = s.LensDirtDebug,
        OcclusionQuery = s.OcclusionQuery,
        LogLevel = s.LogLevel, ExtraArgs = s.ExtraArgs,
        UiLanguage = s.UiLanguage, GameLanguage = s.GameLanguage,
        MouseHoldMs = s.MouseHoldMs, MouseMinStick = s.MouseMinStick,
        IgpuSafeMode = s.IgpuSafeMode,
        IgpuSafeAutoApplied = s.IgpuSafeAutoApplied,
        IgpuPreferFps = s.IgpuPreferFps,
        Keybinds = s.Keybinds.Select(b => new BindFile { Id = b.Id, TomlKey = b.TomlKey, Xbox = b.Xbox, Action = b.Action, Key = b.Key }).ToList(),
    };

    /// <summary>
    /// Call this after deserializing. It rebuilds a LauncherSettings field by field and then
    /// filters and completes the keybind list.
    /// </summary>
    public LauncherSettings ToSettings()
    {
        // Apart from ExtraArgs, string values are copied as they were read, without normalization.
        var s = new LauncherSettings
        {
            Schema = Schema == 0 ? 2 : Schema,
            Resolution = Resolution,
            Fullscreen = Fullscreen,
            RefreshHz = RefreshHz,
            InputDevice = InputDevice,
            InvertY = InvertY,
            Sensitivity = Sensitivity,
            VerticalScale = VerticalScale,
            DisableAutoAim = DisableAutoAim,
            Bloom = Bloom,
            BloomThreshold = BloomThreshold,
            BloomStrength = BloomStrength,
            Wetness = Wetness,
            WetnessAmount = WetnessAmount,
            WetnessDebug = WetnessDebug,
            LensDirt = LensDirt,
            LensDirtIntensity = LensDirtIntensity,
            LensDirtThreshold = LensDirtThreshold,
            LensDirtGain = LensDirtGain,
            LensDirtDebug = LensDirtDebug,
            OcclusionQuery = OcclusionQuery,
            LogLevel = LogLevel,
            ExtraArgs = ExtraArgs ?? "",
            UiLanguage = UiLanguage,
            GameLanguage = GameLanguage,
            MouseHoldMs = MouseHoldMs,
            MouseMinStick = MouseMinStick,
            IgpuSafeMode = IgpuSafeMode,
            IgpuSafeAutoApplied = IgpuSafeAutoApplied,
            IgpuPreferFps = IgpuPreferFps,
        };
        // Emptying the list first means it ends up holding only the file's binds plus whatever
        // MergeDefaultBinds adds afterwards.
        s.Keybinds.Clear();
        // The ?? covers a "keybinds": null in the file. In that case the loop runs zero times and
        // only the merged binds remain.
        foreach (var b in Keybinds ?? new())
        {
            // An entry whose id is null, "" or "   " is skipped entirely, even if its other fields
            // are set.
            if (string.IsNullOrWhiteSpace(b.Id))
                continue;
            // Entries are copied in file order. Duplicate ids are not filtered here.
            s.Keybinds.Add(new KeyBind
            {
                Id = b.Id,
                TomlKey = b.TomlKey,
                Xbox = b.Xbox,
                Action = b.Action,
                Key = b.Key,
            });
        }

        // This runs last, so the merge sees the binds loaded from the file.
        s.MergeDefaultBinds();
        return s;
    }
}
