/*
 * Runs collection for each game: games are found through the locator, a bounded file index is
 * built, then every analyzer runs over a shared context and their data points are merged.
 * ScanAsync chains these steps per game, one game at a time. The steps are also public so a caller
 * can run them separately. Each result carries the fingerprint taken from the file index.
 */
using SelbeTia.Contracts;

namespace SelbeTia.Collector.Core;

public sealed class CollectionPipeline
{
    private readonly IGameLocator _locator;
    private readonly IBoundedFileIndexer _fileIndexer;
    private readonly IEnumerable<IGameAnalyzer> _analyzers;

    public CollectionPipeline(IGameLocator locator, IBoundedFileIndexer fileIndexer, IEnumerable<IGameAnalyzer> analyzers)
    {
        _locator = locator;
        _fileIndexer = fileIndexer;
        _analyzers = analyzers;
    }

    public Task<IReadOnlyList<DiscoveredGame>> DiscoverAsync(CancellationToken cancellationToken)
    {
        return _locator.DiscoverAsync(cancellationToken);
    }

    public Task<BoundedFileIndex> CreateFileIndexAsync(DiscoveredGame game, CancellationToken cancellationToken)
    {
        return _fileIndexer.CreateAsync(game, cancellationToken);
    }

    public async Task<ScanResult> AnalyzeAsync(DiscoveredGame game, BoundedFileIndex fileIndex, CancellationToken cancellationToken)
    {
        var context = new GameAnalysisContext(game, fileIndex, game.RelatedDirectories);
        var data = new List<ObservedDataPointDto>();

        // Analyzers run one after another in enumeration order; an exception from any of them
        // propagates and no result is produced for the game.
        foreach (var analyzer in _analyzers)
        {
            data.AddRange(await analyzer.AnalyzeAsync(context, cancellationToken));
        }

        return new ScanResult(
            game,
            Deduplicate(data),
            fileIndex.CreateFingerprint());
    }

    public async Task<IReadOnlyList<ScanResult>> ScanAsync(CancellationToken cancellationToken)
    {
        var discoveredGames = await DiscoverAsync(cancellationToken);
        var results = new List<ScanResult>(discoveredGames.Count);

        // Games are processed sequentially, and a failure for one game ends the whole scan.
        foreach (var game in discoveredGames)
        {
            var fileIndex = await CreateFileIndexAsync(game, cancellationToken);
            var result = await AnalyzeAsync(game, fileIndex, cancellationToken);

            results.Add(result);
        }

        return results;
    }

    /// <summary>
    /// Points that are equal in category, key, value, game, version, engine and library collapse to
    /// the one with the highest confidence. On a tie, the earliest point in the input is kept,
    /// because OrderByDescending is stable. For example, two analyzers reporting the same engine
    /// with confidences 0.6 and 0.9 leave one point at 0.9. The output is sorted by game name,
    /// category and key.
    /// </summary>
    private static IReadOnlyList<ObservedDataPointDto> Deduplicate(IEnumerable<ObservedDataPointDto> data)
    {
        return data
            .GroupBy(x => new
            {
                x.Category,
                x.Key,
                x.Value,
                x.GameName,
                x.GameVersion,
                x.EngineName,
                x.LibraryName
            })
            .Select(group => group
                .OrderByDescending(x => x.Confidence)
                .First())
            .OrderBy(x => x.GameName)
            .ThenBy(x => x.Category)
            .ThenBy(x => x.Key)
            .ToArray();
    }
}
