/*
 * Creates or removes the marker files disable_host_pp.txt and no_host_pp.txt in the port root, the
 * game directory and the launcher directory, depending on a flag.
 */
namespace TheDarknessLauncher.Services;

/// <summary>Evita que el motor toque HOST PP en iGPU Intel (bak_lto).</summary>
public static class HostPpGuard
{
    public static void Apply(PortPaths paths, bool disableHostPp)
    {
        // The case-insensitive set drops equal strings, so a folder listed twice is handled once.
        var roots = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            paths.Root,
            paths.GameDirectory,
            AppContext.BaseDirectory
        };
        foreach (var dir in roots)
        {
            if (string.IsNullOrWhiteSpace(dir) || !Directory.Exists(dir)) continue;
            foreach (var name in new[] { "disable_host_pp.txt", "no_host_pp.txt" })
            {
                var path = Path.Combine(dir, name);
                // Failures on one file are swallowed, so the remaining files and folders are still
                // tried.
                try
                {
                    if (disableHostPp)
                        File.WriteAllText(path, "intel-igpu-safe\n");
                    else if (File.Exists(path))
                        File.Delete(path);
                }
                catch { /* ignore */ }
            }
        }
    }
}
