using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TheDarknessLauncher.Models;

/// <summary>One Xbox 360 pad button and the PC key the host maps onto it.</summary>
public sealed class KeyBind : INotifyPropertyChanged
{
    private string _id = "";
    private string? _tomlKey;
    private string? _xbox;
    private string? _action;
    private string? _key;

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Id { get => _id; set => Set(ref _id, value); }

    /// <summary>The host's key in the_darkness.toml and on the command line (keybind_&lt;id&gt;).</summary>
    public string? TomlKey { get => _tomlKey; set => Set(ref _tomlKey, value); }

    public string? Xbox
    {
        get => _xbox;
        set { if (Set(ref _xbox, value)) OnPropertyChanged(nameof(XboxDisplay)); }
    }

    public string? Action { get => _action; set => Set(ref _action, value); }

    /// <summary>The PC key in HostKeys' names (Space, LMB, W ...).</summary>
    public string? Key { get => _key; set => Set(ref _key, value); }

    /// <summary>The pad button as the status line shows it; the id where no label is set.</summary>
    public string XboxDisplay => string.IsNullOrWhiteSpace(Xbox) ? Id : Xbox;

    /// <summary>One entry for each id that Loc.BindAction names; Action is filled in by the view model.</summary>
    public static IReadOnlyList<KeyBind> Defaults { get; } = new[]
    {
        Default("a", "A", "Space"),
        Default("b", "B", "C"),
        Default("x", "X", "R"),
        Default("y", "Y", "Q"),
        Default("left_trigger", "LT", "RMB"),
        Default("right_trigger", "RT", "LMB"),
        Default("left_shoulder", "LB", "F"),
        Default("right_shoulder", "RB", "E"),
        Default("lstick_up", "LS ↑", "W"),
        Default("lstick_down", "LS ↓", "S"),
        Default("lstick_left", "LS ←", "A"),
        Default("lstick_right", "LS →", "D"),
        Default("lstick_press", "L3", "V"),
        Default("rstick_up", "RS ↑", "Up"),
        Default("rstick_down", "RS ↓", "Down"),
        Default("rstick_left", "RS ←", "Left"),
        Default("rstick_right", "RS →", "Right"),
        Default("rstick_press", "R3", "MMB"),
        Default("dpad_up", "D-Pad ↑", "1"),
        Default("dpad_down", "D-Pad ↓", "2"),
        Default("dpad_left", "D-Pad ←", "3"),
        Default("dpad_right", "D-Pad →", "4"),
        Default("back", "Back", "Tab"),
        Default("start", "Start", "Escape"),
        Default("guide", "Guide", "Home"),
    };

    private static KeyBind Default(string id, string xbox, string key) =>
        new() { Id = id, TomlKey = "keybind_" + id, Xbox = xbox, Key = key };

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
