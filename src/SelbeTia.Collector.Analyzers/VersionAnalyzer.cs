/*
 * Emits a game version data point from the version resource of the game's shallowest .exe. It
 * prefers the product version and falls back to the file version when the product version is
 * blank. The public constructor uses FileVersionReader, and the internal one accepts any
 * IFileVersionReader.
 */
using SelbeTia.Collector.Core;
using SelbeTia.Contracts;

namespace SelbeTia.Collector.Analyzers;

public sealed class VersionAnalyzer : IGameAnalyzer
{
    private readonly IFileVersionReader _fileVersionReader;

    public VersionAnalyzer()
        : this(new FileVersionReader())
    {
    }

    internal VersionAnalyzer(IFileVersionReader fileVersionReader)
    {
        _fileVersionReader = fileVersionReader;
    }

    public Task<IReadOnlyList<ObservedDataPointDto>> AnalyzeAsync(GameAnalysisContext context, CancellationToken cancellationToken)
    {
        // Depth here counts only the platform's primary separator, and ties keep index order, so
        // the choice can differ from GraphicsMiddlewareAnalyzer's primary executable.
        IndexedFile? executable = context.FileIndex.FindFilesByExtension(".exe")
            .OrderBy(static x => x.RelativePath.Count(static ch => ch == Path.DirectorySeparatorChar))
            .FirstOrDefault();
        if (executable is null)
        {
            return Task.FromResult<IReadOnlyList<ObservedDataPointDto>>([]);
        }

        try
        {
            FileVersionMetadata version = _fileVersionReader.Read(executable.Path);
            string? productVersion = string.IsNullOrWhiteSpace(version.ProductVersion) ? version.FileVersion : version.ProductVersion;
            // When both version strings are blank, nothing is emitted.
            if (!string.IsNullOrWhiteSpace(productVersion))
            {
                return Task.FromResult<IReadOnlyList<ObservedDataPointDto>>([
                    AnalyzerDataPointFactory.Create(context.Game, "file-version", "product-version", "Version", "game.version", productVersion, 0.72m, executable.Path, version: productVersion),
                ]);
            }
        }
        catch
        {
            // A missing version resource is normal; the signal is simply not emitted.
        }

        return Task.FromResult<IReadOnlyList<ObservedDataPointDto>>([]);
    }
}
