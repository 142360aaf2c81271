/*
 * Finds game installs under user-configured extra root directories. Each existing root is tested
 * itself, then each of its immediate subdirectories. Every folder that looks like a game becomes a
 * DiscoveredGame tagged "manual" and "extra-root", with the root as its evidence path and related
 * directories from the resolver. The work runs synchronously and returns a completed task.
 */
using System.Runtime.Versioning;

namespace SelbeTia.Collector.Core;

[SupportedOSPlatform("windows")]
public sealed class ExtraRootInstallSource : IGameInstallSource
{
    private readonly CollectorScanOptions _scanOptions;
    private readonly RelatedDirectoryResolver _relatedDirectoryResolver;

    public ExtraRootInstallSource(CollectorScanOptions scanOptions, RelatedDirectoryResolver relatedDirectoryResolver)
    {
        _scanOptions = scanOptions;
        _relatedDirectoryResolver = relatedDirectoryResolver;
    }

    public Task<IReadOnlyList<DiscoveredGame>> DiscoverAsync(CancellationToken cancellationToken)
    {
        // Keys ignore case, so a folder reached both as a root and as another root's child is kept
        // once, and TryAdd keeps the first entry.
        var games = new Dictionary<string, DiscoveredGame>(StringComparer.OrdinalIgnoreCase);

        // Roots that don't exist are skipped, and only one level below each root is examined.
        foreach (var extraRoot in _scanOptions.ExtraRoots.Where(Directory.Exists))
        {
            if (LooksLikeGameRoot(extraRoot))
            {
                // Trailing separators are trimmed so that "D:\Games\Foo\" yields "Foo" rather than
                // an empty name.
                var name = Path.GetFileName(extraRoot.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                games.TryAdd(extraRoot, DiscoveryHelpers.CreateGame(name, extraRoot, "manual", "extra-root", [extraRoot], _relatedDirectoryResolver.GetRelatedDirectories(name, extraRoot)));
            }

            // A root the user may not list yields no children instead of ending the discovery.
            foreach (var childDirectory in Directory.EnumerateDirectories(extraRoot, "*", new EnumerationOptions { IgnoreInaccessible = true, AttributesToSkip = 0 }))
            {
                if (!LooksLikeGameRoot(childDirectory))
                {
                    continue;
                }

                var name = Path.GetFileName(childDirectory);
                games.TryAdd(childDirectory, DiscoveryHelpers.CreateGame(name, childDirectory, "manual", "extra-root", [extraRoot], _relatedDirectoryResolver.GetRelatedDirectories(name, childDirectory)));
            }
        }

        return Task.FromResult<IReadOnlyList<DiscoveredGame>>(games.Values.ToArray());
    }

    /// <summary>
    /// A folder counts as a game if its top level holds any .exe file, any folder ending in
    /// "_Data", or any .pck file, checked in that order.
    /// </summary>
    private static bool LooksLikeGameRoot(string directoryPath)
    {
        try
        {
            return Directory.EnumerateFiles(directoryPath, "*.exe", SearchOption.TopDirectoryOnly).Any()
                || Directory.EnumerateDirectories(directoryPath, "*_Data", SearchOption.TopDirectoryOnly).Any()
                || Directory.EnumerateFiles(directoryPath, "*.pck", SearchOption.TopDirectoryOnly).Any();
        }
        catch
        {
            // An IO failure, such as denied access, marks the folder as not a game instead of
            // failing discovery.
            return false;
        }
    }
}

public sealed class CollectorScanOptions
{
    /// <summary>
    /// Defaults to empty, so discovery finds nothing when no roots are configured.
    /// </summary>
    public IReadOnlyList<string> ExtraRoots { get; init; } = Array.Empty<string>();
}
