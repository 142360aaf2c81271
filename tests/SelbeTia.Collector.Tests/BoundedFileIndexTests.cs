/*
 * Checks the bounded indexer and index: where the directory walk stops, which reads are refused,
 * whether the fingerprint is stable, and how the pipeline merges and orders analyzer output.
 * IndexAsync is internal because the analyzer tests reuse it.
 */
using SelbeTia.Collector.Core;
using SelbeTia.Contracts;

namespace SelbeTia.Collector.Tests;

public sealed class BoundedFileIndexTests
{
    internal static Task<BoundedFileIndex> IndexAsync(string root) =>
        new BoundedFileIndexer().CreateAsync(new DiscoveredGame("Game", root, "manual", "extra-root", [], []), CancellationToken.None);

    [Fact]
    public async Task IndexerStopsBelowTheDepthLimit()
    {
        using var folder = new TestFolder();
        // Writes f0.txt at the root, f1.txt under d1, and so on down to f9.txt under d1 through
        // d9. The expected names stop at f8.txt, so files nine folders deep are not indexed.
        for (var depth = 0; depth <= 9; depth++)
        {
            folder.WriteFile(Path.Combine([.. Enumerable.Range(1, depth).Select(x => $"d{x}"), $"f{depth}.txt"]));
        }

        var index = await IndexAsync(folder.Root);

        Assert.Equal(Enumerable.Range(0, 9).Select(x => $"f{x}.txt"), index.Files.Select(x => x.Name).Order());
    }

    [Fact]
    public void ReadsOutsideTheIndexOrPastTheByteBudgetAreRefused()
    {
        using var folder = new TestFolder();
        var indexed = folder.WriteFile("game/data.bin", "12345678");
        var outside = folder.WriteFile("other.bin", "12345678");
        // The index is built by hand with a 10-byte read budget. An 8-byte read fits; a second
        // 8-byte read would reach 16 and is refused; a 2-byte read then brings the total to
        // exactly 10 and is allowed. other.bin lies under the root but is not listed, and that
        // alone gets it refused.
        var index = new BoundedFileIndex(folder.Root, [new IndexedFile(indexed, "data.bin", "data.bin", 8, 0)], maxBytesRead: 10);

        Assert.False(index.TryReadBytes(outside, 8, out _));
        Assert.True(index.TryReadBytes(indexed, 8, out var first));
        Assert.Equal("12345678"u8.ToArray(), first);
        Assert.False(index.TryReadBytes(indexed, 8, out _));
        // Reads 2 bytes starting at offset 6, which are "78".
        Assert.True(index.TryReadBytes(indexed, 6, 2, out var last));
        Assert.Equal("78"u8.ToArray(), last);
    }

    [Fact]
    public async Task FingerprintChangesOnlyWhenAFileChanges()
    {
        using var folder = new TestFolder();
        var file = folder.WriteFile("game.pck", "one");

        var before = (await IndexAsync(folder.Root)).CreateFingerprint();
        // Indexing an unchanged folder twice gives the same fingerprint.
        Assert.Equal(before, (await IndexAsync(folder.Root)).CreateFingerprint());

        // Appending changes the file's length, and the fingerprint with it.
        File.AppendAllText(file, "two");
        Assert.NotEqual(before, (await IndexAsync(folder.Root)).CreateFingerprint());
    }

    [Fact]
    public async Task PipelineCollapsesEqualPointsToTheMostConfidentAndSortsThem()
    {
        using var folder = new TestFolder();
        var game = new DiscoveredGame("Game", folder.Root, "manual", "extra-root", [], []);
        // Both analyzers report FMOD under the same category and key, at 0.55 and 0.60. Only the
        // 0.60 point should survive.
        var pipeline = new CollectionPipeline(
            new FixedLocator(game),
            new BoundedFileIndexer(),
            [new FixedAnalyzer(Point("Library", "FMOD", 0.55m), Point("GraphicsApi", "Vulkan", 0.60m)), new FixedAnalyzer(Point("Library", "FMOD", 0.60m), Point("Library", "Bink 2", 0.54m))]);

        var result = Assert.Single(await pipeline.ScanAsync(CancellationToken.None));

        // Both 0.60 points come before the 0.54 one, with Vulkan ahead of FMOD.
        Assert.Equal([("Vulkan", 0.60m), ("FMOD", 0.60m), ("Bink 2", 0.54m)], result.DataPoints.Select(x => (x.Value, x.Confidence)));
    }

    /// <summary>
    /// The key is the lower-cased category; all optional fields are null or empty.
    /// </summary>
    private static ObservedDataPointDto Point(string category, string value, decimal confidence) =>
        new(category, category.ToLowerInvariant(), value, confidence, "Game", null, null, null, DateTimeOffset.UnixEpoch, []);

    private sealed class FixedLocator(DiscoveredGame game) : IGameLocator
    {
        public Task<IReadOnlyList<DiscoveredGame>> DiscoverAsync(CancellationToken cancellationToken) => Task.FromResult<IReadOnlyList<DiscoveredGame>>([game]);
    }

    private sealed class FixedAnalyzer(params ObservedDataPointDto[] points) : IGameAnalyzer
    {
        public Task<IReadOnlyList<ObservedDataPointDto>> AnalyzeAsync(GameAnalysisContext context, CancellationToken cancellationToken) => Task.FromResult<IReadOnlyList<ObservedDataPointDto>>(points);
    }
}
