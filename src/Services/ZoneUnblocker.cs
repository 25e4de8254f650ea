namespace TheDarknessLauncher.Services;

/// <summary>Removes the downloaded-file mark that Windows keeps beside a file.</summary>
public static class ZoneUnblocker
{
    public static void Unblock(string path)
    {
        // The mark is an NTFS alternate stream; other systems have none.
        if (!OperatingSystem.IsWindows())
            return;
        try
        {
            File.Delete(path + ":Zone.Identifier");
        }
        catch
        {
            // Best effort: a file that stays marked is still read.
        }
    }
}
