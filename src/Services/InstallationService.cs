/*
 * Installs game content into GameData, either from an ISO image or from a folder that was already
 * extracted. Both entry points clear the shared InstallTemp folder and then hand off to
 * VerifyAndPromoteAsync. That method locates default.xex, matches it to a supported version by
 * size and, where configured, by hash, and checks the essential files. It then copies the content
 * into a staged folder, writes the manifest there and swaps the staged folder in for GameData. The
 * ISO route may first hash the whole image and then extracts it into temp. Progress climbs through
 * fixed stages from 4 to 100. Because every install starts by wiping InstallTemp, two overlapping
 * installs would delete each other's files.
 */
using System.Text.Json;
using TheDarknessLauncher.Models;

namespace TheDarknessLauncher.Services;

public sealed class InstallationService
{
    private readonly PortPaths _paths;
    private readonly ConfigService _config;
    private readonly HashService _hash;
    private readonly ExtractionService _extract;
    private readonly LoggingService _log;

    // Primero se copia el contenido a temp (staging), se verifica y, solo
    // si pasa, se promueve: el GameData anterior queda .bak y se retira.
    public InstallationService(PortPaths paths, ConfigService config, HashService hash,
        ExtractionService extract, LoggingService log)
    {
        _paths = paths;
        _config = config;
        _hash = hash;
        _extract = extract;
        _log = log;
    }

    public async Task InstallFromIsoAsync(string isoPath, IProgress<InstallProgress> progress, CancellationToken cancellationToken)
    {
        // Throwing here, before any temp work, leaves the previous temp folder and GameData
        // untouched.
        if (!File.Exists(isoPath))
            throw new FileNotFoundException("No se puede leer el archivo ISO.\n" + isoPath + "\n\nSi está dentro de un zip, extrae el .iso a una carpeta primero.", isoPath);

        var ext = Path.GetExtension(isoPath);
        // An unexpected extension only logs a warning, and the extractor decides whether the file
        // is readable. A name with no extension skips even the warning.
        if (!string.IsNullOrEmpty(ext)
            && !ext.Equals(".iso", StringComparison.OrdinalIgnoreCase)
            && !ext.Equals(".xiso", StringComparison.OrdinalIgnoreCase)
            && !ext.Equals(".bin", StringComparison.OrdinalIgnoreCase)
            && !ext.Equals(".img", StringComparison.OrdinalIgnoreCase))
        {
            _log.Warn("extension inusual " + ext + " — se intenta igual");
        }

        ZoneUnblocker.Unblock(isoPath);

        var games = _config.LoadSupportedGames();
        var fileName = Path.GetFileName(isoPath);
        var fileSize = new FileInfo(isoPath).Length;
        _log.Info($"ISO name={fileName} size={fileSize} path={isoPath}");
        progress.Report(new InstallProgress { Stage = "Preparando instalación...", Percent = 4 });
        // Leftovers from an earlier failed or cancelled install are removed, so the extract and
        // staged folders start empty.
        PrepareFreshTemp();
        var extractDir = Path.Combine(_paths.InstallTemp, "extract");
        Directory.CreateDirectory(extractDir);

        // Verificar el ISO cuando hay hash de ISO configurado: un archivo
        // corrupto o de otra región falla ya aquí, antes de extraer. Sin hash
        // de ISO, la prueba decisiva es la extracción completa + la
        // coincidencia de default.xex.
        // Vale el hash de cualquier versión; si a alguna le falta, decide default.xex.
        if (games.Versions.Count > 0 && games.Versions.All(v => v.HasIsoHash))
        {
            // Hash progress is mapped onto the 8–20 band; at 50% the bar shows 8 + (int)(50 ×
            // 0.12) = 14.
            progress.Report(new InstallProgress { Stage = "Verificando juego...", Percent = 8 });
            var isoHash = await _hash.Sha256FileAsync(isoPath, new Progress<int>(p =>
                progress.Report(new InstallProgress { Stage = "Verificando juego...", Percent = 8 + (int)(p * 0.12) })), cancellationToken);
            _log.Info("iso sha256=" + isoHash);
            if (!games.Versions.Any(v => HashService.SameHash(v.IsoSha256, isoHash)))
                throw new InvalidOperationException("Esta ISO no coincide con una versión compatible de The Darkness.");
        }

        progress.Report(new InstallProgress { Stage = "Extrayendo archivos...", Percent = 22 });
        // Extractor output lines carry no measurable progress, so any non-blank line just sets the
        // bar to 45.
        var extractProgress = new Progress<string>(line =>
        {
            if (!string.IsNullOrWhiteSpace(line))
                progress.Report(new InstallProgress { Stage = "Extrayendo archivos...", Percent = 45 });
        });
        await _extract.ExtractAsync(isoPath, extractDir, extractProgress, cancellationToken);

        await VerifyAndPromoteAsync(extractDir, progress, cancellationToken);
    }

