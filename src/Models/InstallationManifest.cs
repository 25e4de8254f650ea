using System.Text.Json.Serialization;

namespace TheDarknessLauncher.Models;

/// <summary>install_manifest.json, written into GameData by a finished install.</summary>
public sealed class InstallationManifest
{
    [JsonPropertyName("installed")] public bool Installed { get; set; }
    [JsonPropertyName("game")] public string Game { get; set; } = "";
    [JsonPropertyName("source_version")] public string SourceVersion { get; set; } = "";
    [JsonPropertyName("source_version_id")] public string SourceVersionId { get; set; } = "";
    [JsonPropertyName("xex_size")] public long XexSize { get; set; }
    [JsonPropertyName("xex_sha256")] public string XexSha256 { get; set; } = "";
    [JsonPropertyName("installer_version")] public string InstallerVersion { get; set; } = "";
    [JsonPropertyName("installed_at")] public string InstalledAt { get; set; } = "";
}
