/*
 * Appends timestamped, levelled lines to the launcher log file, or to a temp-folder file when the
 * logs folder cannot be created. Every write error is swallowed, so logging never stops the
 * launcher.
 */
using System;
using System.IO;

namespace TheDarknessLauncher.Services;

public sealed class LoggingService
{
    private readonly string _path;
    private readonly object _gate = new();

    public LoggingService(PortPaths paths)
    {
        // If the logs folder cannot be created, logging goes to the-darkness-launcher.log in the
        // user's temp folder.
        try
        {
            Directory.CreateDirectory(paths.LogsDir);
            _path = paths.LauncherLog;
        }
        catch
        {
            _path = Path.Combine(Path.GetTempPath(), "the-darkness-launcher.log");
        }

        Info(
            $"launcher {PortPaths.LauncherVersion} root={paths.Root} game={paths.GameDirectory} user={paths.UserData}");
    }

    public void Info(string message) => Write("INFO", message);
    public void Warn(string message) => Write("WARN", message);
    public void Error(string message) => Write("ERROR", message);

    public void Error(string message, Exception ex)
        => Write("ERROR", $"{message}: {ex.GetType().Name}: {ex.Message}");

    private void Write(string level, string message)
    {
        // Each call writes one line: a UTC timestamp in round-trip "O" format, then the level in
        // brackets, then the message.
        var line = $"{DateTime.UtcNow:O} [{level}] {message}{Environment.NewLine}";
        try
        {
            // The lock serialises appends from concurrent callers that share this instance.
            lock (_gate)
                File.AppendAllText(_path, line, System.Text.Encoding.UTF8);
        }
        catch
        {
            // Logs must never block launch.
        }
    }
}
