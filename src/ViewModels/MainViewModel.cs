/*
 * A WPF view model for a game launcher that ties the settings, detection, install and launch
 * services to the window. The constructor builds every service from one shared PortPaths and loads
 * the saved settings. It then localizes the keybinds, wires the commands, probes the GPU and runs
 * detection. Commands are gated by the _isBusy, _showProgress and _isInstalled flags, so
 * RaiseCommands must run after any of them changes. Every install route converges on
 * RunInstallAsync, which owns the cancellation source and reports progress. Key capture starts in
 * BeginCapture and ends when the window forwards a key or mouse press to HandleCaptureKey or
 * HandleCaptureMouse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TheDarknessLauncher.Models;
using TheDarknessLauncher.Services;

namespace TheDarknessLauncher.ViewModels;

/// <summary>
/// Holds the single LauncherSettings instance for the window's lifetime; later code copies values
/// into it and never swaps in a new object, so bindings and the PropertyChanged handler attached in
/// the constructor stay valid.
/// </summary>
public sealed class MainViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Every service is built from this one instance, so they all resolve the same folders.
    /// </summary>
    private readonly PortPaths _paths;
    private readonly LoggingService _log;
    private readonly GameDetectionService _detect;
    private readonly InstallationService _install;
    private readonly LaunchService _launch;
    private readonly SettingsService _settingsService;

    private int _progressPercent;
    private bool _isInstalled;
    /// <summary>
    /// Plain field with no change notification; anything that flips it must call RaiseCommands, or
    /// buttons keep their old enabled state.
    /// </summary>
    private bool _isBusy;
    /// <summary>
    /// Together with _showSettings, this decides the visible panel; ShowHome, ShowTabs and
    /// SelectedTabIndex are all derived from these two flags.
    /// </summary>
    private bool _showProgress;
    private bool _showSettings;
    private ImageSource? _bannerImage;
    private ImageSource? _logoImage;
    /// <summary>
    /// Non-null only while RunInstallAsync is running; CancelInstall uses null to tell a kept error
    /// panel apart from a running install.
    /// </summary>
    private CancellationTokenSource? _installCts;
    private string _statusText = "Comprobando instalación...";
    private string _progressText = "";
    private string _errorText = "";
    private string _settingsStatus = "";
    private string _infoText = "";
    /// <summary>
    /// Set 250 ms ahead when capture starts, so the click that pressed the capture button is not
    /// recorded as the new binding.
    /// </summary>
    private DateTime _ignoreMouseCaptureUntil = DateTime.MinValue;

    /// <summary>
    /// Empty until ApplyIgpuPolicy fills it during construction; RefreshDetection and the Settings
    /// handler append it to InfoText.
    /// </summary>
    public string GpuSummary { get; private set; } = "";
    public IReadOnlyList<LanguageChoice> GameLanguageItems { get; private set; } = Array.Empty<LanguageChoice>();

    public IReadOnlyList<string> Resolutions { get; } = new[] { "720p", "1080p", "1440p", "2160p" };
    public IReadOnlyList<string> LogLevels { get; } = new[] { "error", "warning", "info", "debug" };

    /// <summary>
    /// Order matters: Loc needs the loaded UiLanguage, ApplyLocalizedBinds needs Loc, and
    /// ApplyIgpuPolicy must run before RefreshDetection so GpuSummary is set when InfoText is
    /// composed.
    /// </summary>
    public MainViewModel()
    {
        _paths = new PortPaths(null);
        _log = new LoggingService(_paths);
        var config = new ConfigService(_paths, _log);
        _settingsService = new SettingsService(_paths, _log);
        var hash = new HashService();
        var extract = new ExtractionService(_paths, _log);
        _detect = new GameDetectionService(_paths, config, _log);
        _install = new InstallationService(_paths, config, hash, extract, _log);
        _launch = new LaunchService(_paths, config, _settingsService, _log);

        Settings = _settingsService.Load();
        Loc = new Loc { Language = Settings.UiLanguage };
        ApplyLocalizedBinds();
        // A failure to write the game TOML is only logged, so the launcher still opens.
        try { _settingsService.WriteGameToml(Settings); }
        catch (Exception ex) { _log.Warn("the_darkness.toml: " + ex.Message); }

        // Play needs both a detected install and no running install job.
        PlayCommand = new RelayCommand(Play, () => _isInstalled && !_isBusy);
        SelectIsoCommand = new AsyncRelayCommand(SelectAndInstallAsync, () => !_isBusy);
        SelectFolderCommand = new AsyncRelayCommand(SelectFolderAndInstallAsync, () => !_isBusy);
        RepairCommand = new AsyncRelayCommand(RepairAsync, () => !_isBusy);
        // Enabled whenever the progress panel is visible, including the error state that
        // RunInstallAsync keeps on screen, where it simply hides the panel.
        CancelCommand = new RelayCommand(CancelInstall, () => _showProgress);
        ExitCommand = new RelayCommand(() => System.Windows.Application.Current?.Shutdown());
        OpenSettingsCommand = new RelayCommand(OpenSettings, () => !_isBusy);
        CloseSettingsCommand = new RelayCommand(CloseSettings, () => !_isBusy);
        // These commands have no condition and are therefore always enabled.
        SaveSettingsCommand = new RelayCommand(SaveSettings);
        RestoreDefaultsCommand = new RelayCommand(RestoreDefaults);
        OpenProfileFolderCommand = new RelayCommand(OpenProfileFolder);
        OpenAssetsFolderCommand = new RelayCommand(OpenAssetsFolder);
        CaptureBindCommand = new RelayCommand<KeyBind>(BeginCapture);
        ResetBindCommand = new RelayCommand<KeyBind>(ResetBind);
        CreateDesktopShortcutCommand = new RelayCommand(CreateDesktopShortcut);
        SetLanguageEsCommand = new RelayCommand(() => SetUiLanguage("es"));
        SetLanguageEnCommand = new RelayCommand(() => SetUiLanguage("en"));
        RefreshGameLanguageItems();
        LoadBranding();
        // Attached once to the Settings object. This is enough because CopySettings writes into
        // that same object instead of replacing it.
        Settings.PropertyChanged += (_, e) =>
        {
            // Only the two iGPU switches affect the hint. InfoText is rewritten only when safe
            // mode is on, so turning it off leaves the previous text in place.
            if (e.PropertyName is nameof(LauncherSettings.IgpuSafeMode) or nameof(LauncherSettings.IgpuPreferFps))
            {
                OnPropertyChanged(nameof(ShowIgpuHint));
                if (Settings.IgpuSafeMode)
                    InfoText = Loc.IgpuActive + "  " + GpuSummary;
            }
        };
        ApplyIgpuPolicy();
        RefreshDetection();
    }

    /// <summary>
    /// True on integrated-only machines even when safe mode is off, so the hint still appears
    /// there.
    /// </summary>
    public bool ShowIgpuHint => GpuProbe.IsIntegratedOnly || Settings.IgpuSafeMode;

    public Loc Loc { get; }
    public LauncherSettings Settings { get; private set; }
    public string Title => "THE DARKNESS";
    public string Subtitle => "GWRECOMP";
    /// <summary>
    /// Depends on Loc, so SetUiLanguage raises it by hand after a language switch.
    /// </summary>
    public string PortVersion => Loc.PortVersion + ": " + PortPaths.LauncherVersion;
    public string ProfilePath => _paths.UserData;
    public string SettingsPath => _paths.LauncherToml;
    public string AssetsPath => _paths.AssetsDir;
    public ImageSource? BannerImage
    {
        get => _bannerImage;
        // HasBanner is computed, so it is raised here, and only when the image actually changed.
        private set { if (SetField(ref _bannerImage, value)) OnPropertyChanged(nameof(HasBanner)); }
    }

    public ImageSource? LogoImage
    {
        get => _logoImage;
        private set { if (SetField(ref _logoImage, value)) OnPropertyChanged(nameof(HasLogo)); }
    }

    public bool HasBanner => BannerImage is not null;
    public bool HasLogo => LogoImage is not null;

    public string StatusText
    {
        get => _statusText;
        private set => SetField(ref _statusText, value);
    }

    public string ProgressText
    {
        get => _progressText;
        private set => SetField(ref _progressText, value);
    }

    public string ErrorText
    {
        get => _errorText;
        private set => SetField(ref _errorText, value);
    }

    public string InfoText
    {
        get => _infoText;
        private set => SetField(ref _infoText, value);
    }

    public string SettingsStatus
    {
        get => _settingsStatus;
        private set => SetField(ref _settingsStatus, value);
    }

    public int ProgressPercent
    {
        get => _progressPercent;
        private set => SetField(ref _progressPercent, value);
    }

    public bool IsInstalled
    {
        get => _isInstalled;
        // PlayCommand reads _isInstalled, so a real change re-queries the commands.
        private set { if (SetField(ref _isInstalled, value)) RaiseCommands(); }
    }

    public bool ShowProgress
    {
        get => _showProgress;
        // Raises the three derived properties, and also the commands, because CancelCommand reads
        // _showProgress.
        private set
        {
            if (SetField(ref _showProgress, value))
            {
                OnPropertyChanged(nameof(ShowHome));
                OnPropertyChanged(nameof(ShowTabs));
                OnPropertyChanged(nameof(SelectedTabIndex));
                RaiseCommands();
            }
        }
    }

    public bool ShowSettings
    {
        get => _showSettings;
        // Unlike ShowProgress, no command condition reads this flag, so the commands are not
        // re-queried.
        private set
        {
            if (SetField(ref _showSettings, value))
            {
                OnPropertyChanged(nameof(ShowHome));
                OnPropertyChanged(nameof(ShowTabs));
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }
    }

    public bool ShowHome => !ShowProgress && !ShowSettings;
    public bool ShowTabs => !ShowProgress;

    /// <summary>
    /// Maps the tab control to the settings panel: index 0 is home, and any value of 1 or more (for
    /// example 2) means settings. Leaving the settings tab goes through CloseSettings, so the
    /// settings are saved.
    /// </summary>
    public int SelectedTabIndex
    {
        get => ShowSettings ? 1 : 0;
        set
        {
            // Tab switches are ignored during an install or while the progress panel is up; the
            // getter still reports the unchanged state.
            if (_isBusy || ShowProgress) return;
            var wantsSettings = value >= 1;
            if (wantsSettings == ShowSettings) return;
            if (wantsSettings) OpenSettings();
            else CloseSettings();
        }
    }

    public ICommand PlayCommand { get; }
    public ICommand SelectIsoCommand { get; }
    public ICommand SelectFolderCommand { get; }
    public ICommand RepairCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand ExitCommand { get; }
    public ICommand OpenSettingsCommand { get; }
    public ICommand CloseSettingsCommand { get; }
    public ICommand SaveSettingsCommand { get; }
    public ICommand RestoreDefaultsCommand { get; }
    public ICommand OpenProfileFolderCommand { get; }
    public ICommand OpenAssetsFolderCommand { get; }
    public ICommand CaptureBindCommand { get; }
    public ICommand ResetBindCommand { get; }
    public ICommand CreateDesktopShortcutCommand { get; }
    public ICommand SetLanguageEsCommand { get; }
    public ICommand SetLanguageEnCommand { get; }

    /// <summary>
    /// Derived from Settings, so each change to the capture state has to raise it explicitly.
    /// </summary>
    public string CaptureHint => Settings.IsCapturingBind
        ? Loc.CaptureHintActive
        : Loc.CaptureHintIdle;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Called at startup, by RepairAsync, and after every install outcome. Any exception from
    /// detection is treated as "not installed", with the message shown as the error.
    /// </summary>
    public void RefreshDetection()
    {
        try
        {
            var result = _detect.Detect();
            IsInstalled = result.IsInstalled;
            StatusText = result.StatusText;
            // The missing-file list appears only when detection reports not installed; for two
            // missing files a and b it reads "Faltan archivos: a, b", and with none it stays
            // empty.
            ErrorText = result.IsInstalled
                ? ""
                : (result.MissingEssential.Count > 0
                    ? "Faltan archivos: " + string.Join(", ", result.MissingEssential)
                    : "");
            if (Settings.IgpuSafeMode)
                InfoText = Loc.IgpuActive + "  " + GpuSummary;
        }
        catch (Exception ex)
        {
            _log.Error("detección", ex);
            IsInstalled = false;
            StatusText = "Juego no instalado";
            ErrorText = ex.Message;
        }
    }

    /// <summary>
    /// Returns true when the key was used by an active capture, so the caller can mark it handled;
    /// it returns false when no capture is running, letting the key through.
    /// </summary>
    public bool HandleCaptureKey(Key key)
    {
        if (!Settings.IsCapturingBind)
            return false;
        // Escape cancels the capture without changing the binding.
        if (key == Key.Escape)
        {
            Settings.CapturingBindId = "";
            OnPropertyChanged(nameof(CaptureHint));
            SettingsStatus = Loc.CaptureCancelled;
            return true;
        }
        // A bare modifier is swallowed but capture stays open, so the next key is read together
        // with the current Keyboard.Modifiers.
        if (HostKeys.IsModifierOnly(key))
            return true;
        var name = HostKeys.FromWpf(key, Keyboard.Modifiers);
        // An empty name means HostKeys had no mapping for the key; the press is swallowed and
        // capture keeps waiting.
        if (name.Length == 0)
            return true;
        ApplyCapturedKey(name);
        return true;
    }

    public bool HandleCaptureMouse(MouseButton button)
    {
        if (!Settings.IsCapturingBind)
            return false;
        // Clicks inside the 250 ms window set by BeginCapture are swallowed without ending the
        // capture.
        if (DateTime.UtcNow < _ignoreMouseCaptureUntil)
            return true;
        ApplyCapturedKey(HostKeys.FromMouse(button));
        return true;
    }

    /// <summary>
    /// Clears any pending capture, reapplies the iGPU profile and saves before launching, so the
    /// launched game reads current settings. The status is set only if Launch returns without
    /// throwing.
    /// </summary>
    private void Play()
    {
        try
        {
            ErrorText = "";
            Settings.CapturingBindId = "";
            PrepareVideoForLaunch();
            _settingsService.Save(Settings);
            _launch.Launch(Settings);
            SettingsStatus = Loc.SavedLaunching;
        }
        catch (Exception ex)
        {
            _log.Error("launch", ex);
            ErrorText = ex.Message;
        }
    }

    private void OpenSettings()
    {
        Settings.CapturingBindId = "";
        SettingsStatus = "";
        // Opening does not save anything; saving happens on close, on Save or on Play.
        ShowSettings = true;
    }

    /// <summary>
    /// Saves on close; a failed save is shown in SettingsStatus but the panel still closes, and the
    /// edits stay in memory.
    /// </summary>
    private void CloseSettings()
    {
        Settings.CapturingBindId = "";
        try
        {
            PrepareVideoForLaunch();
            var path = _settingsService.Save(Settings);
            SettingsStatus = Loc.Saved + " " + path;
        }
        catch (Exception ex)
        {
            _log.Error("save settings", ex);
            SettingsStatus = Loc.SaveFailed + " " + ex.Message;
        }
        ShowSettings = false;
    }

    /// <summary>
    /// Same save path as CloseSettings but keeps the panel open and puts the path on its own line.
    /// </summary>
    private void SaveSettings()
    {
        try
        {
            Settings.CapturingBindId = "";
            PrepareVideoForLaunch();
            var path = _settingsService.Save(Settings);
            SettingsStatus = Loc.Saved + "\n" + path;
        }
        catch (Exception ex)
        {
            _log.Error("save settings", ex);
            SettingsStatus = Loc.SaveFailed + " " + ex.Message;
        }
    }

    /// <summary>
    /// Resets values in memory only; nothing is written until the next Save, Close or Play.
    /// </summary>
    private void RestoreDefaults()
    {
        var defaults = new LauncherSettings();
        defaults.MergeDefaultBinds();
        // The UI language is the header's choice, saved on its own; keeping it leaves Loc in step.
        defaults.UiLanguage = Loc.Language;
        // Copying into the existing object keeps bindings and the PropertyChanged subscription
        // working.
        CopySettings(defaults);
        Settings.CapturingBindId = "";
        SettingsStatus = Loc.RestoredHint;
    }

    /// <summary>
    /// Field-by-field copy into the live Settings. Any property added to LauncherSettings must be
    /// added here too, or RestoreDefaults will leave it unchanged.
    /// </summary>
    private void CopySettings(LauncherSettings source)
    {
        Settings.Resolution = source.Resolution;
        Settings.Fullscreen = source.Fullscreen;
        Settings.RefreshHz = source.RefreshHz;
        Settings.InputDevice = source.InputDevice;
        Settings.InvertY = source.InvertY;
        Settings.Sensitivity = source.Sensitivity;
        Settings.VerticalScale = source.VerticalScale;
        Settings.DisableAutoAim = source.DisableAutoAim;
        Settings.Bloom = source.Bloom;
        Settings.BloomThreshold = source.BloomThreshold;
        Settings.BloomStrength = source.BloomStrength;
        Settings.Wetness = source.Wetness;
        Settings.WetnessAmount = source.WetnessAmount;
        Settings.WetnessDebug = source.WetnessDebug;
        Settings.LensDirt = source.LensDirt;
        Settings.LensDirtIntensity = source.LensDirtIntensity;
        Settings.LensDirtThreshold = source.LensDirtThreshold;
        Settings.LensDirtGain = source.LensDirtGain;
        Settings.LensDirtDebug = source.LensDirtDebug;
        Settings.OcclusionQuery = source.OcclusionQuery;
        Settings.LogLevel = source.LogLevel;
        Settings.ExtraArgs = source.ExtraArgs;
        Settings.UiLanguage = source.UiLanguage;
        Settings.GameLanguage = source.GameLanguage;
        Settings.MouseHoldMs = source.MouseHoldMs;
        Settings.MouseMinStick = source.MouseMinStick;
        Settings.IgpuSafeMode = source.IgpuSafeMode;
        Settings.IgpuSafeAutoApplied = source.IgpuSafeAutoApplied;
        Settings.IgpuPreferFps = source.IgpuPreferFps;
        // Keybinds are rebuilt as new KeyBind objects, so the live list shares no instances with
        // the source.
        Settings.Keybinds.Clear();
        foreach (var bind in source.Keybinds)
        {
            Settings.Keybinds.Add(new KeyBind
            {
                Id = bind.Id,
                TomlKey = bind.TomlKey,
                Xbox = bind.Xbox,
                Action = bind.Action,
                Key = bind.Key,
            });
        }
        Settings.NotifyInputChanged();
        // Reapplies the default TomlKey and Xbox and the localized labels on the copied binds.
        ApplyLocalizedBinds();
        // Raising Settings itself makes bindings re-read every property shown from it.
        OnPropertyChanged(nameof(Settings));
    }

    /// <summary>
    /// Matches each bind to its default by Id, ignoring case, and always resets TomlKey and Xbox
    /// from that default while keeping the user's Key. The Action label is rebuilt in the current
    /// language; binds with no default keep their fields but still get a label.
    /// </summary>
    private void ApplyLocalizedBinds()
    {
        foreach (var bind in Settings.Keybinds)
        {
            var def = KeyBind.Defaults.FirstOrDefault(d =>
                string.Equals(d.Id, bind.Id, StringComparison.OrdinalIgnoreCase));
            if (def is not null)
            {
                bind.TomlKey = def.TomlKey;
                bind.Xbox = def.Xbox;
            }
            bind.Action = Loc.BindAction(bind.Id);
        }
        OnPropertyChanged(nameof(CaptureHint));
    }

    private void SetUiLanguage(string language)
    {
        // Loc is switched first so the labels and the "auto" game-language entry are built in the
        // new language.
        Loc.Language = language;
        Settings.UiLanguage = language;
        ApplyLocalizedBinds();
        // The new list clears the ComboBox selection and its binding writes null; setting the
        // value back makes the binding select the matching new item.
        var gameLanguage = Settings.GameLanguage;
        RefreshGameLanguageItems();
        Settings.GameLanguage = gameLanguage;
        OnPropertyChanged(nameof(Loc));
        OnPropertyChanged(nameof(PortVersion));
        OnPropertyChanged(nameof(CaptureHint));
        // A failed save is only logged; the language change still applies for this session.
        try { _settingsService.Save(Settings); }
        catch (Exception ex) { _log.Error("save language", ex); }
    }

    private void RefreshGameLanguageItems()
    {
        // Only the "auto" label is localized; the other languages keep their own names.
        GameLanguageItems = new[]
        {
            new LanguageChoice("auto", Loc.LangAuto),
            new LanguageChoice("en", "English"),
            new LanguageChoice("es", "Español"),
            new LanguageChoice("fr", "Français"),
            new LanguageChoice("de", "Deutsch"),
            new LanguageChoice("it", "Italiano"),
        };
        OnPropertyChanged(nameof(GameLanguageItems));
    }

    private void LoadBranding()
    {
        // HasLogo and HasBanner follow whatever LoadBitmap returns, through the setters above.
        LogoImage = Branding.LoadBitmap(_paths.LogoPng);
        BannerImage = Branding.LoadBitmap(_paths.BannerPng);
    }

    private void CreateDesktopShortcut()
    {
        try
        {
            // Falls back to Launcher.exe in the app's base directory when the process path is
            // null, blank or missing on disk.
            var exe = Environment.ProcessPath ?? "";
            if (string.IsNullOrWhiteSpace(exe) || !System.IO.File.Exists(exe))
                exe = System.IO.Path.Combine(AppContext.BaseDirectory, "Launcher.exe");
            var path = ShortcutService.CreateDesktopShortcut(exe, _paths.IconIco, "The Darkness GWRECOMP");
            InfoText = Loc.ShortcutCreated + " " + path;
            // A successful shortcut clears any earlier error shown on the main panel.
            ErrorText = "";
        }
        catch (Exception ex)
        {
            _log.Error("desktop shortcut", ex);
            ErrorText = ex.Message;
        }
    }

    private void OpenAssetsFolder()
    {
        try
        {
            // Creating the folder first gives the shell something to open even on a first run.
            System.IO.Directory.CreateDirectory(_paths.AssetsDir);
            // UseShellExecute hands the folder path to the shell, which opens it instead of trying
            // to execute it.
            Process.Start(new ProcessStartInfo
            {
                FileName = _paths.AssetsDir,
                UseShellExecute = true,
            });
        }
        catch (Exception ex)
        {
            ErrorText = "No se pudo abrir Assets: " + ex.Message;
        }
    }

    private void OpenProfileFolder()
    {
        try
        {
            System.IO.Directory.CreateDirectory(_paths.UserData);
            Process.Start(new ProcessStartInfo
            {
                FileName = _paths.UserData,
                UseShellExecute = true,
            });
        }
        catch (Exception ex)
        {
            // Reported in SettingsStatus, unlike the Assets folder error, which goes to ErrorText.
            SettingsStatus = "No se pudo abrir la carpeta: " + ex.Message;
        }
    }

    private void BeginCapture(KeyBind? bind)
    {
        // RelayCommand<T> passes null for a missing parameter or one of another type, so such
        // calls do nothing.
        if (bind is null)
            return;
        Settings.CapturingBindId = bind.Id;
        _ignoreMouseCaptureUntil = DateTime.UtcNow.AddMilliseconds(250);
        OnPropertyChanged(nameof(CaptureHint));
    }

    /// <summary>
    /// Restores the default Key as well as the fields ApplyLocalizedBinds resets. When the Id has
    /// no default, only the capture is cleared and the status shows the bind's current values.
    /// </summary>
    private void ResetBind(KeyBind? bind)
    {
        if (bind is null)
            return;
        var def = KeyBind.Defaults.FirstOrDefault(d =>
            string.Equals(d.Id, bind.Id, StringComparison.OrdinalIgnoreCase));
        if (def is not null)
        {
            bind.TomlKey = def.TomlKey;
            bind.Xbox = def.Xbox;
            bind.Action = Loc.BindAction(bind.Id);
            bind.Key = def.Key;
        }
        Settings.CapturingBindId = "";
        OnPropertyChanged(nameof(CaptureHint));
        SettingsStatus = "«" + bind.XboxDisplay + "» " + bind.Key;
    }

    private void ApplyCapturedKey(string key)
    {
        // The result of TrySetBind is ignored; capture ends and the status shows the key name
        // either way.
        Settings.TrySetBind(Settings.CapturingBindId, key);
        Settings.CapturingBindId = "";
        OnPropertyChanged(nameof(CaptureHint));
        SettingsStatus = key;
    }

    /// <summary>
    /// Runs once at startup. On an integrated-only GPU, safe mode is forced only while
    /// IgpuSafeAutoApplied is false; setting and saving that flag here means a user who later turns
    /// safe mode off keeps that choice. RestoreDefaults copies the default flag value back.
    /// </summary>
    private void ApplyIgpuPolicy()
    {
        GpuProbe.Refresh();
        GpuSummary = GpuProbe.Summary;
        OnPropertyChanged(nameof(GpuSummary));
        OnPropertyChanged(nameof(ShowIgpuHint));
        _log.Info("GPU: " + GpuSummary + " integratedOnly=" + GpuProbe.IsIntegratedOnly);
        if (GpuProbe.IsIntegratedOnly && !Settings.IgpuSafeAutoApplied)
        {
            Settings.IgpuSafeMode = true;
            Settings.IgpuSafeAutoApplied = true;
            Settings.ApplyIgpuSafeProfile();
            _log.Warn("Modo iGPU auto: 720p ventana, sin postproceso (Intel sin GPU dedicada)");
            try { _settingsService.Save(Settings); }
            catch (Exception ex) { _log.Warn("igpu save: " + ex.Message); }
        }
        // Runs on every start, outside the branch, with whatever mode is in effect.
        HostPpGuard.Apply(_paths, Settings.IgpuSafeMode);
    }

    /// <summary>
    /// Runs before every save and launch. While safe mode is on, it overwrites video values edited
    /// in the settings panel with the safe profile.
    /// </summary>
    private void PrepareVideoForLaunch()
    {
        if (Settings.IgpuSafeMode)
            Settings.ApplyIgpuSafeProfile();
        HostPpGuard.Apply(_paths, Settings.IgpuSafeMode);
        OnPropertyChanged(nameof(ShowIgpuHint));
    }

    /// <summary>
    /// Checks run in order: a path was picked, the file exists, then extract-xiso is present. Each
    /// failure returns before RunInstallAsync, so the busy state and progress panel are never
    /// entered.
    /// </summary>
    private async Task SelectAndInstallAsync()
    {
        ErrorText = "";
        var isoPath = IsoFilePicker.PickIso(_log);
        if (string.IsNullOrWhiteSpace(isoPath))
        {
            _log.Info("ISO dialog cancelado o vacio");
            StatusText = "No se eligió ISO";
            ErrorText = "El diálogo se cerró sin un archivo. Si pulsaste Abrir y no pasó nada, vuelve a elegir la ISO.";
            return;
        }

        if (!File.Exists(isoPath))
        {
            var missing = "No se puede leer el archivo:\n" + isoPath + "\n\nSi está dentro de un zip, extrae el .iso a una carpeta primero. Si está en OneDrive, clic derecho > Liberar espacio.";
            _log.Error(missing.Replace("\n", " "));
            ErrorText = missing;
            StatusText = "ISO no accesible";
            System.Windows.MessageBox.Show(missing, "The Darkness — ISO", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Example: a 1,610,612,736-byte ISO is shown as "1.50 GB" through FormatSize.
        var size = new FileInfo(isoPath).Length;
        StatusText = "ISO cargada: " + Path.GetFileName(isoPath) + " (" + FormatSize(size) + ")";
        _log.Info($"ISO elegida: {isoPath} size={size}");
        ZoneUnblocker.Unblock(isoPath);

        if (!File.Exists(_paths.ExtractXiso))
        {
            var msg =
                "No se encontró extract-xiso.exe junto al launcher ni en PATH.\n\n" +
                "ISO lista: " + isoPath + "\n\n" +
                "Copia extract-xiso.exe a:\n" + Path.Combine(_paths.Root, "tools", "extract-xiso.exe");
            _log.Error(msg.Replace("\n", " "));
            ErrorText = msg;
            System.Windows.MessageBox.Show(msg, "The Darkness — falta extract-xiso", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        await RunInstallAsync((progress, ct) => _install.InstallFromIsoAsync(isoPath, progress, ct));
    }

    /// <summary>
    /// No existence check on the folder here; that is left to InstallFromDirectoryAsync.
    /// </summary>
    private async Task SelectFolderAndInstallAsync()
    {
        ErrorText = "";
        var folder = IsoFilePicker.PickFolder(_log);
        if (string.IsNullOrWhiteSpace(folder))
        {
            _log.Info("folder dialog cancelado o vacio");
            StatusText = "No se eligió carpeta";
            ErrorText = "El diálogo se cerró sin una carpeta.";
            return;
        }

        StatusText = "Carpeta: " + folder;
        await RunInstallAsync((progress, ct) => _install.InstallFromDirectoryAsync(folder, progress, ct));
    }

    /// <summary>
    /// Asks for an ISO only when detection fails; a valid install just gets a message, and there is
    /// no folder route here.
    /// </summary>
    private async Task RepairAsync()
    {
        RefreshDetection();
        if (IsInstalled)
        {
            StatusText = "Juego instalado";
            ErrorText = "La instalación parece válida. Si el juego no arranca, selecciona de nuevo la ISO.";
            return;
        }
        await SelectAndInstallAsync();
    }

    /// <summary>
    /// Shared driver for every install route. It owns _installCts for the length of the job, shows
    /// the progress panel, and always restores the idle state in the finally block.
    /// </summary>
    private async Task RunInstallAsync(Func<IProgress<InstallProgress>, CancellationToken, Task> work)
    {
        _installCts = new CancellationTokenSource();
        _isBusy = true;
        // Set directly rather than through CloseSettings, so open settings edits are not saved
        // here.
        ShowSettings = false;
        ShowProgress = true;
        ErrorText = "";
        ProgressPercent = 0;
        ProgressText = "Preparando instalación...";
        // Needed because _isBusy was set as a plain field above.
        RaiseCommands();

        // Progress<T> captures the UI synchronization context it is created on, so this callback
        // updates bound properties on the UI thread.
        var progress = new Progress<InstallProgress>(p =>
        {
            ProgressText = p.Stage;
            ProgressPercent = p.Percent;
        });

        // Set only on failure, to leave the panel showing "Error de instalación"; CancelCommand
        // then hides it.
        var keepProgress = false;
        try
        {
            await work(progress, _installCts.Token);
            RefreshDetection();
            StatusText = "Instalación completada";
        }
        catch (OperationCanceledException)
        {
            // Cleanup runs on both the cancel path and the error path; only a successful job skips
            // it.
            _install.CancelCleanup();
            StatusText = "Instalación cancelada";
            ErrorText = "Se canceló la extracción. GameData anterior no se tocó.";
            RefreshDetection();
        }
        catch (Exception ex)
        {
            _log.Error("install", ex);
            _install.CancelCleanup();
            StatusText = "Juego no instalado";
            ErrorText = ex.Message;
            ProgressText = "Error de instalación";
            keepProgress = true;
            RefreshDetection();
            System.Windows.MessageBox.Show(
                ex.Message,
                "The Darkness — no se pudo instalar",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            // Clearing busy and disposing the source in finally keeps the commands usable after
            // success, cancel or error alike.
            _isBusy = false;
            if (!keepProgress)
                ShowProgress = false;
            _installCts?.Dispose();
            _installCts = null;
            RaiseCommands();
        }
    }

    /// <summary>
    /// During a job it only requests cancellation; the OperationCanceledException branch in
    /// RunInstallAsync does the rest. With no source, it just closes the kept error panel.
    /// </summary>
    private void CancelInstall()
    {
        if (_installCts is not null)
            _installCts.Cancel();
        else
        {
            ShowProgress = false;
            RaiseCommands();
        }
    }

    /// <summary>
    /// Example: 5,242,880 bytes gives "5.0 MB", and anything under 1 MB is shown as raw bytes.
    /// ToString uses the current culture, so the decimal separator can be a comma.
    /// </summary>
    private static string FormatSize(long bytes)
    {
        if (bytes >= 1024L * 1024 * 1024)
            return (bytes / (1024.0 * 1024 * 1024)).ToString("0.00") + " GB";
        if (bytes >= 1024L * 1024)
            return (bytes / (1024.0 * 1024)).ToString("0.0") + " MB";
        return bytes + " bytes";
    }

    /// <summary>
    /// Re-queries only the commands that have conditions. The casts are needed because the
    /// properties are typed as ICommand.
    /// </summary>
    private void RaiseCommands()
    {
        (PlayCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (SelectIsoCommand as AsyncRelayCommand)?.RaiseCanExecuteChanged();
        (SelectFolderCommand as AsyncRelayCommand)?.RaiseCanExecuteChanged();
        (RepairCommand as AsyncRelayCommand)?.RaiseCanExecuteChanged();
        (CancelCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (OpenSettingsCommand as RelayCommand)?.RaiseCanExecuteChanged();
        (CloseSettingsCommand as RelayCommand)?.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Returns whether the value changed, so callers raise dependent notifications only on a real
    /// change; CallerMemberName supplies the calling property's name.
    /// </summary>
    private bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;
        field = value;
        OnPropertyChanged(name);
        return true;
    }

    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}

/// <summary>
/// A code with its display label; RefreshGameLanguageItems builds the list from these.
/// </summary>
public sealed class LanguageChoice
{
    public LanguageChoice(string code, string label)
    {
        Code = code;
        Label = label;
    }

    public string Code { get; }
    public string Label { get; }
}

/// <summary>
/// With no condition it is always enabled. CanExecuteChanged fires only through
/// RaiseCanExecuteChanged, so the view model must call it whenever the condition's inputs change.
/// </summary>
public sealed class RelayCommand : ICommand
{
    private readonly Action _execute;
    private readonly Func<bool>? _canExecute;

    public RelayCommand(Action execute, Func<bool>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;
    public void Execute(object? parameter) => _execute();

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}

/// <summary>
/// Does not track whether a run is in progress; any disabling comes from the condition lambda.
/// </summary>
public sealed class AsyncRelayCommand : ICommand
{
    private readonly Func<Task> _execute;
    private readonly Func<bool>? _canExecute;

    public AsyncRelayCommand(Func<Task> execute, Func<bool>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;

    // ICommand.Execute returns void; the awaited jobs catch their own errors.
    public async void Execute(object? parameter) => await _execute();

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}

/// <summary>
/// Always enabled, and its CanExecuteChanged is never raised by this view model.
/// </summary>
public sealed class RelayCommand<T> : ICommand
{
    private readonly Action<T?> _execute;

    public RelayCommand(Action<T?> execute)
    {
        _execute = execute;
    }

    public event EventHandler? CanExecuteChanged;

    public bool CanExecute(object? parameter) => true;
    /// <summary>
    /// A parameter that is not a T, or is null, becomes default(T); for KeyBind that is null, which
    /// is why BeginCapture and ResetBind check for it.
    /// </summary>
    public void Execute(object? parameter) => _execute(parameter is T value ? value : default);

    public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
