/*
 * Computes a lowercase hex SHA-256 of a file by reading it in 1 MiB chunks and reporting the
 * percent read, and compares such hashes loosely.
 */
using System.Security.Cryptography;

namespace TheDarknessLauncher.Services;

public sealed class HashService
{
    public async Task<string> Sha256FileAsync(string path, IProgress<int>? percent, CancellationToken cancellationToken)
    {
        await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 1024 * 1024, useAsync: true);
        // Clamping to at least 1 avoids a divide-by-zero on an empty file, which hashes without
        // any progress report.
        var length = Math.Max(stream.Length, 1);
        using var hasher = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        var buffer = new byte[1024 * 1024];
        long readTotal = 0;
        int read;
        while ((read = await stream.ReadAsync(buffer.AsMemory(0, buffer.Length), cancellationToken)) > 0)
        {
            hasher.AppendData(buffer.AsSpan(0, read));
            readTotal += read;
            // For a 3 MiB file the reports are 33, 66 and 100.
            percent?.Report((int)Math.Clamp(readTotal * 100 / length, 0, 100));
        }
        return Convert.ToHexString(hasher.GetHashAndReset()).ToLowerInvariant();
    }

    public static bool SameHash(string? expected, string actual)
    {
        // A blank expected hash never matches; otherwise case and surrounding whitespace are
        // ignored, so uppercase hex equals the lowercase output above.
        if (string.IsNullOrWhiteSpace(expected)) return false;
        return string.Equals(expected.Trim(), actual.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
