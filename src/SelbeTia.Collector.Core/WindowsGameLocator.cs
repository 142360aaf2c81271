/*
 * Runs each source passed to the constructor one after another, awaiting each, merges all their
 * records by full install path through DiscoveryHelpers.MergeGame, and returns them sorted by
 * display name, ignoring case. On systems other than Windows it returns an empty list without
 * calling any source.
 */
using System.Runtime.Versioning;

namespace SelbeTia.Collector.Core;

[SupportedOSPlatform("windows")]
public sealed class WindowsGameLocator : IGameLocator
{
    private readonly IEnumerable<IGameInstallSource> _sources;

    public WindowsGameLocator(IEnumerable<IGameInstallSource> sources)
    {
        _sources = sources;
    }

    public async Task<IReadOnlyList<DiscoveredGame>> DiscoverAsync(CancellationToken cancellationToken)
    {
        if (!OperatingSystem.IsWindows())
        {
            return Array.Empty<DiscoveredGame>();
        }

        var discovered = new Dictionary<string, DiscoveredGame>(StringComparer.OrdinalIgnoreCase);
        // Source order matters only when two records for one folder tie on both score and evidence
        // count; the earlier source's record is then kept.
        foreach (var source in _sources)
        {
            var games = await source.DiscoverAsync(cancellationToken);
            foreach (var game in games)
            {
                DiscoveryHelpers.MergeGame(discovered, game);
            }
        }

        return discovered.Values
            .OrderBy(x => x.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }
}
