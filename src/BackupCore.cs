namespace BAK_7z_CSharp;

internal static class BackupCore {
    public static readonly CompressionProfile[] Profiles = [
        new("Normal", "balanced size and speed", ["-mx=5"]),
        new("Ultra", "smallest archive, slowest", ["-mx=9"]),
    ];

    public static int NormalizeKeepDays(int days, int fallback) => days > 0 ? days : fallback;
}
