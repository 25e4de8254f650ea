using System.Text.Json.Serialization;

namespace TheDarknessLauncher.Models;

/// <summary>Persisted form of one KeyBind inside SettingsFile, in snake_case.</summary>
internal sealed class BindFile
{
    [JsonPropertyName("id")] public string? Id { get; set; }
    [JsonPropertyName("toml_key")] public string? TomlKey { get; set; }
    [JsonPropertyName("xbox")] public string? Xbox { get; set; }
    [JsonPropertyName("action")] public string? Action { get; set; }
    [JsonPropertyName("key")] public string? Key { get; set; }
}