    /// <summary>
    /// The chosen folder is read in place and never extracted; only its content root is copied into
    /// temp.
    /// </summary>
    public async Task InstallFromDirectoryAsync(string folderPath, IProgress<InstallProgress> progress, CancellationToken cancellationToken)
    {
        if (!Directory.Exists(folderPath))
            throw new DirectoryNotFoundException("No se encontró la carpeta extraída.");

        var games = _config.LoadSupportedGames();
        _log.Info("carpeta extraída=" + folderPath);
        progress.Report(new InstallProgress { Stage = "Preparando instalación...", Percent = 4 });
        PrepareFreshTemp();
        // The already loaded list is passed along, so the supported games file is read only once.
        await VerifyAndPromoteAsync(folderPath, progress, cancellationToken, games);
    }

    private async Task VerifyAndPromoteAsync(string sourceRoot, IProgress<InstallProgress> progress,
        CancellationToken cancellationToken, SupportedGamesFile? games = null)
    {
        // The ISO route passes no list, so the list is loaded here.
        games ??= _config.LoadSupportedGames();
        progress.Report(new InstallProgress { Stage = "Verificando archivos...", Percent = 78 });
        cancellationToken.ThrowIfCancellationRequested();
        // default.xex is expected directly in the folder that FindContentRoot returns.
        var contentRoot = GameDetectionService.FindContentRoot(sourceRoot);
        var xex = Path.Combine(contentRoot, "default.xex");
        if (!File.Exists(xex))
            throw new InvalidOperationException("No se encontró default.xex. Elige la ISO o la carpeta extraída del disco (donde está default.xex).");

        var xexSize = new FileInfo(xex).Length;
        _log.Info($"default.xex size={xexSize} root={contentRoot}");

        // When MatchVersion finds nothing, installation stops before anything is copied.
        var match = MatchVersion(games, xexSize);
        if (match is null)
            throw new InvalidOperationException($"default.xex ({xexSize} bytes) no coincide con ninguna versión soportada.");

        string actualHash;
        // Both branches hash default.xex, because the manifest records the hash either way.
        if (match.HasXexHash)
        {
            actualHash = await _hash.Sha256FileAsync(xex, null, cancellationToken);
            _log.Info("xex sha256=" + actualHash);
            if (!HashService.SameHash(match.XexSha256, actualHash))
                throw new InvalidOperationException("El default.xex no coincide con el hash de una versión compatible.");
        }
        else
        {
            // Sin hash configurado se acepta por tamaño; el hash se registra
            // para diagnóstico.
            actualHash = await _hash.Sha256FileAsync(xex, null, cancellationToken);
            _log.Info($"xex sha256={actualHash} (no hay hash configurado; se aceptó por tamaño {match.XexSize})");
        }

        // Essential file paths are relative to the content root, and the first missing one aborts
        // the install.
        foreach (var essential in match.EssentialFiles)
        {
            if (!File.Exists(Path.Combine(contentRoot, essential)))
                throw new InvalidOperationException("Falta el archivo esencial " + essential + ".");
        }

        progress.Report(new InstallProgress { Stage = "Preparando GameData...", Percent = 88 });
        var staged = Path.Combine(_paths.InstallTemp, "staged");
        // Only the content root is staged, so folders above it in the source are not copied.
        // Cancellation during this copy leaves GameData as it was.
        CopyDirectory(contentRoot, staged, cancellationToken);

        var manifest = new InstallationManifest
        {
            Installed = true,
            Game = "The Darkness",
            SourceVersion = match.Name,
            SourceVersionId = match.Id,
            XexSize = xexSize,
            XexSha256 = actualHash,
            InstallerVersion = PortPaths.LauncherVersion,
            InstalledAt = DateTime.UtcNow.ToString("O")
        };
        // The manifest is written into the staged folder, so it reaches GameData in the same move
        // as the files.
        _config.WriteManifest(staged, manifest);

        PromoteStagedToGameData(staged);
        // Temp is removed only after promotion succeeds. If an exception occurs earlier, temp
        // stays until CancelCleanup or the next install clears it.
        TryDelete(_paths.InstallTemp);
        progress.Report(new InstallProgress { Stage = "Instalación completada.", Percent = 100 });
        _log.Info("instalación OK version=" + match.Id);
    }

