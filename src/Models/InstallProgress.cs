namespace TheDarknessLauncher.Models;

/// <summary>One step of an install, as the progress panel shows it.</summary>
public sealed class InstallProgress
{
    public string Stage { get; init; } = "";
    public int Percent { get; init; }
}
