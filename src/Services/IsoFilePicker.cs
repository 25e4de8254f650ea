/*
 * Shows file and folder dialogs for choosing the game ISO or an extracted folder. Each picker
 * returns the chosen path, or null when the user cancels or the path is blank. Both pickers first
 * try a Windows Forms dialog owned by the WPF main window and log the result. On any exception
 * they fall back to the matching Microsoft.Win32 dialog.
 */
using Microsoft.Win32; // OpenFolderDialog / fallbacks WPF

namespace TheDarknessLauncher.Services;

public static class IsoFilePicker
{
    /// <summary>
    /// Selector nativo con AutoUpgradeEnabled: en Vista/7/8/10/11 abre el dialogo
    /// de archivos moderno (no el cuadro antiguo).
    /// </summary>
    public static string? PickIso(LoggingService log)
    {
        try
        {
            // CheckFileExists, CheckPathExists and ValidateNames are off, so any typed path is
            // returned as is and the caller must check that it exists.
            using var dlg = new System.Windows.Forms.OpenFileDialog
            {
                Title = "Selecciona tu ISO de The Darkness (Xbox 360)",
                Filter = "Disco Xbox (*.iso;*.xiso)|*.iso;*.xiso|Todos los archivos (*.*)|*.*",
                FilterIndex = 1,
                CheckFileExists = false,
                CheckPathExists = false,
                Multiselect = false,
                AutoUpgradeEnabled = true,
                RestoreDirectory = true,
                DereferenceLinks = true,
                SupportMultiDottedExtensions = true,
                ValidateNames = false
            };
            var result = Show(dlg);
            log.Info($"ISO dialog result={result} file={dlg.FileName}");
            if (result != System.Windows.Forms.DialogResult.OK || string.IsNullOrWhiteSpace(dlg.FileName))
                return null;
            return dlg.FileName;
        }
        catch (Exception ex)
        {
            // Only an exception triggers the fallback; a cancelled dialog returns null without
            // opening the WPF one.
            log.Warn("WinForms ISO picker fallo: " + ex.Message);
            return PickIsoWpfFallback(log);
        }
    }

    public static string? PickFolder(LoggingService log)
    {
        try
        {
            using var dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Selecciona la carpeta extraida (la que contiene default.xex)",
                UseDescriptionForTitle = true,
                ShowNewFolderButton = false
            };
            var result = Show(dlg);
            log.Info($"folder dialog result={result} path={dlg.SelectedPath}");
            // A cancelled dialog and an empty selection both give null.
            if (result != System.Windows.Forms.DialogResult.OK || string.IsNullOrWhiteSpace(dlg.SelectedPath))
                return null;
            return dlg.SelectedPath;
        }
        catch (Exception ex)
        {
            log.Warn("WinForms folder picker fallo: " + ex.Message);
            return PickFolderWpfFallback(log);
        }
    }

    // Modal a la ventana principal: asi el dialogo siempre aparece delante.
    private static System.Windows.Forms.DialogResult Show(System.Windows.Forms.CommonDialog dlg)
    {
        // With no running WPF application or no main window, the dialog opens without an owner.
        var owner = System.Windows.Application.Current?.MainWindow;
        return owner is not null
            ? dlg.ShowDialog(new WpfOwner(owner))
            : dlg.ShowDialog();
    }

    // Fallback: dialogos WPF de Microsoft.Win32.
    private static string? PickIsoWpfFallback(LoggingService log)
    {
        // CheckFileExists is off here too, but the other path checks keep their WPF defaults.
        var dlg = new OpenFileDialog
        {
            Title = "Selecciona tu ISO de The Darkness (Xbox 360)",
            Filter = "Disco Xbox (*.iso;*.xiso)|*.iso;*.xiso|Todos los archivos (*.*)|*.*",
            CheckFileExists = false,
            DereferenceLinks = true
        };
        // ShowDialog returns bool?, so only true counts as acceptance; false and null both give
        // null.
        var ok = dlg.ShowDialog();
        log.Info($"ISO WPF fallback ok={ok} file={dlg.FileName}");
        if (ok != true || string.IsNullOrWhiteSpace(dlg.FileName)) return null;
        return dlg.FileName;
    }

    private static string? PickFolderWpfFallback(LoggingService log)
    {
        var dlg = new OpenFolderDialog
        {
            Title = "Selecciona la carpeta extraida (la que contiene default.xex)"
        };
        // As in the file fallback, only a true result with a non-blank folder name is returned.
        var ok = dlg.ShowDialog();
        log.Info($"folder WPF fallback ok={ok} path={dlg.FolderName}");
        if (ok != true || string.IsNullOrWhiteSpace(dlg.FolderName)) return null;
        return dlg.FolderName;
    }

    /// <summary>
    /// Wraps a WPF window as an IWin32Window so that Windows Forms dialogs can take it as their
    /// owner.
    /// </summary>
    private sealed class WpfOwner : System.Windows.Forms.IWin32Window
    {
        public nint Handle { get; }

        public WpfOwner(System.Windows.Window window)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(window);
            // EnsureHandle creates the native handle if the window has none yet, so an owner
            // handle exists even before the window is shown.
            Handle = helper.EnsureHandle();
        }
    }
}