    /// <summary>
    /// Touches only InstallTemp. GameData changes only during promotion, so cancelling before that
    /// leaves it as it was.
    /// </summary>
    public void CancelCleanup()
    {
        TryDelete(_paths.InstallTemp);
        _log.Info("temp de instalación eliminado; GameData anterior intacto");
    }

    /// <summary>
    /// Example: with versions sized 100 and null, a 100-byte xex matches the first and a 200-byte
    /// xex falls to the unsized one. Without an unsized entry the result is null.
    /// </summary>
    private GameVersion? MatchVersion(SupportedGamesFile games, long xexSize)
    {
        // Coincidencia por tamaño exacto; si no hay, la primera versión sin
        // tamaño configurado.
        return games.Versions.FirstOrDefault(v => v.XexSize == xexSize)
            ?? games.Versions.FirstOrDefault(v => v.XexSize is null);
    }

    /// <summary>
    /// If the delete fails silently, CreateDirectory simply reuses the leftover folder.
    /// </summary>
    private void PrepareFreshTemp()
    {
        TryDelete(_paths.InstallTemp);
        Directory.CreateDirectory(_paths.InstallTemp);
    }

    private void PromoteStagedToGameData(string staged)
    {
        var target = _paths.GameData;
        var backup = target + ".bak";
        // A backup left by an earlier run is cleared first, because Directory.Move fails when the
        // destination already exists.
        TryDelete(backup);
        if (Directory.Exists(target))
            Directory.Move(target, backup);
        try
        {
            try
            {
                // A rename is tried first. An IOException, for example when the two folders are on
                // different volumes, falls back to a full copy.
                Directory.Move(staged, target);
            }
            catch (IOException)
            {
                // The copy runs with CancellationToken.None, so cancellation cannot stop it
                // halfway through filling GameData.
                CopyDirectory(staged, target, CancellationToken.None);
                TryDelete(staged);
            }
        }
        catch
        {
            // Any failure deletes the partial target, moves the backup back and rethrows the
            // exception.
            TryDelete(target);
            if (Directory.Exists(backup) && !Directory.Exists(target))
                Directory.Move(backup, target);
            throw;
        }
        // The old content is discarded only once the new GameData is fully in place.
        TryDelete(backup);
    }

    /// <summary>
    /// Every subfolder is created first so that empty folders survive, then files are copied over
    /// any existing ones. Cancellation is checked before each entry.
    /// </summary>
    private static void CopyDirectory(string source, string dest, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(dest);
        foreach (var directory in Directory.EnumerateDirectories(source, "*", SearchOption.AllDirectories))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var relative = Path.GetRelativePath(source, directory);
            Directory.CreateDirectory(Path.Combine(dest, relative));
        }

        foreach (var file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            cancellationToken.ThrowIfCancellationRequested();
            var relative = Path.GetRelativePath(source, file);
            var target = Path.Combine(dest, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target, overwrite: true);
        }
    }

    /// <summary>
    /// Only directories are deleted; a plain file at the path is left alone, and errors are
    /// ignored.
    /// </summary>
    private static void TryDelete(string path)
    {
        try
        {
            if (Directory.Exists(path))
                Directory.Delete(path, recursive: true);
        }
        catch
        {
            // best effort; a later install retries the cleanup
        }
    }
}
