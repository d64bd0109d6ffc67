/*
 * Loads backup settings from a JSON file named by the first argument, or config.json by default,
 * and repairs them. It writes the repaired settings back to that file, then passes them to
 * BackupCore.Run and prints the result. Normalize must run before the values are copied into a
 * BackupRequest.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Runtime.CompilerServices;

namespace BAK_7z_CSharp;

internal sealed record CompressionProfile(string Name, string Hint, string[] Arguments);

internal sealed class AppConfig {
    [JsonPropertyName("path_7z")] public string Path7z { get; set; } = "";
    [JsonPropertyName("path_src")] public string SourcePath { get; set; } = "";
    [JsonPropertyName("path_dst")] public string LegacyDestinationPath { get; set; } = "";
    [JsonPropertyName("path_dst_a")] public string DestinationPathA { get; set; } = "";
    [JsonPropertyName("path_dst_b")] public string DestinationPathB { get; set; } = "";
    [JsonPropertyName("keep_days_a")] public int KeepDaysA { get; set; } = 7;
    [JsonPropertyName("keep_days_b")] public int KeepDaysB { get; set; } = 10;
    [JsonPropertyName("compress_profile")] public string CompressionProfile { get; set; } = BackupCore.Profiles[0].Name;

    public void Normalize() {
        Path7z = (Path7z ?? "").Trim().Trim('"');
        SourcePath = (SourcePath ?? "").Trim().Trim('"');
        // A blank path_dst_a takes the legacy path_dst value instead, trimmed and unquoted, so an
        // older file holding only path_dst still supplies destination A.
        DestinationPathA = string.IsNullOrWhiteSpace(DestinationPathA)
            ? (LegacyDestinationPath ?? "").Trim().Trim('"')
            : DestinationPathA.Trim().Trim('"');
        DestinationPathB = (DestinationPathB ?? "").Trim().Trim('"');
        KeepDaysA = BackupCore.NormalizeKeepDays(KeepDaysA, 7);
        KeepDaysB = BackupCore.NormalizeKeepDays(KeepDaysB, 10);
        // An unknown profile name falls back to the first entry of BackupCore.Profiles.
        if (!BackupCore.Profiles.Any(profile => profile.Name == CompressionProfile)) {
            CompressionProfile = BackupCore.Profiles[0].Name;
        }
        // Copying A back to the legacy key keeps path_dst and path_dst_a equal in the rewritten
        // file.
        LegacyDestinationPath = DestinationPathA;
    }
}

internal sealed record BackupRequest(string Path7z, string SourcePath, string DestinationPathA, string? DestinationPathB, int KeepDaysA, int KeepDaysB, string ProfileName);

internal static class Program {
    private static int Main(string[] args) {
        var configPath = args.Length > 0 ? args[0] : "config.json";
        try {
            var config = File.Exists(configPath)
                ? JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(configPath)) ?? new AppConfig()
                : new AppConfig();
            config.Normalize();
            // This write happens even when the file was missing, which creates a default file. It
            // also happens before Run, so the repairs are kept if the backup throws.
            File.WriteAllText(configPath, JsonSerializer.Serialize(config, new JsonSerializerOptions { WriteIndented = true }));
            Console.WriteLine(BackupCore.Run(new BackupRequest(config.Path7z, config.SourcePath, config.DestinationPathA, config.DestinationPathB, config.KeepDaysA, config.KeepDaysB, config.CompressionProfile)));
            return 0;
        } catch (Exception exception) {
            Console.Error.WriteLine(exception.Message);
            return 1;
        }
    }
}
