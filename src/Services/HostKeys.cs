/*
 * Turns WPF key presses and mouse buttons into binding text such as "Ctrl+Alt+F5" or "X1". A key
 * press becomes an optional modifier prefix plus a key name, and an empty string means there is
 * nothing to bind. Key.System counts as a modifier here, so such a press always yields an empty
 * string.
 */
using System.Windows.Input;

namespace TheDarknessLauncher.Services;

public static class HostKeys
{
    public static bool IsModifierOnly(Key key) =>
        key is Key.LeftShift or Key.RightShift or Key.LeftCtrl
            or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or Key.System;

    public static string FromWpf(Key key, ModifierKeys mods)
    {
        // An empty result means there is nothing to bind, either because of a lone modifier press
        // or because of a key whose name came out empty.
        if (IsModifierOnly(key)) return "";
        var name = Name(key);
        if (name.Length == 0) return "";
        var prefix = "";
        // Prefixes always come in Shift, Ctrl, Alt order, whatever the press order: Ctrl+Shift
        // with Key.D5 gives "Shift+Ctrl+5".
        if (mods.HasFlag(ModifierKeys.Shift)) prefix += "Shift+";
        if (mods.HasFlag(ModifierKeys.Control)) prefix += "Ctrl+";
        if (mods.HasFlag(ModifierKeys.Alt)) prefix += "Alt+";
        return prefix + name;
    }

    /// <summary>
    /// The five named buttons get short labels, and any other value falls back to its enum name.
    /// </summary>
    public static string FromMouse(MouseButton button) => button switch
    {
        MouseButton.Left => "LMB",
        MouseButton.Right => "RMB",
        MouseButton.Middle => "MMB",
        MouseButton.XButton1 => "X1",
        MouseButton.XButton2 => "X2",
        _ => button.ToString()
    };

    /// <summary>
    /// Digits and OEM punctuation get fixed names, Enter becomes "Return" and Back becomes
    /// "Backspace". Every other key uses its WPF enum name, so Key.F5 gives "F5" and Key.A gives
    /// "A".
    /// </summary>
    private static string Name(Key key) => key switch
    {
        Key.Space => "Space",
        Key.Enter => "Return",
        Key.Tab => "Tab",
        Key.Escape => "Escape",
        Key.Back => "Backspace",
        Key.Up => "Up",
        Key.Down => "Down",
        Key.Left => "Left",
        Key.Right => "Right",
        Key.Delete => "Delete",
        Key.Insert => "Insert",
        Key.Home => "Home",
        Key.End => "End",
        Key.PageUp => "PageUp",
        Key.PageDown => "PageDown",
        Key.D0 => "0",
        Key.D1 => "1",
        Key.D2 => "2",
        Key.D3 => "3",
        Key.D4 => "4",
        Key.D5 => "5",
        Key.D6 => "6",
        Key.D7 => "7",
        Key.D8 => "8",
        Key.D9 => "9",
        Key.OemMinus => "Minus",
        Key.OemPlus => "Equals",
        Key.OemComma => "Comma",
        Key.OemPeriod => "Period",
        Key.OemQuestion => "Slash",
        Key.OemQuotes => "Quote",
        Key.OemSemicolon => "Semicolon",
        Key.OemOpenBrackets => "LBracket",
        Key.OemCloseBrackets => "RBracket",
        Key.OemPipe => "Backslash",
        Key.OemTilde => "Grave",
        _ => key.ToString()
    };
}
