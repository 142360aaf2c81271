/*
 * Checks the scan planner and the state store that decide which games a submit run analyzes again.
 * The planner test changes one input at a time to walk the reasons in priority order. The update
 * test shows how an entry is replaced and sorted, and the store test covers a missing folder, a
 * round trip and a corrupt file.
 */
using SelbeTia.Collector.Core;

namespace SelbeTia.Collector.Tests;

public sealed class CollectorStateTests
{
    private static readonly CollectorRuntimeMetadata Metadata = new("1.0.0", "2", "abc", "dev");

    private static CollectorGameState State(string path = "C:\\Games\\A") =>
        new(path, "print", "ABC", DateTimeOffset.UnixEpoch, Guid.Empty, "http://server", "key");

    [Fact]
    public void ShouldScanGivesTheFirstReasonInPriorityOrder()
    {
        string Reason(CollectorGameState? prior, string fingerprint = "print", string baseUrl = "http://server", string key = "key", bool full = false, CollectorRuntimeMetadata? metadata = null)
        {
            var decision = CollectorScanPlanner.ShouldScan(prior, fingerprint, metadata ?? Metadata, baseUrl, key, full);
            // Every reason except "unchanged" asks for a scan.
            Assert.Equal(decision.Reason != "unchanged since last successful submission", decision.ShouldScan);
            return decision.Reason;
        }

        Assert.Equal("full rescan requested", Reason(null, full: true));
        Assert.Equal("no prior submission state", Reason(null));
        // A key differing only in case counts as a new target, and that reason outranks the
        // changed fingerprint.
        Assert.Equal("submission target changed", Reason(State(), fingerprint: "other", key: "KEY"));
        Assert.Equal("submission target changed", Reason(State(), baseUrl: "http://other"));
        // A base URL differing only in case is the same target. Changed files outrank a changed
        // package.
        Assert.Equal("game files changed", Reason(State(), fingerprint: "other", baseUrl: "HTTP://SERVER", metadata: Metadata with { PackageSha256 = "new" }));
        Assert.Equal("collector package changed", Reason(State(), metadata: Metadata with { PackageSha256 = "new" }));
        Assert.Equal("unchanged since last successful submission", Reason(State()));
    }

    [Fact]
    public void UpdateStateReplacesTheSamePathIgnoringCaseAndKeepsThePathsSorted()
    {
        var document = new CollectorStateDocument([State("C:\\Games\\B"), State("C:\\Games\\A") with { Fingerprint = "old" }]);

        // "c:\games\a" replaces the "C:\Games\A" entry and keeps its own spelling. It sorts before
        // "C:\Games\B", so the sort ignores case; an ordinal sort would put upper-case "C" first.
        var updated = CollectorScanPlanner.UpdateState(document, State("c:\\games\\a") with { Fingerprint = "new" });

        Assert.Equal(["c:\\games\\a", "C:\\Games\\B"], updated.Games.Select(x => x.InstallPath));
        Assert.Equal("new", updated.Games[0].Fingerprint);
    }

    [Fact]
    public async Task StateStoreRoundTripsAndLoadsAMissingOrCorruptFileAsEmpty()
    {
        using var folder = new TestFolder();
        // The "not-yet" folder doesn't exist: loading gives an empty document and saving creates
        // the folder.
        var store = new CollectorStateStore(Path.Combine(folder.Root, "not-yet", "state.json"));
        Assert.Empty((await store.LoadAsync(CancellationToken.None)).Games);

        await store.SaveAsync(new CollectorStateDocument([State()]), CancellationToken.None);
        Assert.Equal(State(), Assert.Single((await store.LoadAsync(CancellationToken.None)).Games));

        // A corrupt file also loads as empty instead of throwing.
        File.WriteAllText(store.StateFilePath, "{ not json");
        Assert.Empty((await store.LoadAsync(CancellationToken.None)).Games);
    }
}
