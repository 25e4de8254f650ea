/*
 * Detects from the registry whether the machine has only an Intel integrated GPU. Refresh reads
 * adapter names, stores them and classifies them. Until Refresh is called, AdapterNames is empty,
 * IsIntegratedOnly is false and Summary reports an unknown GPU.
 */
using Microsoft.Win32;

namespace TheDarknessLauncher.Services;

public static class GpuProbe
{
    public static IReadOnlyList<string> AdapterNames { get; private set; } = Array.Empty<string>();

    public static bool IsIntegratedOnly { get; private set; }

    public static string Summary => AdapterNames.Count == 0
        ? "GPU desconocida"
        : string.Join(", ", AdapterNames);

    public static void Refresh()
    {
        var names = ReadFromRegistry();
        AdapterNames = names;
        IsIntegratedOnly = Classify(names);
    }

    /// <summary>
    /// True only when some name is an Intel iGPU and none is discrete. For example, Intel UHD
    /// Graphics 630 alone gives true, while adding an NVIDIA GeForce card gives false; no names
    /// gives false.
    /// </summary>
    private static bool Classify(IReadOnlyList<string> names)
    {
        if (names.Count == 0)
            return false;

        var hasDiscrete = names.Any(IsDiscrete);
        var hasIntel = names.Any(IsIntelIgpu);
        return hasIntel && !hasDiscrete;
    }

    /// <summary>
    /// Names containing Arc are excluded here and counted as discrete by IsDiscrete instead.
    /// </summary>
    private static bool IsIntelIgpu(string name) =>
        !name.Contains("Arc", StringComparison.OrdinalIgnoreCase)
        && name.Contains("Intel", StringComparison.OrdinalIgnoreCase)
        && (name.Contains("UHD", StringComparison.OrdinalIgnoreCase)
            || name.Contains("HD Graphics", StringComparison.OrdinalIgnoreCase)
            || name.Contains("Iris", StringComparison.OrdinalIgnoreCase)
            || name.Contains("Graphics", StringComparison.OrdinalIgnoreCase));

    private static bool IsDiscrete(string name) =>
        !name.Contains("Microsoft Basic Render", StringComparison.OrdinalIgnoreCase)
        && !name.Contains("WARP", StringComparison.OrdinalIgnoreCase)
        && (name.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase)
            || name.Contains("GeForce", StringComparison.OrdinalIgnoreCase)
            || name.Contains("Radeon", StringComparison.OrdinalIgnoreCase)
            || name.Contains("AMD ", StringComparison.OrdinalIgnoreCase)
            || name.Contains("Arc", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Reads DriverDesc from each all-digit subkey of the device class key, skipping blank values
    /// and names already listed ignoring case. Access errors end the scan but keep the names read
    /// so far.
    /// </summary>
    private static List<string> ReadFromRegistry()
    {
        var list = new List<string>();
        const string classKey = @"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}";
        try
        {
            using var root = Registry.LocalMachine.OpenSubKey(classKey);
            if (root is null)
                return list;

            foreach (var sub in root.GetSubKeyNames())
            {
                if (!sub.All(char.IsDigit))
                    continue;
                using var dev = root.OpenSubKey(sub);
                if (dev?.GetValue("DriverDesc") is not string desc || string.IsNullOrWhiteSpace(desc))
                    continue;
                if (!list.Contains(desc, StringComparer.OrdinalIgnoreCase))
                    list.Add(desc.Trim());
            }
        }
        catch
        {
            // Sin permisos o registro bloqueado: se devuelve lo leido hasta ahora
        }

        return list;
    }
}
