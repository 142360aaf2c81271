using SelbeTia.Collector.Core;

namespace SelbeTia.Collector.Tests;

public sealed class DiscoveryTests
{
    [Fact]
    public async Task ExtraRootTestsTheRootAndItsDirectChildrenOnly()
    {
        using var folder = new TestFolder();
        folder.WriteFile("Library/Root.exe");
        folder.WriteFile("Library/ExeGame/game.exe");
        folder.Folder("Library", "UnityGame", "UnityGame_Data");
        folder.WriteFile("Library/GodotGame/game.pck");
        folder.WriteFile("Library/Tools/Deep/deep.exe");
        var knownFolders = new TestKnownFolders([]);
        var options = new CollectorScanOptions { ExtraRoots = [Path.Combine(folder.Root, "Library") + "/", Path.Combine(folder.Root, "Missing")] };

        var games = await new ExtraRootInstallSource(options, new RelatedDirectoryResolver(knownFolders)).DiscoverAsync(CancellationToken.None);

        Assert.Equal(["ExeGame", "GodotGame", "Library", "UnityGame"], games.Select(x => x.DisplayName).Order());
        Assert.All(games, x => Assert.Equal(("manual", "extra-root"), (x.Store, x.DiscoveryMethod)));
    }

    [Fact]
    public void MergeGameTakesTheHigherPriorityRecordAndUnionsItsLists()
    {
        var discovered = new Dictionary<string, DiscoveredGame>(StringComparer.OrdinalIgnoreCase);

        DiscoveryHelpers.MergeGame(discovered, new("Uninstall name", "/games/x", "registry", "uninstall-key", ["E1"], ["R1"]));
        DiscoveryHelpers.MergeGame(discovered, new("Steam name", "/games/./x", "steam", "vdf", ["e1", "E2"], ["r1", "R2"]));
        DiscoveryHelpers.MergeGame(discovered, new("First", "/games/y", "manual", "extra-root", ["A"], []));
        DiscoveryHelpers.MergeGame(discovered, new("Second", "/games/y", "manual", "extra-root", ["B"], []));

        var merged = discovered["/games/x"];
        Assert.Equal(("Steam name", "/games/x", "steam", "vdf"), (merged.DisplayName, merged.InstallPath, merged.Store, merged.DiscoveryMethod));
        Assert.Equal(["E1", "E2"], merged.EvidencePaths);
        Assert.Equal(["R1", "R2"], merged.RelatedDirectories);
        Assert.Equal("First", discovered["/games/y"].DisplayName);
        Assert.Equal(["A", "B"], discovered["/games/y"].EvidencePaths);
    }

    [Fact]
    public void RelatedDirectoriesAreExistingNameVariantsUnderTheKnownFoldersAndMyGames()
    {
        using var folder = new TestFolder();
        folder.WriteFile("Install/Launcher.exe");
        string[] expected =
        [
            folder.Folder("Saved", "FooBar Game"),
            folder.Folder("Local", "Launcher"),
            folder.Folder("Docs", "My Games", "Foo-BarGame"),
            folder.Folder("Docs", "Foo-Bar Game"),
        ];
        folder.Folder("Saved", "Unrelated");
        var knownFolders = new TestKnownFolders(new()
        {
            [KnownFolderKind.SavedGames] = Path.Combine(folder.Root, "Saved"),
            [KnownFolderKind.LocalAppData] = Path.Combine(folder.Root, "Local"),
            [KnownFolderKind.LocalLow] = Path.Combine(folder.Root, "Missing"),
            [KnownFolderKind.Documents] = Path.Combine(folder.Root, "Docs"),
        });

        var related = new RelatedDirectoryResolver(knownFolders).GetRelatedDirectories("Foo-Bar Game", Path.Combine(folder.Root, "Install"));

        Assert.Equal(expected.Order(), related.Order());
    }
}
