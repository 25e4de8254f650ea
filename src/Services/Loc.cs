/*
 * Supplies the launcher's UI strings in Spanish or English through one object that views can bind
 * to. Language holds the current choice. Every text property, and BindAction for controller
 * binding ids, goes through T, which looks the key up in the Es or En table. Changing Language
 * raises PropertyChanged with a null name, so bindings re-read every property and get the other
 * table's text. Spanish is the default, and it is also used for any language code other than "en".
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace TheDarknessLauncher.Services;

public sealed class Loc : INotifyPropertyChanged
{
    /// <summary>
    /// The field only ever holds "en" or "es". It starts as "es", and the setter maps every other
    /// input to one of those two. That is why IsEs and IsEn can be plain opposites and why T can
    /// pick a table with a single comparison.
    /// </summary>
    private string _language = "es";

    /// <summary>
    /// Only the Language setter raises this event. The text properties never raise it themselves.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Reads return the normalised code, so a caller that sets "fr" reads back "es".
    /// </summary>
    public string Language
    {
        get => _language;
        set
        {
            // Any value other than exactly "en" becomes "es", including null, "EN" or "fr". An
            // unknown code therefore selects Spanish instead of failing.
            var next = value == "en" ? "en" : "es";
            // Assigning the language that is already active returns early, so repeated assignments
            // do not refresh the whole UI.
            if (_language == next)
                return;
            _language = next;
            // Binding consumers treat a null property name as "all properties changed". One
            // notification then makes them re-read every text property plus IsEs and IsEn, instead
            // of needing one event per string.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }
    }

    /// <summary>
    /// Both flags read the field directly. Because the field holds only "en" or "es", exactly one
    /// of them is true at any time.
    /// </summary>
    public bool IsEs => _language != "en";
    public bool IsEn => _language == "en";

    /// <summary>
    /// Each text property calls T on every read and caches nothing, so the read after a Language
    /// change returns the new table's text. Adding a UI string takes a property here plus the same
    /// key in both Es and En.
    /// </summary>
    public string TabGame => T("tab_game");
    public string TabSettings => T("tab_settings");
    public string Status => T("status");
    public string Intro => T("intro");
    public string Play => T("play");
    public string SelectIso => T("select_iso");
    public string UseFolder => T("use_folder");
    public string Repair => T("repair");
    public string OtherIso => T("other_iso");
    public string DesktopShortcut => T("desktop_shortcut");
    public string Exit => T("exit");
    public string Preparing => T("preparing");
    public string DontClose => T("dont_close");
    public string Cancel => T("cancel");
    public string Video => T("video");
    public string Resolution => T("resolution");
    public string Fullscreen => T("fullscreen");
    public string IgpuSafe => T("igpu_safe");
    public string IgpuFps => T("igpu_fps");
    public string IgpuHint => T("igpu_hint");
    public string IgpuActive => T("igpu_active");
    public string Refresh => T("refresh");
    public string Refresh60 => T("refresh_60");
    public string Refresh30 => T("refresh_30");
    public string RefreshHint => T("refresh_hint");
    public string Device => T("device");
    public string MouseKeyboard => T("mouse_keyboard");
    public string Controller => T("controller");
    public string DeviceHint => T("device_hint");
    public string Mouse => T("mouse");
    public string InvertY => T("invert_y");
    public string DisableAutoAim => T("disable_auto_aim");
    public string Sensitivity => T("sensitivity");
    public string VerticalScale => T("vertical_scale");
    public string Keys => T("keys");
    public string KeysHint => T("keys_hint");
    /// <summary>
    /// These are the binding-table column headers. Labels for individual controller buttons are not
    /// properties here; BindAction produces them.
    /// </summary>
    public string ColXbox => T("col_xbox");
    public string ColAction => T("col_action");
    public string ColKey => T("col_key");
    public string Change => T("change");
    public string Reset => T("reset");
    public string Graphics => T("graphics");
    public string Wetness => T("wetness");
    public string WetnessDebug => T("wetness_debug");
    public string LensDirt => T("lens_dirt");
    public string Occlusion => T("occlusion");
    public string GraphicsHint => T("graphics_hint");
    public string Profile => T("profile");
    public string SavedSettings => T("saved_settings");
    public string OpenProfile => T("open_profile");
    public string Branding => T("branding");
    public string BrandingHint => T("branding_hint");
    public string OpenAssets => T("open_assets");
    public string Advanced => T("advanced");
    public string LogLevel => T("log_level");
    public string ExtraArgs => T("extra_args");
    public string Restore => T("restore");
    public string Save => T("save");
    public string Footer => T("footer");
    public string CaptureHintIdle => T("capture_idle");
    public string CaptureHintActive => T("capture_active");
    public string GameLanguage => T("game_language");
    public string GameLanguageHint => T("game_language_hint");
    public string UiLanguage => T("ui_language");
    public string LangAuto => T("lang_auto");
    /// <summary>
    /// Only the label is localised. The version number itself is PortPaths.LauncherVersion, which
    /// this class does not read.
    /// </summary>
    public string PortVersion => T("port_version");
    /// <summary>
    /// The saved, shortcut_created and save_failed texts end with a colon in both tables, so they
    /// read as prefixes for detail appended after them.
    /// </summary>
    public string Saved => T("saved");
    public string SavedLaunching => T("saved_launching");
    public string RestoredHint => T("restored_hint");
    public string CaptureCancelled => T("capture_cancelled");
    public string ShortcutCreated => T("shortcut_created");
    public string SaveFailed => T("save_failed");

    /// <summary>
    /// Maps a controller binding id to its translated label through an a_* key. For example,
    /// "lstick_up" gives T("a_ls_up"), which is "Left stick up" in English. An id the switch does
    /// not list is returned unchanged, so the UI shows the raw id rather than failing. Matching is
    /// case-sensitive.
    /// </summary>
    public string BindAction(string id) => id switch
    {
        "a" => T("a_btn_a"),
        "b" => T("a_btn_b"),
        "x" => T("a_btn_x"),
        "y" => T("a_btn_y"),
        "left_trigger" => T("a_lt"),
        "right_trigger" => T("a_rt"),
        "left_shoulder" => T("a_lb"),
        "right_shoulder" => T("a_rb"),
        "lstick_up" => T("a_ls_up"),
        "lstick_down" => T("a_ls_dn"),
        "lstick_left" => T("a_ls_lt"),
        "lstick_right" => T("a_ls_rt"),
        "lstick_press" => T("a_l3"),
        "rstick_up" => T("a_rs_up"),
        "rstick_down" => T("a_rs_dn"),
        "rstick_left" => T("a_rs_lt"),
        "rstick_right" => T("a_rs_rt"),
        "rstick_press" => T("a_r3"),
        "dpad_up" => T("a_du"),
        "dpad_down" => T("a_dd"),
        "dpad_left" => T("a_dl"),
        "dpad_right" => T("a_dr"),
        "back" => T("a_back"),
        "start" => T("a_start"),
        "guide" => T("a_guide"),
        _ => id,
    };

    /// <summary>
    /// Picks En only when the language is "en" and Es otherwise. If the table lacks the key, the
    /// key itself is returned, so T("missing_key") returns "missing_key" instead of throwing.
    /// Lookups use the dictionary's default case-sensitive comparison, so "Play" would not find
    /// "play". A null key makes the dictionary lookup throw.
    /// </summary>
    public string T(string key)
        => (_language == "en" ? En : Es).TryGetValue(key, out var s) ? s : key;

    /// <summary>
    /// The Spanish table also serves any non-English setting. It is static and readonly, so all
    /// instances share it. Entries use indexer assignment, so a repeated key silently keeps its
    /// last value rather than throwing as Add would. Several texts name files that PortPaths
    /// builds, such as the_darkness.toml, icon.ico, logo.png, banner.png and the Assets folder, so
    /// renaming those files means editing these strings too.
    /// </summary>
    private static readonly Dictionary<string, string> Es = new()
    {
        ["tab_game"] = "Juego",
        ["tab_settings"] = "Configuración",
        ["status"] = "Estado",
        ["intro"] = "Este port no incluye el juego. Necesitas tu propia ISO legal de The Darkness para Xbox 360. Resolución, teclas, ratón y mando están en Configuración.",
        ["play"] = "JUGAR",
        ["select_iso"] = "SELECCIONAR ISO",
        ["use_folder"] = "USAR CARPETA EXTRAÍDA",
        ["repair"] = "Reparar instalación",
        ["other_iso"] = "Seleccionar otra ISO",
        ["desktop_shortcut"] = "Crear acceso en el escritorio",
        ["exit"] = "Salir",
        ["preparing"] = "PREPARANDO THE DARKNESS",
        ["dont_close"] = "No cierres el launcher durante este proceso.",
        ["cancel"] = "Cancelar / cerrar",
        ["video"] = "VÍDEO",
        ["resolution"] = "Resolución",
        ["fullscreen"] = "Pantalla completa",
        ["igpu_safe"] = "Modo Intel / iGPU (720p, ventana, 30 Hz, sin postproceso)",
        ["igpu_fps"] = "Intel: priorizar FPS (RTV + stencil; pueden volver las manchas negras)",
        ["igpu_hint"] = "Por defecto usa ROV sin stencil nativo: quita manchas negras y deja de reventar luces. En UHD 630 eso se queda cerca de 10 FPS (el blend va en el pixel shader). Priorizar FPS prueba el camino rapido RTV; pueden volver las manchas.",
        ["igpu_active"] = "Modo iGPU: 720p ventana 30 Hz, ROV sin stencil nativo, vsync off, sin postproceso.",
        ["refresh"] = "Frecuencia",
        ["refresh_60"] = "60 Hz",
        ["refresh_30"] = "30 Hz",
        ["refresh_hint"] = "30 Hz es el 360 original. 60 Hz es el parche del port. Se aplica al pulsar JUGAR.",
        ["device"] = "DISPOSITIVO",
        ["mouse_keyboard"] = "Ratón y teclado",
        ["controller"] = "Mando",
        ["device_hint"] = "El mando usa XInput (Xbox). Ratón activa el MNK nativo del port y deja el auto-aim apagado.",
        ["mouse"] = "RATÓN",
        ["invert_y"] = "Invertir eje Y",
        ["disable_auto_aim"] = "Desactivar auto-aim",
        ["sensitivity"] = "Sensibilidad",
        ["vertical_scale"] = "Escala vertical",
        ["keys"] = "MANDO XBOX 360",
        ["keys_hint"] = "Cada fila es un botón del 360, igual que F4. Guardar escribe keybind_* en the_darkness.toml junto al exe.",
        ["col_xbox"] = "Botón 360",
        ["col_action"] = "Acción",
        ["col_key"] = "Tecla PC",
        ["change"] = "Cambiar",
        ["reset"] = "Reset",
        ["graphics"] = "GRÁFICOS",
        ["wetness"] = "Wetness (suelo mojado)",
        ["wetness_debug"] = "Wetness debug (barras lima)",
        ["lens_dirt"] = "Lens dirt (manchas de lente)",
        ["occlusion"] = "Queries de oclusión",
        ["graphics_hint"] = "Lens dirt va encendido. Bloom y wetness van apagados: con ellos hay halos y parpadeos en farolas.",
        ["profile"] = "PERFIL",
        ["saved_settings"] = "the_darkness.toml (el juego lee este archivo):",
        ["open_profile"] = "Abrir carpeta de perfil",
        ["branding"] = "IMAGEN E ICONO",
        ["branding_hint"] = "Sustituye icon.ico, logo.png y banner.png en Assets y vuelve a abrir el launcher.",
        ["open_assets"] = "Abrir carpeta Assets",
        ["advanced"] = "AVANZADO",
        ["log_level"] = "Nivel de log",
        ["extra_args"] = "Argumentos extra (una línea por flag)",
        ["restore"] = "Restaurar valores",
        ["save"] = "Guardar",
        ["footer"] = "Guardar y JUGAR escriben the_darkness.toml junto al exe. Ese es el config que lee el host (F4).",
        ["capture_idle"] = "Pulsa Cambiar junto a un botón 360. Esc cancela.",
        ["capture_active"] = "Pulsa una tecla o un botón del ratón. Esc cancela.",
        ["game_language"] = "IDIOMA DEL JUEGO (subtítulos)",
        ["game_language_hint"] = "The Darkness trae varios idiomas de subtítulos en el disco. Auto deja el del ISO. Si no cambia in-game, mira Opciones > Idioma / subtitles.",
        ["ui_language"] = "Idioma del launcher",
        ["lang_auto"] = "Auto (disco)",
        ["port_version"] = "Versión del Port",
        ["saved"] = "Guardado:",
        ["saved_launching"] = "Ajustes guardados. Arrancando el juego…",
        ["restored_hint"] = "Valores por defecto restaurados. Pulsa Guardar para escribirlos a disco.",
        ["capture_cancelled"] = "Captura cancelada.",
        ["shortcut_created"] = "Acceso creado en el escritorio:",
        ["save_failed"] = "No se pudieron guardar:",
        ["a_btn_a"] = "Botón A",
        ["a_btn_b"] = "Botón B",
        ["a_btn_x"] = "Botón X",
        ["a_btn_y"] = "Botón Y",
        ["a_lt"] = "Gatillo izq. (LT)",
        ["a_rt"] = "Gatillo der. (RT)",
        ["a_lb"] = "LB",
        ["a_rb"] = "RB",
        ["a_ls_up"] = "Stick izq. arriba",
        ["a_ls_dn"] = "Stick izq. abajo",
        ["a_ls_lt"] = "Stick izq. izquierda",
        ["a_ls_rt"] = "Stick izq. derecha",
        ["a_l3"] = "Click stick izq. (L3)",
        ["a_rs_up"] = "Stick der. arriba",
        ["a_rs_dn"] = "Stick der. abajo",
        ["a_rs_lt"] = "Stick der. izquierda",
        ["a_rs_rt"] = "Stick der. derecha",
        ["a_r3"] = "Click stick der. (R3)",
        ["a_du"] = "D-Pad arriba",
        ["a_dd"] = "D-Pad abajo",
        ["a_dl"] = "D-Pad izquierda",
        ["a_dr"] = "D-Pad derecha",
        ["a_back"] = "Back",
        ["a_start"] = "Start",
        ["a_guide"] = "Guide",
    };

    /// <summary>
    /// The English table needs the same keys as Es. A key present only in Es makes the English UI
    /// show the raw key through T's fallback. Repeated keys behave as they do in Es, with the last
    /// value kept.
    /// </summary>
    private static readonly Dictionary<string, string> En = new()
    {
        ["tab_game"] = "Game",
        ["tab_settings"] = "Settings",
        ["status"] = "Status",
        ["intro"] = "This port does not include the game. You need your own legal The Darkness Xbox 360 ISO. Resolution, binds, mouse and pad are in Settings.",
        ["play"] = "PLAY",
        ["select_iso"] = "SELECT ISO",
        ["use_folder"] = "USE EXTRACTED FOLDER",
        ["repair"] = "Repair install",
        ["other_iso"] = "Select another ISO",
        ["desktop_shortcut"] = "Create desktop shortcut",
        ["exit"] = "Exit",
        ["preparing"] = "PREPARING THE DARKNESS",
        ["dont_close"] = "Do not close the launcher during this process.",
        ["cancel"] = "Cancel / close",
        ["video"] = "VIDEO",
        ["resolution"] = "Resolution",
        ["fullscreen"] = "Fullscreen",
        ["igpu_safe"] = "Intel / iGPU mode (720p, windowed, 30 Hz, no post-process)",
        ["igpu_fps"] = "Intel: prefer FPS (RTV + stencil; black splotches may return)",
        ["igpu_hint"] = "Default is ROV without native stencil: fixes crushed blacks and blown-out lights. UHD 630 stays near 10 FPS because blend runs in the pixel shader. Prefer FPS tries the faster RTV path; black splotches may return.",
        ["igpu_active"] = "iGPU mode: 720p windowed 30 Hz, ROV without native stencil, vsync off, no post-process.",
        ["refresh"] = "Refresh rate",
        ["refresh_60"] = "60 Hz",
        ["refresh_30"] = "30 Hz",
        ["refresh_hint"] = "30 Hz is the original 360 rate. 60 Hz is the port patch. Applied when you press PLAY.",
        ["device"] = "DEVICE",
        ["mouse_keyboard"] = "Mouse and keyboard",
        ["controller"] = "Controller",
        ["device_hint"] = "The pad uses XInput (Xbox). Mouse enables native MNK and turns auto-aim off.",
        ["mouse"] = "MOUSE",
        ["invert_y"] = "Invert Y axis",
        ["disable_auto_aim"] = "Disable auto-aim",
        ["sensitivity"] = "Sensitivity",
        ["vertical_scale"] = "Vertical scale",
        ["keys"] = "XBOX 360 PAD",
        ["keys_hint"] = "Each row is a 360 button, same as F4. Save writes keybind_* into the_darkness.toml next to the exe.",
        ["col_xbox"] = "360 button",
        ["col_action"] = "Action",
        ["col_key"] = "PC key",
        ["change"] = "Bind",
        ["reset"] = "Reset",
        ["graphics"] = "GRAPHICS",
        ["wetness"] = "Wetness (wet ground)",
        ["wetness_debug"] = "Wetness debug (lime bars)",
        ["lens_dirt"] = "Lens dirt",
        ["occlusion"] = "Occlusion queries",
        ["graphics_hint"] = "Lens dirt is on. Bloom and wetness default off: they cause lamp halos and flicker.",
        ["profile"] = "PROFILE",
        ["saved_settings"] = "the_darkness.toml (the host reads this file):",
        ["open_profile"] = "Open profile folder",
        ["branding"] = "ART AND ICON",
        ["branding_hint"] = "Replace icon.ico, logo.png and banner.png in Assets, then reopen the launcher.",
        ["open_assets"] = "Open Assets folder",
        ["advanced"] = "ADVANCED",
        ["log_level"] = "Log level",
        ["extra_args"] = "Extra args (one flag per line)",
        ["restore"] = "Restore defaults",
        ["save"] = "Save",
        ["footer"] = "Save and PLAY write the_darkness.toml next to the exe. That is the host config (F4).",
        ["capture_idle"] = "Click Bind next to a 360 button. Esc cancels.",
        ["capture_active"] = "Press a key or mouse button. Esc cancels.",
        ["game_language"] = "GAME LANGUAGE (subtitles)",
        ["game_language_hint"] = "The Darkness ships several subtitle languages on disc. Auto keeps the ISO default. If it does not change, use in-game Options > Language / subtitles.",
        ["ui_language"] = "Launcher language",
        ["lang_auto"] = "Auto (disc)",
        ["port_version"] = "Port version",
        ["saved"] = "Saved:",
        ["saved_launching"] = "Settings saved. Starting the game…",
        ["restored_hint"] = "Defaults restored. Click Save to write them to disk.",
        ["capture_cancelled"] = "Capture cancelled.",
        ["shortcut_created"] = "Desktop shortcut created:",
        ["save_failed"] = "Could not save:",
        ["a_btn_a"] = "A button",
        ["a_btn_b"] = "B button",
        ["a_btn_x"] = "X button",
        ["a_btn_y"] = "Y button",
        ["a_lt"] = "Left trigger (LT)",
        ["a_rt"] = "Right trigger (RT)",
        ["a_lb"] = "LB",
        ["a_rb"] = "RB",
        ["a_ls_up"] = "Left stick up",
        ["a_ls_dn"] = "Left stick down",
        ["a_ls_lt"] = "Left stick left",
        ["a_ls_rt"] = "Left stick right",
        ["a_l3"] = "Left stick press (L3)",
        ["a_rs_up"] = "Right stick up",
        ["a_rs_dn"] = "Right stick down",
        ["a_rs_lt"] = "Right stick left",
        ["a_rs_rt"] = "Right stick right",
        ["a_r3"] = "Right stick press (R3)",
        ["a_du"] = "D-Pad up",
        ["a_dd"] = "D-Pad down",
        ["a_dl"] = "D-Pad left",
        ["a_dr"] = "D-Pad right",
        ["a_back"] = "Back",
        ["a_start"] = "Start",
        ["a_guide"] = "Guide",
    };
}
