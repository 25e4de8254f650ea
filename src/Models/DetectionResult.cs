namespace TheDarknessLauncher.Models;

/// <summary>What GameDetectionService found in GameData.</summary>
public sealed class DetectionResult
{
    public bool IsInstalled { get; init; }
    public string StatusText { get; init; } = "";
    public InstallationManifest? Manifest { get; init; }
    public string? ContentRoot { get; init; }
    public IReadOnlyList<string> MissingEssential { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> MissingOptional { get; init; } = Array.Empty<string>();
}
