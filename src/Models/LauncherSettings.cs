using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace TheDarknessLauncher.Models;

/// <summary>In-memory launcher settings; the defaults match SettingsFile's initial values.</summary>
public sealed class LauncherSettings : INotifyPropertyChanged
{
    private int _schema = 2;
    private string _resolution = "1080p";
    private bool _fullscreen = true;
    private int _refreshHz = 60;
    private string _inputDevice = "mouse";
    private bool _invertY = true;
    private double _sensitivity = 0.2;
    private double _verticalScale = 1.0;
    private bool _disableAutoAim = true;
    private bool _bloom;
    private double _bloomThreshold = 0.08;
    private double _bloomStrength = 0.85;
    private bool _wetness;
    private double _wetnessAmount = 0.7;
    private bool _wetnessDebug;
    private bool _lensDirt = true;
    private double _lensDirtIntensity = 0.95;
    private double _lensDirtThreshold = 0.18;
    private double _lensDirtGain = 2.4;
    private bool _lensDirtDebug;
    private bool _occlusionQuery = true;
    private string _logLevel = "warning";
    private string _extraArgs = "";
    private string _uiLanguage = "es";
    private string _gameLanguage = "auto";
    private int _mouseHoldMs = 35;
    private int _mouseMinStick = 9000;
    private bool _igpuSafeMode;
    private bool _igpuSafeAutoApplied;
    private bool _igpuPreferFps;
    private string _capturingBindId = "";

    public event PropertyChangedEventHandler? PropertyChanged;

    public int Schema { get => _schema; set => Set(ref _schema, value); }
    public string Resolution { get => _resolution; set => Set(ref _resolution, value); }
    public bool Fullscreen { get => _fullscreen; set => Set(ref _fullscreen, value); }
    public int RefreshHz { get => _refreshHz; set => Set(ref _refreshHz, value); }

    public string InputDevice
    {
        get => _inputDevice;
        set { if (Set(ref _inputDevice, value)) OnPropertyChanged(nameof(IsMouse)); }
    }

    public bool IsMouse => InputDevice == "mouse";
    public bool InvertY { get => _invertY; set => Set(ref _invertY, value); }
    public double Sensitivity { get => _sensitivity; set => Set(ref _sensitivity, value); }
    public double VerticalScale { get => _verticalScale; set => Set(ref _verticalScale, value); }
    public bool DisableAutoAim { get => _disableAutoAim; set => Set(ref _disableAutoAim, value); }
    public bool Bloom { get => _bloom; set => Set(ref _bloom, value); }
    public double BloomThreshold { get => _bloomThreshold; set => Set(ref _bloomThreshold, value); }
    public double BloomStrength { get => _bloomStrength; set => Set(ref _bloomStrength, value); }
    public bool Wetness { get => _wetness; set => Set(ref _wetness, value); }
    public double WetnessAmount { get => _wetnessAmount; set => Set(ref _wetnessAmount, value); }
    public bool WetnessDebug { get => _wetnessDebug; set => Set(ref _wetnessDebug, value); }
    public bool LensDirt { get => _lensDirt; set => Set(ref _lensDirt, value); }
    public double LensDirtIntensity { get => _lensDirtIntensity; set => Set(ref _lensDirtIntensity, value); }
    public double LensDirtThreshold { get => _lensDirtThreshold; set => Set(ref _lensDirtThreshold, value); }
    public double LensDirtGain { get => _lensDirtGain; set => Set(ref _lensDirtGain, value); }
    public bool LensDirtDebug { get => _lensDirtDebug; set => Set(ref _lensDirtDebug, value); }
    public bool OcclusionQuery { get => _occlusionQuery; set => Set(ref _occlusionQuery, value); }
    public string LogLevel { get => _logLevel; set => Set(ref _logLevel, value); }
    public string ExtraArgs { get => _extraArgs; set => Set(ref _extraArgs, value); }
    public string UiLanguage { get => _uiLanguage; set => Set(ref _uiLanguage, value); }
    public string GameLanguage { get => _gameLanguage; set => Set(ref _gameLanguage, value); }
    public int MouseHoldMs { get => _mouseHoldMs; set => Set(ref _mouseHoldMs, value); }
    public int MouseMinStick { get => _mouseMinStick; set => Set(ref _mouseMinStick, value); }
    public bool IgpuSafeMode { get => _igpuSafeMode; set => Set(ref _igpuSafeMode, value); }
    public bool IgpuSafeAutoApplied { get => _igpuSafeAutoApplied; set => Set(ref _igpuSafeAutoApplied, value); }
    public bool IgpuPreferFps { get => _igpuPreferFps; set => Set(ref _igpuPreferFps, value); }

    public ObservableCollection<KeyBind> Keybinds { get; } = new();

    /// <summary>Id of the bind waiting for a key; empty when no capture runs. Not saved.</summary>
    public string CapturingBindId
    {
        get => _capturingBindId;
        set { if (Set(ref _capturingBindId, value)) OnPropertyChanged(nameof(IsCapturingBind)); }
    }

    public bool IsCapturingBind => !string.IsNullOrEmpty(CapturingBindId);

    /// <summary>Always with a decimal point, so that TOML reads a float: 1 gives "1.0".</summary>
    public static string FormatFloat(double value)
    {
        var text = value.ToString(CultureInfo.InvariantCulture);
        return text.Contains('.') || text.Contains('E') ? text : text + ".0";
    }

    /// <summary>One flag per line; blank lines are dropped.</summary>
    public List<string> ParseExtraArgs() =>
        ExtraArgs.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0).ToList();

    public void MergeDefaultBinds()
    {
        foreach (var def in KeyBind.Defaults)
        {
            if (FindBind(def.Id) is not null)
                continue;
            Keybinds.Add(new KeyBind { Id = def.Id, TomlKey = def.TomlKey, Xbox = def.Xbox, Action = def.Action, Key = def.Key });
        }
    }

    public bool TrySetBind(string id, string key)
    {
        var bind = FindBind(id);
        if (bind is null)
            return false;
        bind.Key = key;
        return true;
    }

    /// <summary>720p windowed at 30 Hz with no post-process, as the igpu_safe and igpu_active texts say.</summary>
    public void ApplyIgpuSafeProfile()
    {
        Resolution = "720p";
        Fullscreen = false;
        RefreshHz = 30;
        Bloom = false;
        Wetness = false;
        WetnessDebug = false;
        LensDirt = false;
        LensDirtDebug = false;
    }

    /// <summary>Raised once after a bulk change, such as reading the_darkness.toml.</summary>
    public void NotifyInputChanged()
    {
        foreach (var name in new[]
                 {
                     nameof(InputDevice), nameof(IsMouse), nameof(InvertY), nameof(DisableAutoAim),
                     nameof(Sensitivity), nameof(VerticalScale), nameof(MouseHoldMs), nameof(MouseMinStick),
                     nameof(Keybinds),
                 })
            OnPropertyChanged(name);
    }

    private KeyBind? FindBind(string id) =>
        Keybinds.FirstOrDefault(b => string.Equals(b.Id, id, StringComparison.OrdinalIgnoreCase));

    private bool Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;
        field = value;
        OnPropertyChanged(name);
        return true;
    }

    private void OnPropertyChanged(string? name) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
