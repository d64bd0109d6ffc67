/*
 * Archives a source folder by running an external 7-Zip executable with the named profile's
 * arguments into a timestamped .7z file, then prunes old archives in that destination. If a second
 * destination is given, the new archive is copied there and pruned by its own age limit. Pruning
 * runs only after 7-Zip exits with code zero.
 */
using System.Diagnostics;

namespace BAK_7z_CSharp;

internal static class BackupCore {
    public static readonly CompressionProfile[] Profiles = [
        new("Normal", "balanced", ["-mx=5"]),
        new("Ultra", "smallest, slowest", ["-mx=9"]),
    ];

    /// <summary>
    /// Non-positive values fall back, so 0 with fallback 7 gives 7.
    /// </summary>
    public static int NormalizeKeepDays(int days, int fallback) => days > 0 ? days : fallback;

    public static string Run(BackupRequest request) {
        var archiveName = $"{new DirectoryInfo(request.SourcePath).Name}_{DateTime.Now:yyyyMMdd_HHmmss}.7z";
        var archivePath = Path.Combine(request.DestinationPathA, archiveName);
        // First throws if no profile name matches exactly.
        var profile = Profiles.First(profile => profile.Name == request.ProfileName);
        using var process = Process.Start(request.Path7z, ["a", archivePath, request.SourcePath, .. profile.Arguments]);
        process.WaitForExit();
        if (process.ExitCode != 0) {
            throw new InvalidOperationException($"7-Zip exit code {process.ExitCode}");
        }
        DeleteOldArchives(request.DestinationPathA, request.KeepDaysA);
        if (!string.IsNullOrEmpty(request.DestinationPathB)) {
            Directory.CreateDirectory(request.DestinationPathB);
            // Without an overwrite flag, this throws if a same-named archive already exists there.
            File.Copy(archivePath, Path.Combine(request.DestinationPathB, archiveName));
            DeleteOldArchives(request.DestinationPathB, request.KeepDaysB);
        }
        return archivePath;
    }

    private static void DeleteOldArchives(string folder, int keepDays) {
        foreach (var archive in Directory.GetFiles(folder, "*.7z")) {
            // Compares last write time with now minus keepDays, so keepDays 3 deletes archives
            // written more than three days ago.
            if (File.GetLastWriteTime(archive) < DateTime.Now.AddDays(-keepDays)) {
                File.Delete(archive);
            }
        }
    }
}
