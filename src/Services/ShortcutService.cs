using System.Text;

namespace TheDarknessLauncher.Services;

public static class ShortcutService
{
    /// <summary>
    /// Writes an internet shortcut (&lt;name&gt;.url) to the exe on the desktop; it needs no COM,
    /// unlike a .lnk.
    /// </summary>
    public static string CreateDesktopShortcut(string exe, string icon, string name)
    {
        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolderOption.DoNotVerify);
        Directory.CreateDirectory(desktop);
        var path = Path.Combine(desktop, name + ".url");
        var text = new StringBuilder()
            .AppendLine("[InternetShortcut]")
            .AppendLine("URL=" + new Uri(Path.GetFullPath(exe)).AbsoluteUri)
            .AppendLine("IconFile=" + icon)
            .AppendLine("IconIndex=0")
            .ToString();
        File.WriteAllText(path, text);
        return path;
    }
}
